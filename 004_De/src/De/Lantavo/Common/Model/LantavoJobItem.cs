namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using De.Lantavo.Common.Interfaces;

    /// <summary>
    /// A print or scan job.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobItem : ILantavoJobCreationListItem
    {
        private static readonly string[] StoredMemberNames = { nameof(AccountingSetting), nameof(PrintSetting) };

        /// <summary>
        /// Creates a job without files.
        /// </summary>
        public LantavoJobItem()
        {
            JobFiles = new List<LantavoJobFile>();
            AccountingSetting = new LantavoJobAccountingSetting();
            IsVisible = true;
            PrintSetting = new LantavoPrintSetting();
            SetCollate = true;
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
        /// The print (nesting) settings of the whole job.
        /// </summary>
        [DataMember]
        public LantavoPrintSetting PrintSetting { get; set; }

        /// <summary>
        /// The pages of all files of the job.
        /// </summary>
        public LantavoJobPageCollection JobPages
        {
            get { return new LantavoJobPageCollection(this); }
        }

        /// <summary>
        /// Whether the sets of a job printed more than once are printed one whole set after another.
        /// </summary>
        [DataMember]
        public bool SetCollate { get; set; }

        /// <summary>
        /// The family of standard sizes the job's page sizes are taken from.
        /// </summary>
        [DataMember]
        public LantavoMediaSizeGroup MediaSizeGroup { get; set; }

        /// <summary>
        /// Whether the sets of the job are printed side by side rather than one after another; no set
        /// separators are printed between them.
        /// </summary>
        [DataMember]
        public bool ConcurrentPrint { get; set; }

        /// <summary>
        /// Whether a separator sheet is printed after each set of a job printed in collated sets.
        /// </summary>
        [DataMember]
        public bool DoPrintSetSeparator { get; set; }

        /// <summary>
        /// Whether a separator sheet is printed after the job.
        /// </summary>
        [DataMember]
        public bool DoPrintJobSeparator { get; set; }

        /// <summary>
        /// How many sets of the job are printed (<see cref="LantavoPrintSetting.SetCount"/>; 1 without a print setting).
        /// </summary>
        public int SetCount
        {
            get { return PrintSetting?.SetCount ?? 1; }
        }

        /// <summary>
        /// The title the job is printed and accounted with: the name it is shown with.
        /// </summary>
        public string JobTitle
        {
            get { return DisplayName; }
        }

        /// <summary>
        /// The id of the hot folder or e-mail print preset that created the job.
        /// </summary>
        [DataMember]
        public int PresetId { get; set; }

        /// <summary>
        /// The accounting and print settings as the job database keeps them (<see cref="LantavoStoredMembers"/>); not sent.
        /// </summary>
        public string StoredMembers
        {
            get { return LantavoStoredMembers.Write(this, StoredMemberNames); }
            set { LantavoStoredMembers.Read(this, value, StoredMemberNames); }
        }

        /// <summary>
        /// Forgets the black and white points calculated from an image for the adaptive filters of every area, so
        /// they are calculated again for the next image.
        /// </summary>
        public void ClearCalculatedAdaptiveValues()
        {
            var chains = AllJobAreas().Select(x => x.PrintQualitySetting).Where(x => x != null)
                .SelectMany(x => new[] { x.FilterChainRgb, x.FilterChainLab, x.FilterChainCmyk, x.FilterChainGray, x.FilterChainBlack })
                .Where(x => x != null);
            foreach (var filter in chains.SelectMany(x => new LantavoFilterBlackWhiteBase[] { x.BlackWhitePoint, x.SnapBlackWhite }).Where(x => x != null))
            {
                foreach (var point in new[] { filter.BlackPoint, filter.WhitePoint }.Where(x => x != null && x.IsAdaptive))
                {
                    point.Value = new LantavoColorQuad(-1, -1, -1, 0);
                }
            }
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

        /// <summary>
        /// Sets a status on the job's objects whose status meets a condition.
        /// </summary>
        /// <param name="status">The new status.</param>
        /// <param name="condition">Whether an object's status is to be replaced.</param>
        public void SetStatuses(LantavoProcessingStatuses status, Func<LantavoProcessingStatuses, bool> condition)
        {
            foreach (var jobObject in AllJobObjects().Where(x => condition(x.Status)))
            {
                jobObject.Status = status;
            }
        }

        /// <summary>
        /// Opens the waiting objects and those not yet processed (a restarted job's objects are set back to undefined).
        /// </summary>
        public void SetStatusesOpenedFromWaiting()
        {
            SetStatuses(LantavoProcessingStatuses.Opened, x => x == LantavoProcessingStatuses.Waiting || x == LantavoProcessingStatuses.Undefined);
        }

        /// <summary>
        /// Lets the opened objects wait for printing.
        /// </summary>
        public void SetStatusesWaitingFromOpened()
        {
            SetStatuses(LantavoProcessingStatuses.Waiting, x => x == LantavoProcessingStatuses.Opened);
        }

        /// <summary>
        /// Pauses the opened objects.
        /// </summary>
        public void SetStatusesPausedFromOpened()
        {
            SetStatuses(LantavoProcessingStatuses.Paused, x => x == LantavoProcessingStatuses.Opened);
        }

        /// <summary>
        /// Opens the objects that wait, are paused or stored, for a client to edit the job.
        /// </summary>
        public void SetStatusesOpenedFromForOpen()
        {
            SetStatuses(
                LantavoProcessingStatuses.Opened,
                x => x == LantavoProcessingStatuses.Waiting || x == LantavoProcessingStatuses.Paused || x == LantavoProcessingStatuses.Stored);
        }

        /// <summary>
        /// Stores the objects that are still opened after the print statuses were set: they are not printed.
        /// </summary>
        public void SetStatusesDoNotPrintFromOpenedAndDoNotPrint()
        {
            SetStatuses(LantavoProcessingStatuses.Stored, x => x == LantavoProcessingStatuses.Opened);
        }

        /// <summary>
        /// Gives whether objects wait for printing, which a pause holds back.
        /// </summary>
        public bool CanPutOnHold()
        {
            return GetStatuses().HasAny(LantavoProcessingStatuses.Waiting);
        }

        /// <summary>
        /// Gives whether objects were held back by a pause.
        /// </summary>
        public bool CanResume()
        {
            return GetStatuses().HasAny(LantavoProcessingStatuses.PauseRequested);
        }

        /// <summary>
        /// Gives whether an object is not yet final, so the job can be taken out of the queue.
        /// </summary>
        public bool CanRemove()
        {
            return !GetStatuses().HasOnly(LantavoProcessingStatuses.SetToRepeatPrintFromApplicationMask);
        }

        /// <summary>
        /// Gives whether no object is on its way to the printer or printing, so the job can be deleted at once.
        /// </summary>
        public bool CanDelete()
        {
            return GetStatuses().HasNo(LantavoProcessingStatuses.StatusWaitingToBeTransferred | LantavoProcessingStatuses.IsSendingToPrinting
                | LantavoProcessingStatuses.IsSentToPrinting);
        }

        /// <summary>
        /// Hands the providers to every area of the job.
        /// </summary>
        /// <param name="providers">The providers.</param>
        public void SetProvidersRecursively(ILantavoProviders providers)
        {
            foreach (var jobFile in JobFiles)
            {
                jobFile.SetProvidersRecursively(providers);
            }
        }
    }
}
