namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A hot folder preset: a folder whose files are taken in as jobs, for the user it belongs to.
    /// </summary>
    [DataContract]
    public class LantavoHotFolderPreset : LantavoListEntry<LantavoHotFolderPreset>, ILantavoUserListEntry
    {
        private string _userSid;

        /// <summary>Gets or sets the security id of the user the preset belongs to.</summary>
        [DataMember]
        public string UserSid
        {
            get { return _userSid; }
            set { SetValue(ref _userSid, value, nameof(UserSid)); }
        }
    }
}
