namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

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
    }
}
