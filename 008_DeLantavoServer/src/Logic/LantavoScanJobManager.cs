/*
 * Schedules scan jobs from the job manager's pending queue into the scan processing of
 * LantavoScanJobManagerBase and sends finished scan files to mailboxes. Scheduling always goes
 * through one task execution helper, triggered by a periodic timer, by the job manager's
 * pending-jobs and queue-status events, and by the base class asking for a new job. Initialize
 * must be called once to start the timer and the event subscriptions. Each upload becomes a
 * mailbox write request, remembered with its job file until the mailbox manager's UploadFinished
 * event returns the result to the base class. The remaining overrides provide licensing, stamp,
 * edge and status hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.Threading;
using Ninject;
using De.Lantavo.Common;
using De.Lantavo.Common.Components;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.Mailbox;

namespace De.Lantavo.Server.Logic
{
    public class LantavoScanJobManager : LantavoScanJobManagerBase, ILantavoScanJobManager
    {
        #region fields

        /// <summary>
        /// Set by Initialize and checked there so a second call throws.
        /// </summary>
        private bool _initialized;
        private readonly ILantavoStampPresetProvider _stampProvider;
        private readonly ILantavoJobManager _jobManager;
        /// <summary>
        /// Created in Initialize and disposed in Dispose; it stays null until Initialize runs.
        /// </summary>
        private Timer _scheduleThreadTimer;

        /// <summary>
        /// The timer, both job manager events and TriggerRequestNewJob all pass through this one
        /// helper, so every trigger runs the same scheduling method.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorScheduleJobsForScanner;

        private readonly ILantavoMailboxManager _mailboxManager;
        private readonly ILantavoSettingManager _settingManager;
        private readonly LantavoServerSetting _serverSetting;
        /// <summary>
        /// Milliseconds; the 30000 default is replaced by the server setting in Initialize before
        /// the timer is created.
        /// </summary>
        private int _jobManagerPollingInterval = 30000;
        /// <summary>
        /// Filled in HandleFileUpload and emptied in MailboxManager_UploadFinished; lookup depends
        /// on the event carrying a request equal to the one that was added.
        /// </summary>
        private readonly Dictionary<LantavoMailboxRequest, LantavoJobFile> _dictionaryMailboxRequestToJobFile = new Dictionary<LantavoMailboxRequest, LantavoJobFile>();
        private readonly ILantavoLicenseManager _licenseManager;
        private readonly ILantavoUserAccountingProvider _userAccountingProvider;
        private readonly ILantavoTargetProvider _targetProvider;
        private bool _disposed;

        #endregion fields

        #region properties

        protected int MaximumTextRenderSize { get; set; }
        protected bool UseCheckGamutExtended { get; set; }

        #endregion properties

        #region constructors

        [Inject]
        public LantavoScanJobManager(
            ILantavoGraphicsCoreCommandManager graphicsCoreCommandManager,
            ILantavoJobManager jobManager,
            ILantavoStampPresetProvider stampProvider,
            ILantavoMailboxManager mailboxManager,
            ILantavoLicenseManager licenseManager,
            ILantavoSettingManager settingManager,
            ILantavoTargetProvider targetProvider,
            ILantavoUserAccountingProvider userAccountingProvider)
            : base(graphicsCoreCommandManager)
        {
            _jobManager = jobManager ?? throw new ArgumentNullException(nameof(jobManager));
            _stampProvider = stampProvider ?? throw new ArgumentNullException(nameof(stampProvider));
            _mailboxManager = mailboxManager ?? throw new ArgumentNullException(nameof(mailboxManager));
            _settingManager = settingManager ?? throw new ArgumentNullException(nameof(settingManager));
            // The null check on settingManager on the line above must stay before this read.
            _serverSetting = settingManager.ServerSetting;
            _targetProvider = targetProvider ?? throw new ArgumentNullException(nameof(targetProvider));
            _userAccountingProvider = userAccountingProvider ?? throw new ArgumentNullException(nameof(userAccountingProvider));

            // These settings are copied once at construction, so later changes to the server
            // setting are not picked up here.
            MaximumTextRenderSize = _serverSetting.MaximumTextRenderSize;
            UseCheckGamutExtended = _serverSetting.UseCheckGamutEx;

            GraphicsEngineDebugPath = _serverSetting.GraphicsEngineDebugPath;
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
            // The subscription is made in the constructor, so upload results are handled even
            // before Initialize is called.
            _mailboxManager.UploadFinished += MailboxManager_UploadFinished;

            // The synchronous scheduling method is wrapped into a function that returns an already
            // completed task, which is the worker form the helper takes.
            _executorScheduleJobsForScanner = new LantavoTaskExecutionHelper("ScanJobManager-ScheduleScanJobs")
                .SetWorker(LantavoTaskExtensions.CreateCompletedTaskFunction(new Action(ScheduleJobsForScannerViaExecutionHelper)));
        }

        #endregion constructors

        #region methods

        public void Initialize()
        {
            // The initialized check comes before the disposed check, and the flag is set before
            // the timer is built, so a failure later in this method still blocks a second call.
            if (_initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(
                    LantavoCommonResource.SingletonAlreadyInitialized, this.GetType().FullName));
            }

            if (_disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            _initialized = true;

            _jobManagerPollingInterval = _serverSetting.JobManagerPollingInterval;
            // The interval serves as both the first delay and the period: with 30000 the first run
            // comes after 30 s and then every 30 s. With 0 the timer fires once at once and does
            // not repeat.
            _scheduleThreadTimer = new Timer(ScheduleThread_TimerEvent, null, _jobManagerPollingInterval, _jobManagerPollingInterval);

            _jobManager.PendingJobsCollectionChanged += JobManager_PendingJobsCollectionChanged;
            _jobManager.PendingJobsQueueStatusChanged += JobManager_PendingJobsQueueStatusChanged;
        }

        /// <summary>
        /// Takes at most one job per run. It does nothing while the queue status has the Error flag
        /// or while the base class refuses (CanAcceptScanJob). A retrieved job is handed to
        /// processing first and only then stored as closed.
        /// </summary>
        private void ScheduleJobsForScannerViaExecutionHelper()
        {
            if (!_jobManager.PendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.Error))
            {
                if (CanAcceptScanJob())
                {
                    _jobManager.ResetNextJobItemForScan();
                    var jobItem = _jobManager.RetrieveNextJobItemForScan();
                    if (jobItem != null)
                    {
                        AddJobItemForProcessing(jobItem);
                        _jobManager.StoreClosedJobItem(jobItem);
                    }
                }
            }
        }

        /// <summary>
        /// The base class asks for its next job through the same helper, so its requests and the
        /// timer and event triggers run the same scheduling path.
        /// </summary>
        protected override void TriggerRequestNewJob()
        {
            TriggerTask(_executorScheduleJobsForScanner);
        }

        /// <summary>
        /// Builds a write request that moves the temporary file to the final mailbox path and
        /// chooses a recipient for email mailboxes. An unknown mailbox id is logged as an error,
        /// but the request is still registered and sent.
        /// </summary>
        protected override void HandleFileUpload(LantavoMailboxUploadHelper mailboxUploadHelper, LantavoJobFile jobFile)
        {
            if (mailboxUploadHelper == null) throw new ArgumentNullException(nameof(mailboxUploadHelper));
            if (jobFile == null) throw new ArgumentNullException(nameof(jobFile));

            var request = new LantavoMailboxRequest(
                LantavoMailboxRequestType.Write,
                new LantavoFileInfoBasic(mailboxUploadHelper.TemporaryFullFilePath),
                new LantavoFileInfoBasic(mailboxUploadHelper.FinalMailboxId, mailboxUploadHelper.FinalFullFilePath));

            var mailBox = _mailboxManager.Presets.FirstOrDefault(x => x.Id == mailboxUploadHelper.FinalMailboxId);

            if (mailBox != null)
            {
                // Only the Email and EmailAttachment groups set a recipient; for other groups
                // CurrentRecipientEmailAddress keeps whatever value the request starts with.
                if (mailBox.Group == LantavoMailboxGroup.Email || mailBox.Group == LantavoMailboxGroup.EmailAttachment)
                {
                    switch (mailBox.EmailRecipientMode)
                    {
                        case LantavoEmailAddressMode.ChooseOnDevice:
                            {
                                request.CurrentRecipientEmailAddress = jobFile.ScanSetting.RecipientEmail;
                                break;
                            }
                        // Falls back to the scan setting's recipient when the user is not found or
                        // has an empty email; a missing user is logged as an error and an empty
                        // email as a warning.
                        case LantavoEmailAddressMode.LoggedInUsersEmail:
                            {
                                var user = _userAccountingProvider.GetUserBySid(jobFile.JobItem.AccountingSetting.UserSid);

                                if (user == null || string.IsNullOrEmpty(user.Email))
                                    request.CurrentRecipientEmailAddress = jobFile.ScanSetting.RecipientEmail;
                                else
                                    request.CurrentRecipientEmailAddress = user.Email;

                                if (user == null)
                                {
                                    LantavoTracer.TraceError("User with Sid {0} was not found", jobFile.JobItem.AccountingSetting.UserSid);
                                    break;
                                }

                                if (String.IsNullOrEmpty(user.Email))
                                {
                                    LantavoTracer.TraceWarning("User with Sid {0} has no email address.", jobFile.JobItem.AccountingSetting.UserSid);
                                }

                                break;
                            }
                        // In this code this mode sets the same recipient as ChooseOnDevice.
                        case LantavoEmailAddressMode.FromSignature:
                            {
                                request.CurrentRecipientEmailAddress = jobFile.ScanSetting.RecipientEmail;
                                break;
                            }
                        default:
                            LantavoTracer.TraceError("Invalid {0}: {1}", nameof(mailBox.EmailRecipientMode), mailBox.EmailRecipientMode);
                            break;
                    }
                }
            }
            else
            {
                LantavoTracer.TraceError("No mailbox with id {0} found in mailbox manager", mailboxUploadHelper.FinalMailboxId);
            }
            // The entry is added before the request is sent, so an early UploadFinished can still
            // find it; Dictionary.Add throws if an equal request is already present.
            _dictionaryMailboxRequestToJobFile.Add(request, jobFile);
            _mailboxManager.MailboxRequest(request, Guid.Empty);
        }

        /// <summary>
        /// The file extension comes from the format setting's DefaultExtension; folder, name,
        /// mailbox id and the increment flag are passed on unchanged.
        /// </summary>
        protected override LantavoMailboxUploadHelper GetMailboxUploadHelper(string fileDestinationFolder, string fileName, LantavoFileFormatOutputSetting fileFormatSetting, int fileMailboxId, bool doIncrementFileName)
        {
            if (fileFormatSetting == null) throw new ArgumentNullException(nameof(fileFormatSetting));

            return _mailboxManager.FileUploadPreparations(fileDestinationFolder,
                fileName, fileFormatSetting.DefaultExtension, fileMailboxId, doIncrementFileName);
        }

        /// <summary>
        /// Each check is independent and any single unlicensed feature sets the result. The
        /// cloud-upload check needs both licenses missing: a job typed UploadFromCloudService with
        /// only UploadToAzure licensed gets no demo stamp from that check.
        /// </summary>
        protected override bool GetNeedDemoStamp(LantavoJobFile jobFile)
        {
            if (jobFile == null) throw new ArgumentNullException(nameof(jobFile));

            var jobItem = jobFile.JobItem;

            var needDemo = false;

            if (jobItem.JobType.HasFlag(LantavoJobTypes.UploadFromCloudService) &&
                (!_licenseManager.IsFeatureLicensed(LantavoFeatureLicense.UploadToCloudService))
                && !_licenseManager.IsFeatureLicensed(LantavoFeatureLicense.UploadToAzure))
            {
                needDemo = true;
            }

            if (jobItem.JobType.HasFlag(LantavoJobTypes.UploadFileFromNetwork) && !_licenseManager.IsFeatureLicensed(LantavoFeatureLicense.UploadFileFromNetwork))

            {
                needDemo = true;
            }

            if (jobItem.JobType.HasFlag(LantavoJobTypes.LinkToCloudService) && !_licenseManager.IsFeatureLicensed(LantavoFeatureLicense.LinkToCloud))
            {
                needDemo = true;
            }

            if (jobItem.JobType.HasFlag(LantavoJobTypes.ReportJobScanJob) && !_licenseManager.IsFeatureLicensed(LantavoFeatureLicense.ReportJobFunctionality))
            {
                needDemo = true;
            }

            return needDemo;
        }

        /// <summary>
        /// The edges stay zero unless at least one job object has a status other than
        /// LastMasterJob. In that case top and bottom come from the host printer's MasterLeadCopy
        /// and MasterTrailCopy. A job file with no objects gets zero edges.
        /// </summary>
        protected override LantavoMillimeterBorder GetLeadingTrailingEdge(LantavoJobFile jobFile)
        {
            if (jobFile == null) throw new ArgumentNullException(nameof(jobFile));

            var printSer = _serverSetting.SystemSetting.HostPrinterSetting;

            var scanEdges = new LantavoMillimeterBorder(0);

            if (jobFile.AllJobObjects().Any(x =>
                    x.Status != LantavoProcessingStatuses.LastMasterJob))
            {
                scanEdges.Top = printSer.MasterLeadCopy;
                scanEdges.Bottom = printSer.MasterTrailCopy;
            }

            return scanEdges;
        }

        /// <summary>
        /// Has three outcomes: null if one of the two caught exceptions occurs, an empty setting
        /// when no active stamp matches StampId, or a setting built from the preset with expanded
        /// text and a resolved image path.
        /// </summary>
        protected override LantavoStampSetting GetExpandedStampSetting(LantavoJobFile jobFile)
        {
            if (jobFile == null) throw new ArgumentNullException(nameof(jobFile));

            LantavoStampSetting result = null;

            try
            {
                var stampPreset = _stampProvider.ActiveListEntries.FirstOrDefault(x => x.Id == jobFile.ScanSetting.StampId);

                if (stampPreset != null)
                {
                    result = new LantavoStampSetting(stampPreset.Setting);

                    // First() throws InvalidOperationException when JobPages is empty; the catch
                    // below logs it and the method returns null.
                    var placeholderExpander = new LantavoStampPlaceholderExpander(this._targetProvider.HostPrinter, this._settingManager.NetworkSetting, jobFile.JobPages.First(), this._settingManager.ScanCounter, this._settingManager.CurrentCulture);
                    result.TextContent = placeholderExpander.ExpandText(result.TextContent);
                    result.ImagePath = _stampProvider.ResolveImagePath(result.ImagePath);
                }
                else
                {
                    result = new LantavoStampSetting();
                    LantavoTracer.TraceInfo("No stamp found for id {0}", jobFile.ScanSetting.StampId);
                }
            }
            catch (LantavoOperationFailedException e)
            {
                LantavoTracer.TraceException(e);
            }
            catch (InvalidOperationException e)
            {
                LantavoTracer.TraceException(e);
            }

            return result;
        }

        protected override void SetScanStatusAndFileSize(LantavoJobFile jobFile, LantavoProcessingStatuses status, long fileSize)
        {
            // A failed size update is logged and the status is still set afterwards.
            if (jobFile == null) throw new ArgumentNullException(nameof(jobFile));
            try
            {
                _jobManager.UpdateScanFileSize(jobFile.Id, fileSize);
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e);
            }

            SetScanStatus(jobFile, status);
        }

        protected override void SetScanStatus(LantavoJobFile jobFile, LantavoProcessingStatuses status)
        {
            if (jobFile == null) throw new ArgumentNullException(nameof(jobFile));
            try
            {
                // The job file's own status is set first, so it changes even when UpdateScanStatus
                // throws; the exception is logged and not rethrown.
                jobFile.ScanSetting.ScanStatus = status;
                _jobManager.UpdateScanStatus(jobFile.Id, status);
             }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e);
            }
        }

        #endregion methods

        #region events

        /// <summary>
        /// This runs as a System.Threading.Timer callback on a thread pool thread, where an
        /// exception that is not caught would end the process, so every exception is logged here.
        /// </summary>
        private void ScheduleThread_TimerEvent(object sender)
        {
            try
            {
                TriggerTask(_executorScheduleJobsForScanner);
            }
            catch (Exception e)
            {
                LantavoTracer.TraceExceptionMessageAndType(e);
            }
        }

        private void JobManager_PendingJobsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                TriggerTask(_executorScheduleJobsForScanner);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceExceptionMessageAndType(exception);
            }
        }

        /// <summary>
        /// Triggers only while the Error flag is clear; the scheduling method checks the flag again
        /// when it runs.
        /// </summary>
        private void JobManager_PendingJobsQueueStatusChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_jobManager.PendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.Error))
                {
                    TriggerTask(_executorScheduleJobsForScanner);
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceExceptionMessageAndType(exception);
            }
        }

        /// <summary>
        /// Results for requests that are not in the dictionary, such as uploads started elsewhere,
        /// are ignored. The entry is removed only after HandleUploadFinished returns, so if that
        /// call throws the entry stays.
        /// </summary>
        private void MailboxManager_UploadFinished(object sender, LantavoUploadFinishedEventArgs e)
        {
            try
            {
                if (e.Request != null && _dictionaryMailboxRequestToJobFile.TryGetValue(e.Request, out var jobFile))
                {
                    HandleUploadFinished(jobFile, e.Successful);
                    _dictionaryMailboxRequestToJobFile.Remove(e.Request);
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceExceptionMessageAndType(exception);
            }
        }

        #endregion events

        #region Dispose

        /// <summary>
        /// The base class is disposed first. The timer and the job manager subscriptions are
        /// released only when disposing is true, and the flag makes repeated calls do nothing here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!_disposed)
            {
                if (disposing)
                {
                    if (_scheduleThreadTimer != null)
                    {
                        _scheduleThreadTimer.Dispose();
                        _scheduleThreadTimer = null;
                    }

                    if (_jobManager != null)
                    {
                        _jobManager.PendingJobsCollectionChanged -= JobManager_PendingJobsCollectionChanged;
                        _jobManager.PendingJobsQueueStatusChanged -= JobManager_PendingJobsQueueStatusChanged;
                    }
                }
                // Initialize checks this flag and throws ObjectDisposedException once it is set.
                _disposed = true;
            }
        }

        #endregion Dispose
    }
}
