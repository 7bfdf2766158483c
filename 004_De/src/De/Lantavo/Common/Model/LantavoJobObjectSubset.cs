namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The part of a job object a queue list shows.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobObjectSubset
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoJobObjectSubset()
        {
        }

        /// <summary>
        /// The job panel the object belongs to.
        /// </summary>
        [DataMember]
        public LantavoJobPanelSubset JobPanelSubset { get; set; }

        /// <summary>
        /// The id of the job object.
        /// </summary>
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// The processing status of the object.
        /// </summary>
        [DataMember]
        public LantavoProcessingStatuses Status { get; set; }

        /// <summary>
        /// What holds the object back.
        /// </summary>
        [DataMember]
        public LantavoWaitingReasons WaitingReason { get; set; }
    }
}
