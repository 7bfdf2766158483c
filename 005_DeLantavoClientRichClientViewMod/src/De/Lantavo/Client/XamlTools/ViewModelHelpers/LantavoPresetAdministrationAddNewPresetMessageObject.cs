namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    using System;

    /// <summary>
    /// The message (through the messenger) to the administration of one type of preset to add a preset.
    /// </summary>
    public class LantavoPresetAdministrationAddNewPresetMessageObject
    {
        /// <summary>
        /// Creates the message.
        /// </summary>
        /// <param name="preset">The preset to add.</param>
        /// <param name="presetType">The type of preset.</param>
        public LantavoPresetAdministrationAddNewPresetMessageObject(object preset, Type presetType)
        {
            Preset = preset;
            PresetType = presetType;
        }

        /// <summary>
        /// The preset to add.
        /// </summary>
        public object Preset { get; }

        /// <summary>
        /// The type of preset.
        /// </summary>
        public Type PresetType { get; }
    }
}
