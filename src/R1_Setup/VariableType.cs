namespace R1_Setup
{
    /// <summary>
    /// How a setting is edited; App.axaml's ControlSelector picks a template by this name.
    /// </summary>
    public enum VariableType
    {
        None,
        Input,
        InputUnit,
        Toggle,
        ButtonSingleUse,
        ButtonJiggingSystem,
        ButtonFishingSystem,
        ButtonUserFishingSystem
    }
}
