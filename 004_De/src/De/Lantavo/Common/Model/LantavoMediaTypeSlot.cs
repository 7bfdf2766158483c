namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// One media type slot of the host printer.
    /// </summary>
    [DataContract]
    public class LantavoMediaTypeSlot
    {
        /// <summary>
        /// The index of the slot at the printer.
        /// </summary>
        [DataMember]
        public int Index { get; set; }

        /// <summary>
        /// The media type the slot holds.
        /// </summary>
        [DataMember]
        public int MediaType { get; set; }
    }
}
