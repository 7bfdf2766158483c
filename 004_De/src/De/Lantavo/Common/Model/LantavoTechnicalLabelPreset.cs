namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    using De.Lantavo.Common.Localization;

    /// <summary>
    /// A technical label preset: which fields the label printed with a job shows, and where.
    /// </summary>
    [DataContract]
    public class LantavoTechnicalLabelPreset : LantavoListEntry<LantavoTechnicalLabelPreset>, ILantavoLocalizedDisplayName
    {
        private string _localizationKey;
        private LantavoTechnicalLabelPresetIconKey _iconKey;
        private LantavoTechnicalLabelSetting _setting;
        private string _userSid;

        /// <summary>
        /// Creates the entry with its default values.
        /// </summary>
        public LantavoTechnicalLabelPreset()
        {
            _setting = new LantavoTechnicalLabelSetting();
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
        public LantavoTechnicalLabelPresetIconKey IconKey
        {
            get { return _iconKey; }
            set { SetValue(ref _iconKey, value, nameof(IconKey)); }
        }

        /// <summary>Gets or sets the label settings.</summary>
        [DataMember]
        public LantavoTechnicalLabelSetting Setting
        {
            get { return _setting; }
            set { SetValue(ref _setting, value, nameof(Setting)); }
        }

        /// <summary>Gets or sets the security id of the user the preset belongs to; null for a shared one.</summary>
        [DataMember]
        public string UserSid
        {
            get { return _userSid; }
            set { SetValue(ref _userSid, value, nameof(UserSid)); }
        }
    }
}
