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
    }
}
