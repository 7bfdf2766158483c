namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The type of a medium as the printer knows it.
    /// </summary>
    [DataContract]
    public class LantavoMediaType
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoMediaType()
        {
        }

        /// <summary>
        /// The printer's parameter of the media type.
        /// </summary>
        [DataMember]
        public string MediaTypeParameter { get; set; }

        /// <summary>
        /// The media subtype as the printer names it.
        /// </summary>
        [DataMember]
        public string MediaSubTypeParameter { get; set; }
    }
}
