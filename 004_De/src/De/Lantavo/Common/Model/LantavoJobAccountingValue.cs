namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The value given for one accounting field of a job.
    /// </summary>
    [DataContract]
    public class LantavoJobAccountingValue
    {
        /// <summary>
        /// The id of the accounting field (tag).
        /// </summary>
        [DataMember]
        public int TagId { get; set; }

        /// <summary>
        /// The value given.
        /// </summary>
        [DataMember]
        public string Value { get; set; }
    }
}
