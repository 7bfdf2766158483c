namespace De.Lantavo.Common.Model
{
    using System;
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
        /// Creates the subset of a job object.
        /// </summary>
        /// <param name="jobObject">The job object.</param>
        /// <param name="jobPanelSubset">The subset of the object's panel.</param>
        public LantavoJobObjectSubset(LantavoJobObject jobObject, LantavoJobPanelSubset jobPanelSubset)
        {
            JobPanelSubset = jobPanelSubset;
            Id = jobObject.Id;
            Status = jobObject.Status;
            WaitingReason = jobObject.WaitingReason;
            FinishedAt = jobObject.FinishedAt;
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

        /// <summary>
        /// When the object's processing finished.
        /// </summary>
        [DataMember]
        public DateTime? FinishedAt { get; set; }

        /// <summary>
        /// How far the object's processing has come, from 0 to 1.
        /// </summary>
        [DataMember]
        public double OverallProgress { get; set; }

        /// <summary>
        /// Sets how far the object's processing has come.
        /// </summary>
        /// <param name="progress">The progress, from 0 to 1.</param>
        public void UpdateOverallProgress(double progress)
        {
            OverallProgress = progress;
        }
    }
}
