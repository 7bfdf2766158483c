namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    using System;

    /// <summary>
    /// The message (through the messenger) to the administration of one type of preset.
    /// </summary>
    public class LantavoPresetAdministrationMessageObject
    {
        /// <summary>
        /// Creates the message.
        /// </summary>
        /// <param name="presetType">The type of preset.</param>
        /// <param name="action">What to do.</param>
        public LantavoPresetAdministrationMessageObject(Type presetType, LantavoPresetAdministrationAction action)
        {
            PresetType = presetType;
            Action = action;
        }

        /// <summary>
        /// The type of preset.
        /// </summary>
        public Type PresetType { get; }

        /// <summary>
        /// What to do.
        /// </summary>
        public LantavoPresetAdministrationAction Action { get; }
    }
}
