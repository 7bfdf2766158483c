namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The part of a job item a queue list shows.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobItemSubset
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoJobItemSubset()
        {
            JobFileSubsets = new List<LantavoJobFileSubset>();
        }

        /// <summary>
        /// Creates the subset of a job item with the subsets of its files.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        public LantavoJobItemSubset(LantavoJobItem jobItem)
        {
            Id = jobItem.Id;
            JobType = jobItem.JobType;
            LastSubmittedAt = jobItem.LastSubmittedAt;
            JobPriority = jobItem.JobPriority;
            SecurePrintingMode = jobItem.SecurePrintingMode;
            JobCreatorType = jobItem.JobCreatorType;
            UserSid = jobItem.AccountingSetting?.UserSid;
            JobOwner = jobItem.JobOwner;
            SecurePrintingToken = jobItem.SecurePrintingToken;
            DisplayName = jobItem.DisplayName;
            JobTitle = jobItem.JobTitle;
            JobFileSubsets = jobItem.JobFiles.Select(x => new LantavoJobFileSubset(x, this)).ToList();
        }

        /// <summary>
        /// The id of the job item.
        /// </summary>
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// The kind of job.
        /// </summary>
        [DataMember]
        public LantavoJobTypes JobType { get; set; }

        /// <summary>
        /// When the job item was created.
        /// </summary>
        [DataMember]
        public DateTime DateTime { get; set; }

        /// <summary>
        /// When the job item was last submitted.
        /// </summary>
        [DataMember]
        public DateTime LastSubmittedAt { get; set; }

        /// <summary>
        /// The job files.
        /// </summary>
        [DataMember]
        public List<LantavoJobFileSubset> JobFileSubsets { get; set; }

        /// <summary>
        /// The priority of the job in the pending queue.
        /// </summary>
        [DataMember]
        public LantavoPendingJobPriority JobPriority { get; set; }

        /// <summary>
        /// How the job is held back until its owner releases it.
        /// </summary>
        [DataMember]
        public LantavoSecurePrintingMode SecurePrintingMode { get; set; }

        /// <summary>
        /// The kind of client that created the job.
        /// </summary>
        [DataMember]
        public LantavoClientTypes JobCreatorType { get; set; }

        /// <summary>
        /// The SID of the job's owner.
        /// </summary>
        [DataMember]
        public string UserSid { get; set; }

        /// <summary>
        /// The name of the job's owner.
        /// </summary>
        [DataMember]
        public string JobOwner { get; set; }

        /// <summary>
        /// The name the job is shown with.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// The number the job is shown with.
        /// </summary>
        [DataMember]
        public int DisplayNumber { get; set; }

        /// <summary>
        /// The title the job was given.
        /// </summary>
        [DataMember]
        public string JobTitle { get; set; }

        /// <summary>
        /// How long printing the job takes.
        /// </summary>
        [DataMember]
        public TimeSpan PrintingTime { get; set; }

        /// <summary>
        /// Gives the areas of all pages of all files of the job.
        /// </summary>
        public IEnumerable<LantavoJobAreaSubset> AllJobAreaSubsets()
        {
            return JobFileSubsets.SelectMany(x => x.JobPageSubsets).SelectMany(x => x.JobAreaSubsets);
        }

        /// <summary>
        /// Gives the objects of all panels of all areas of the job.
        /// </summary>
        public IEnumerable<LantavoJobObjectSubset> AllJobObjectSubsets()
        {
            return AllJobAreaSubsets().SelectMany(x => x.JobPanelSubsets).SelectMany(x => x.JobObjectSubsets);
        }

        /// <summary>
        /// Gives the statuses of the job: those of its files' scans and of its objects combined.
        /// </summary>
        public LantavoProcessingStatuses GetStatuses()
        {
            return JobFileSubsets.Select(x => x.ScanStatus).Concat(AllJobObjectSubsets().Select(x => x.Status))
                .Aggregate(LantavoProcessingStatuses.None, (statuses, status) => statuses | status);
        }

        /// <summary>
        /// Gives what holds the job back: the waiting reasons of its objects combined.
        /// </summary>
        public LantavoWaitingReasons GetWaitingReasons()
        {
            return AllJobObjectSubsets().Aggregate(LantavoWaitingReasons.None, (reasons, x) => reasons | x.WaitingReason);
        }

        /// <summary>
        /// The token that releases the securely printed job; kept on the server, not sent to clients.
        /// </summary>
        public string SecurePrintingToken { get; set; }
    }
}
