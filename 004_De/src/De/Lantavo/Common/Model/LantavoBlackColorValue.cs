namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A value of a print mode that is set for black and for the colours apart.
    /// </summary>
    [DataContract]
    public class LantavoBlackColorValue
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoBlackColorValue()
        {
        }

        /// <summary>
        /// The value for black.
        /// </summary>
        [DataMember]
        public double Black { get; set; }

        /// <summary>
        /// The value for the colours.
        /// </summary>
        [DataMember]
        public double Color { get; set; }
    }
}
