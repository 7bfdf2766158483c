namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>
    /// What a preset administration is told to do.
    /// </summary>
    public enum LantavoPresetAdministrationAction
    {
        /// <summary>Stop selecting presets.</summary>
        PresetSelectionDisabled,

        /// <summary>Select presets again.</summary>
        PresetSelectionEnabled,
    }
}
