namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// A print or scan job.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobItem
    {
        /// <summary>
        /// Creates a job without files.
        /// </summary>
        public LantavoJobItem()
        {
            JobFiles = new List<LantavoJobFile>();
            AccountingSetting = new LantavoJobAccountingSetting();
            IsVisible = true;
        }

        /// <summary>
        /// The id of the job.
        /// </summary>
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// The kind of job.
        /// </summary>
        [DataMember]
        public LantavoJobTypes JobType { get; set; }

        /// <summary>
        /// The files of the job.
        /// </summary>
        [DataMember]
        public List<LantavoJobFile> JobFiles { get; set; }

        /// <summary>
        /// The kind of client that created the job.
        /// </summary>
        [DataMember]
        public LantavoClientTypes JobCreatorType { get; set; }

        /// <summary>
        /// The name the job is shown with.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// The name of the job's owner.
        /// </summary>
        [DataMember]
        public string JobOwner { get; set; }

        /// <summary>
        /// Whether the job is shown in the queues; a hidden job is deleted.
        /// </summary>
        [DataMember]
        public bool IsVisible { get; set; }

        /// <summary>
        /// When the job was last submitted.
        /// </summary>
        [DataMember]
        public DateTime LastSubmittedAt { get; set; }

        /// <summary>
        /// The priority of the job in the pending queue.
        /// </summary>
        [DataMember]
        public LantavoPendingJobPriority JobPriority { get; set; }

        /// <summary>
        /// How the job is released for printing.
        /// </summary>
        [DataMember]
        public LantavoSecurePrintingMode SecurePrintingMode { get; set; }

        /// <summary>
        /// The token that releases a securely printed job.
        /// </summary>
        [DataMember]
        public string SecurePrintingToken { get; set; }

        /// <summary>
        /// Who the job is accounted to.
        /// </summary>
        [DataMember]
        public LantavoJobAccountingSetting AccountingSetting { get; set; }

        /// <summary>
        /// The pages of all files of the job.
        /// </summary>
        public IEnumerable<LantavoJobPage> JobPages
        {
            get { return AllJobPages(); }
        }

        /// <summary>
        /// Gives the pages of all files of the job.
        /// </summary>
        public IEnumerable<LantavoJobPage> AllJobPages()
        {
            return JobFiles.SelectMany(x => x.JobPages);
        }

        /// <summary>
        /// The areas of every page of every file of the job, in order.
        /// </summary>
        public IEnumerable<LantavoJobArea> AllJobAreas()
        {
            return JobFiles.SelectMany(file => file.JobPages).SelectMany(page => page.JobAreas);
        }

        /// <summary>
        /// Gives the objects of all panels of the job.
        /// </summary>
        public IEnumerable<LantavoJobObject> AllJobObjects()
        {
            return AllJobAreas().SelectMany(x => x.JobPanels).SelectMany(x => x.JobObjects);
        }

        /// <summary>
        /// Gives the statuses of the job's scan files and objects, combined.
        /// </summary>
        public LantavoProcessingStatuses GetStatuses()
        {
            return JobFiles.Select(x => x.ScanStatus).Concat(AllJobObjects().Select(x => x.Status))
                .Aggregate(LantavoProcessingStatuses.None, (statuses, status) => statuses | status);
        }

        /// <summary>
        /// Gives the reasons the job's objects wait for, combined.
        /// </summary>
        public LantavoWaitingReasons GetWaitingReasons()
        {
            return AllJobObjects().Aggregate(LantavoWaitingReasons.None, (reasons, x) => reasons | x.WaitingReason);
        }
    }
}
