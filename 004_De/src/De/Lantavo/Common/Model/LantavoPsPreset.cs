namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    using De.Lantavo.Common.Localization;

    /// <summary>
    /// A PostScript preset: how PostScript and PDF files are rendered.
    /// </summary>
    [DataContract]
    public class LantavoPsPreset : LantavoListEntry<LantavoPsPreset>, ILantavoLocalizedDisplayName
    {
        private string _localizationKey;
        private LantavoPsSetting _setting;
        private string _userSid;

        /// <summary>
        /// Creates the entry with its default values.
        /// </summary>
        public LantavoPsPreset()
        {
            _setting = new LantavoPsSetting();
        }

        /// <inheritdoc />
        [DataMember]
        public string LocalizationKey
        {
            get { return _localizationKey; }
            set { SetValue(ref _localizationKey, value, nameof(LocalizationKey)); }
        }

        /// <summary>Gets or sets the PostScript settings.</summary>
        [DataMember]
        public LantavoPsSetting Setting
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
