namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// An e-mail print preset: how e-mails sent to the server are printed, for the user it belongs to.
    /// </summary>
    [DataContract]
    public class LantavoEmailPrintPreset : LantavoListEntry<LantavoEmailPrintPreset>, ILantavoUserListEntry
    {
        private string _userSid;
        private LantavoEmailPrintSetting _setting = new LantavoEmailPrintSetting();

        /// <summary>Gets or sets the security id of the user the preset belongs to.</summary>
        [DataMember]
        public string UserSid
        {
            get { return _userSid; }
            set { SetValue(ref _userSid, value, nameof(UserSid)); }
        }

        /// <summary>Gets or sets the setting of the preset.</summary>
        [DataMember]
        public LantavoEmailPrintSetting Setting
        {
            get { return _setting; }
            set { SetValue(ref _setting, value, nameof(Setting)); }
        }
    }
}
