namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How much paper a feeder has left, as the printer reports it.
    /// </summary>
    [DataContract]
    public class LantavoRemainingPaperBidi
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoRemainingPaperBidi()
        {
        }

        /// <summary>
        /// The amount left, in Unit.
        /// </summary>
        [DataMember]
        public double Value { get; set; }

        /// <summary>
        /// The unit of Value.
        /// </summary>
        [DataMember]
        public LantavoFeederUnit Unit { get; set; }
    }
}
