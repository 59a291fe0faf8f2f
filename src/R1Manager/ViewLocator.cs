using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace R1Manager;

/// <summary>
/// Builds the view for a view model by name (R1Manager.ViewModels.XViewModel gives R1Manager.Views.XView).
/// </summary>
public class ViewLocator : IDataTemplate
{
    public Control? Build(object? param)
    {
        if (param is null)
            return null;

        var name = param.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
        var type = Type.GetType(name);

        if (type != null)
        {
            return (Control)Activator.CreateInstance(type)!;
        }

        return new TextBlock { Text = "Not Found: " + name };
    }

    // Only view models match, so VindaVariable items still reach ControlSelector.
    public bool Match(object? data)
    {
        return data is not null && data.GetType().Name.EndsWith("ViewModel", StringComparison.Ordinal);
    }
}
