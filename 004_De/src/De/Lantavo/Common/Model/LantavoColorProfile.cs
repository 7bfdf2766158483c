namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A colour profile (ICC) the jobs can be rendered with: a built-in one or one found in the
    /// colour profile folder.
    /// </summary>
    [DataContract]
    public class LantavoColorProfile : LantavoListEntry<LantavoColorProfile>
    {
        private string _fileName;
        private LantavoColorManagementColorSpace _inputColorManagementColorSpace;
        private LantavoColorProfileIconKey _iconKey;

        /// <summary>Gets or sets the file of the profile: a bare name for a built-in one, the full path for a found one.</summary>
        [DataMember]
        public string FileName
        {
            get { return _fileName; }
            set { SetValue(ref _fileName, value, nameof(FileName)); }
        }

        /// <summary>Gets or sets the colour space of the data the profile takes.</summary>
        [DataMember]
        public LantavoColorManagementColorSpace InputColorManagementColorSpace
        {
            get { return _inputColorManagementColorSpace; }
            set { SetValue(ref _inputColorManagementColorSpace, value, nameof(InputColorManagementColorSpace)); }
        }

        /// <summary>Gets or sets the icon shown for the profile.</summary>
        [DataMember]
        public LantavoColorProfileIconKey IconKey
        {
            get { return _iconKey; }
            set { SetValue(ref _iconKey, value, nameof(IconKey)); }
        }
    }
}
