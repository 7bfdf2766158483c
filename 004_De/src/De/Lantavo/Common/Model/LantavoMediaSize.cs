namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A media size a printer knows.
    /// </summary>
    [DataContract]
    public class LantavoMediaSize : LantavoSizeTuple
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
        /// The printer's own code of the size (decimal, or hexadecimal after 0x).
        /// </summary>
        [DataMember]
        public string PrinterSpecificId { get; set; }

        /// <summary>
        /// Whether the size is cut from a roll or a cut sheet.
        /// </summary>
        [DataMember]
        public LantavoMediaCutType CutType { get; set; }

        /// <summary>
        /// Whether the size is offered when a size is chosen for a job.
        /// </summary>
        [DataMember]
        public bool IsFavorite { get; set; }
    }
}
