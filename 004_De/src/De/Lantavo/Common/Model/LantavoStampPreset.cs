namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    using De.Lantavo.Common.Localization;

    /// <summary>
    /// A stamp preset: the text and image stamped onto the printed pages.
    /// </summary>
    [DataContract]
    public class LantavoStampPreset : LantavoListEntry<LantavoStampPreset>, ILantavoLocalizedDisplayName
    {
        private string _localizationKey;
        private LantavoStampPresetIconKey _iconKey;
        private LantavoStampSetting _setting;

        /// <summary>
        /// Creates the entry with its default values.
        /// </summary>
        public LantavoStampPreset()
        {
            _setting = new LantavoStampSetting();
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
        public LantavoStampPresetIconKey IconKey
        {
            get { return _iconKey; }
            set { SetValue(ref _iconKey, value, nameof(IconKey)); }
        }

        /// <summary>Gets or sets the stamp settings.</summary>
        [DataMember]
        public LantavoStampSetting Setting
        {
            get { return _setting; }
            set { SetValue(ref _setting, value, nameof(Setting)); }
        }
    }
}
