namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    using De.Lantavo.Common.Localization;

    /// <summary>
    /// An HPGL preset: how HPGL and RTL plot files are rendered.
    /// </summary>
    [DataContract]
    public class LantavoHpglPreset : LantavoListEntry<LantavoHpglPreset>, ILantavoLocalizedDisplayName
    {
        private string _localizationKey;
        private LantavoHpglSetting _setting;
        private string _userSid;

        /// <summary>
        /// Creates the entry with its default values.
        /// </summary>
        public LantavoHpglPreset()
        {
            _setting = new LantavoHpglSetting();
        }

        /// <inheritdoc />
        [DataMember]
        public string LocalizationKey
        {
            get { return _localizationKey; }
            set { SetValue(ref _localizationKey, value, nameof(LocalizationKey)); }
        }

        /// <summary>Gets or sets the HPGL settings.</summary>
        [DataMember]
        public LantavoHpglSetting Setting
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
