namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A range of lengths in millimetres, each end limited or not.
    /// </summary>
    [DataContract]
    public class LantavoMillimeterRange
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoMillimeterRange()
        {
        }

        /// <summary>
        /// The lower end.
        /// </summary>
        [DataMember]
        public double Minimum { get; set; }

        /// <summary>
        /// Whether the lower end limits the range.
        /// </summary>
        [DataMember]
        public LantavoRangeValueState MinimumRangeValueState { get; set; }

        /// <summary>
        /// The upper end.
        /// </summary>
        [DataMember]
        public double Maximum { get; set; }

        /// <summary>
        /// Whether the upper end limits the range.
        /// </summary>
        [DataMember]
        public LantavoRangeValueState MaximumRangeValueState { get; set; }
    }
}
