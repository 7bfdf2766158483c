namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A print or scan job.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobItem
    {
        /// <summary>
        /// The id of the job.
        /// </summary>
        [DataMember]
        public long Id { get; set; }
    }
}
