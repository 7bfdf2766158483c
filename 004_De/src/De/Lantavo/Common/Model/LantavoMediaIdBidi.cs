namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The medium a printer reports for a feeder.
    /// </summary>
    [DataContract]
    public class LantavoMediaIdBidi
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoMediaIdBidi()
        {
        }

        /// <summary>
        /// The printer's id of the medium; null when it reports none.
        /// </summary>
        [DataMember]
        public string MediaId { get; set; }

        /// <summary>
        /// Who set the value last.
        /// </summary>
        [DataMember]
        public LantavoUpdateMode UpdateMode { get; set; }
    }
}
