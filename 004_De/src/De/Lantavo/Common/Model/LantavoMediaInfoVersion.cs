namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// One version of the description of a medium.
    /// </summary>
    [DataContract]
    public class LantavoMediaInfoVersion
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoMediaInfoVersion()
        {
            MediaType = new LantavoMediaType();
            MediaColorantCompatibilities = new List<LantavoMediaColorantCompatibility>();
        }

        /// <summary>
        /// The media type.
        /// </summary>
        [DataMember]
        public LantavoMediaType MediaType { get; set; }

        /// <summary>
        /// The name of the medium shown to users.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// The key of the localized name of the medium.
        /// </summary>
        [DataMember]
        public string LocalizationKey { get; set; }

        /// <summary>
        /// The id of the version within its media.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public long Id { get; set; }

        /// <summary>
        /// The print modes of the version, by the colorants they print with.
        /// </summary>
        [DataMember]
        [XmlElement]
        public List<LantavoMediaColorantCompatibility> MediaColorantCompatibilities { get; set; }
    }
}
