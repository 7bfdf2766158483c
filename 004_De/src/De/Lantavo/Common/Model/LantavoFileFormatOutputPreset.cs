namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    using De.Lantavo.Common.Localization;

    /// <summary>
    /// A file format output preset: the file format a scan is written in, with its compression and document properties.
    /// </summary>
    [DataContract]
    public class LantavoFileFormatOutputPreset : LantavoListEntry<LantavoFileFormatOutputPreset>, ILantavoLocalizedDisplayName
    {
        private string _localizationKey;
        private LantavoOutputFileTypeIconKey _iconKey;
        private LantavoFileFormatOutputSetting _setting;

        /// <summary>
        /// Creates the preset with default settings.
        /// </summary>
        public LantavoFileFormatOutputPreset()
            : this(new LantavoFileFormatOutputSetting())
        {
        }

        /// <summary>
        /// Creates the preset with the given settings.
        /// </summary>
        /// <param name="setting">The file format settings.</param>
        public LantavoFileFormatOutputPreset(LantavoFileFormatOutputSetting setting)
        {
            _setting = setting ?? throw new ArgumentNullException(nameof(setting));
        }

        /// <inheritdoc />
        [DataMember]
        public string LocalizationKey
        {
            get { return _localizationKey; }
            set { SetValue(ref _localizationKey, value, nameof(LocalizationKey)); }
        }

        /// <summary>Gets or sets the icon shown for the preset.</summary>
        [DataMember]
        public LantavoOutputFileTypeIconKey IconKey
        {
            get { return _iconKey; }
            set { SetValue(ref _iconKey, value, nameof(IconKey)); }
        }

        /// <summary>Gets or sets the file format and its compression.</summary>
        [DataMember]
        public LantavoFileFormatOutputSetting Setting
        {
            get { return _setting; }
            set { SetValue(ref _setting, value, nameof(Setting)); }
        }
    }
}
