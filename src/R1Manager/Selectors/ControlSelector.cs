/*
 * Picks a data template for a VindaVariable by the text of its ControlType, using templates
 * declared in markup as the dictionary's content.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Metadata;
using System.Collections.Generic;

namespace R1Manager.Selectors
{
    public class ControlSelector : IDataTemplate
    {
        [Content]
        public Dictionary<string, IDataTemplate> AvailableTemplates { get; } = new Dictionary<string, IDataTemplate>();

        public Control? Build(object? param)
        {
            if (param is R1_Setup.VindaVariable vindaVariable)
            {
                // Passes the ControlType, not the variable, to the chosen template; a type with no
                // entry throws KeyNotFoundException, so Match should be checked first.
                return AvailableTemplates[vindaVariable.ControlType.ToString()].Build(vindaVariable.ControlType);
            }
            else
            {
                throw new System.Exception($"No template found for '{param}'");
            }
        }

        /// <summary>
        /// True only for a VindaVariable whose type has a template.
        /// </summary>
        public bool Match(object? data)
        {
            if (data is R1_Setup.VindaVariable vindaVariable)
            {
                return AvailableTemplates.ContainsKey(vindaVariable.ControlType.ToString());
            }
            return false;
        }
    }
}
