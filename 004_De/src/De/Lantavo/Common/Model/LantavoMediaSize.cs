namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A media size a printer knows.
    /// </summary>
    [DataContract]
    public class LantavoMediaSize
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoMediaSize()
        {
        }

        /// <summary>
        /// The id of the size.
        /// </summary>
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// The width in millimetres.
        /// </summary>
        [DataMember]
        public double X { get; set; }

        /// <summary>
        /// The length in millimetres.
        /// </summary>
        [DataMember]
        public double Y { get; set; }

        /// <summary>
        /// The printer's own code of the size (decimal, or hexadecimal after 0x).
        /// </summary>
        [DataMember]
        public string PrinterSpecificId { get; set; }
    }
}
