namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The media type loaded in a feeder as the printer reports it, with who set it last.
    /// </summary>
    [DataContract]
    public class LantavoMediaTypeBidi
    {
        /// <summary>
        /// The media type as the printer names it.
        /// </summary>
        [DataMember]
        public string MediaTypeParameter { get; set; }

        /// <summary>
        /// Who set the value last.
        /// </summary>
        [DataMember]
        public LantavoUpdateMode UpdateMode { get; set; }

        /// <summary>
        /// Tells whether another value names the same media type.
        /// </summary>
        /// <param name="other">The other value.</param>
        public bool ValueEquals(LantavoMediaTypeBidi other)
        {
            return other != null && string.Equals(MediaTypeParameter ?? string.Empty, other.MediaTypeParameter ?? string.Empty);
        }
    }
}
