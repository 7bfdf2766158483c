/*
 * Turns pending job items for the host printer into print sets and hands them to a print service
 * through callbacks. A polling timer, job and target manager events and RequestJobForPrinter push
 * printer IDs onto a schedule queue and a send queue, and each queue is drained by its own task
 * execution helper. Scheduling checks the printer, filters printable job objects, converts them to
 * print objects, groups them into tasks and a set with optional separators, and adds the set to a
 * per-printer collection. Sending takes the first set, tests and submits it, and removes it on
 * success. Initialize must run before RequestJobForPrinter.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;

using De.Lantavo.Common;
using De.Lantavo.Common.Components;
using De.Lantavo.Common.Helpers;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;

using Ninject;

namespace De.Lantavo.Server.Logic
{
    /// <summary>
    /// Worker class which submits jobs to print engine
    /// </summary>
    public sealed class LantavoEngineJobManager : ILantavoEngineJobManager, IDisposable
    {
        #region Constants

        /// <summary>
        /// Mask of printer activities; PrinterAvailable reports the printer as unavailable when the
        /// current activities share any flag with this value.
        /// </summary>
        private const LantavoPrinterActivities printerActivitiesBlockingPrint = (LantavoPrinterActivities)0x40000008L;

        #endregion


        #region Fields

        /// <summary>
        /// Set only at the end of Initialize. A second Initialize call throws, and
        /// RequestJobForPrinter throws while it is still false.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// One prioritized collection of print sets per printer ID. Entries are created on first
        /// use by GetPrintSetPriorityQueue and are never removed. The dictionary is concurrent, but
        /// every read or change of a collection it holds is done under _printSetScheduleLock.
        /// </summary>
        private readonly ConcurrentDictionary<long, LantavoPrioritizedCollection<LantavoPrintSet, LantavoPrintSetPriority>> _printSetSchedule = new();
        /// <summary>
        /// Read lock for lookups, Any and TryGetFirst; write lock for creating a collection,
        /// Include, Clear, Remove and RemoveAll. The default constructor disallows recursion, so
        /// every caller gets the collection from GetPrintSetPriorityQueue before it takes the lock.
        /// Calling it while the lock is held would throw LockRecursionException.
        /// </summary>
        private readonly System.Threading.ReaderWriterLockSlim _printSetScheduleLock = new();

        /// <summary>
        /// Fires ScheduleJobsForPrintersTimerDoWork once per polling interval after Initialize
        /// starts it. That work queues the host printer for both scheduling and sending, so a set
        /// whose send failed is retried at the latest on the next tick.
        /// </summary>
        private readonly LantavoTimer _timerScheduleJobsForPrinters;
        /// <summary>
        /// Runs ScheduleJobsForPrintersViaExecutionHelper, which drains _printersToScheduleJobs.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorScheduleJobsForPrinters;
        /// <summary>
        /// Runs SendJobsForPrintersViaExecutionHelper, which drains _printersToSendJobs. Sending
        /// therefore runs apart from scheduling, and both touch the schedule only under the lock.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorSendJobsForPrinters;

        /// <summary>
        /// Polling period in milliseconds (30000 by default). The constructor takes
        /// JobManagerPollingInterval of the server setting before it builds the timer.
        /// </summary>
        private int _jobManagerPollingInterval = 30000;

        private readonly ILantavoMediaManager _mediaManager;
        private readonly ILantavoStampPresetProvider _stampProvider;
        private readonly ILantavoJobManager _jobManager;
        private readonly ILantavoTargetManager _targetManager;
        private readonly ILantavoCallbackManager<ILantavoServiceCallback> _callbackManager;
        private readonly ILantavoSettingManager _settingManager;
        private readonly LantavoServerSetting _serverSetting;
        private readonly ILantavoLicenseManager _licenseManager;
        private readonly ILantavoUserAccountingProvider _userAccountingProvider;
        private readonly ILantavoAccountingLogManager _accountingLogManager;
        private readonly ILantavoListEntryProvider<LantavoHpglPreset> _hpglPresetManager;
        private readonly ILantavoListEntryProvider<LantavoPsPreset> _postscriptPresetProvider;
        private readonly ILantavoListEntryProvider<LantavoPrintQualityPreset> _printQualityPresetProvider;
        private readonly ILantavoColorProfileProvider _colorProfileProvider;
        private readonly ILantavoProviders _providers;
        private readonly ILantavoSheetManager _sheetManager;

        /// <summary>
        /// Printer IDs waiting for a scheduling run. AddPrintersToScheduleList skips an ID that is
        /// already queued, and only requests a run when it enqueued something.
        /// </summary>
        private readonly ConcurrentQueue<long> _printersToScheduleJobs = new();
        /// <summary>
        /// Printer IDs waiting for a send run. It is filled the same way as the schedule queue, by
        /// AddPrintersToSendList.
        /// </summary>
        private readonly ConcurrentQueue<long> _printersToSendJobs = new();

        /// <summary>
        /// ID of the job item that ScheduleJobsForPrinter is converting right now, and null outside
        /// that loop. JobManager_QueryJobItemsDelete compares the deleted IDs against it to decide
        /// whether the set under construction must be dropped.
        /// </summary>
        private long? _currentlyProcessedJobId;
        /// <summary>
        /// Reset to false for each job item the scheduling loop takes. The delete event sets it,
        /// and the loop reads it just before including the finished print set, so a job deleted
        /// during conversion never reaches the queue.
        /// </summary>
        private bool _cancelCurrentJob;
        /// <summary>
        /// Set once by Dispose(bool). Initialize and RequestJobForPrinter throw
        /// ObjectDisposedException when it is true.
        /// </summary>
        private bool _disposed;

        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoEngineJobManager"/> class.
        /// </summary>
        /// <param name="mediaManager">The media manager.</param>
        /// <param name="jobManager">The job manager.</param>
        /// <param name="targetManager">The target manager.</param>
        /// <param name="callbackManager">The callback manager.</param>
        /// <param name="stampProvider">The stamp provider.</param>
        /// <param name="licenseManager">The license manager.</param>
        /// <param name="userAccountingProvider">The user accounting provider.</param>
        /// <param name="settingManager">The setting manager.</param>
        /// <param name="accountingLogManager">The accounting log manager.</param>
        /// <param name="hpglPresetProvider">The HPGL preset provider.</param>
        /// <param name="postscriptPresetProvider">The PostScript preset provider.</param>
        /// <param name="printQualityPresetProvider">The print quality preset provider.</param>
        /// <param name="colorProfileProvider">The ICC provider.</param>
        /// <param name="providers">The providers.</param>
        /// <param name="sheetManager">The sheet manager.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="mediaManager"/>
        /// or
        /// <paramref name="jobManager"/>
        /// or
        /// <paramref name="targetManager"/>
        /// or
        /// <paramref name="callbackManager"/>
        /// or
        /// <paramref name="stampProvider"/>
        /// or <paramref name="licenseManager"/>
        /// or <paramref name="userAccountingProvider"/>
        /// or <paramref name="settingManager"/>
        /// or <paramref name="accountingLogManager"/>
        /// or <paramref name="hpglPresetProvider"/>
        /// or <paramref name="postscriptPresetProvider"/>
        /// or <paramref name="printQualityPresetProvider"/>
        /// or <paramref name="colorProfileProvider"/>
        /// or <paramref name="providers"/>
        /// or <paramref name="sheetManager"/>
        /// </exception>
        [Inject]
        public LantavoEngineJobManager(ILantavoMediaManager mediaManager, ILantavoJobManager jobManager, ILantavoTargetManager targetManager, ILantavoCallbackManager<ILantavoServiceCallback> callbackManager, ILantavoStampPresetProvider stampProvider, ILantavoLicenseManager licenseManager,
             ILantavoUserAccountingProvider userAccountingProvider, ILantavoSettingManager settingManager, ILantavoAccountingLogManager accountingLogManager,
            ILantavoListEntryProvider<LantavoHpglPreset> hpglPresetProvider, ILantavoListEntryProvider<LantavoPsPreset> postscriptPresetProvider,
            ILantavoListEntryProvider<LantavoPrintQualityPreset> printQualityPresetProvider, ILantavoColorProfileProvider colorProfileProvider, ILantavoProviders providers,
            ILantavoSheetManager sheetManager)
        {
            // Every dependency is null-checked here, so methods below use the fields without
            // further checks.
            this._mediaManager = mediaManager ?? throw new ArgumentNullException(nameof(mediaManager));
            this._jobManager = jobManager ?? throw new ArgumentNullException(nameof(jobManager));
            this._targetManager = targetManager ?? throw new ArgumentNullException(nameof(targetManager));
            this._callbackManager = callbackManager ?? throw new ArgumentNullException(nameof(callbackManager));
            this._settingManager = settingManager ?? throw new ArgumentNullException(nameof(settingManager));
            // Read after the null check on the line above, so a null settingManager throws
            // ArgumentNullException before this dereference can fail.
            this._serverSetting = settingManager.ServerSetting;
            this._stampProvider = stampProvider ?? throw new ArgumentNullException(nameof(stampProvider));
            this._licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
            this._userAccountingProvider = userAccountingProvider ?? throw new ArgumentNullException(nameof(userAccountingProvider));
            this._accountingLogManager = accountingLogManager ?? throw new ArgumentNullException(nameof(accountingLogManager));
            this._hpglPresetManager = hpglPresetProvider ?? throw new ArgumentNullException(nameof(hpglPresetProvider));
            this._postscriptPresetProvider = postscriptPresetProvider ?? throw new ArgumentNullException(nameof(postscriptPresetProvider));
            this._printQualityPresetProvider = printQualityPresetProvider ?? throw new ArgumentNullException(nameof(printQualityPresetProvider));
            this._colorProfileProvider = colorProfileProvider ?? throw new ArgumentNullException(nameof(colorProfileProvider));
            this._providers = providers ?? throw new ArgumentNullException(nameof(providers));
            this._sheetManager = sheetManager ?? throw new ArgumentNullException(nameof(sheetManager));

            // Replaces the default 30000 before the timer is built, because the timer below takes
            // the interval at construction.
            _jobManagerPollingInterval = _serverSetting.JobManagerPollingInterval;
            // The timer name embeds this instance's hash code, so timers of separate instances
            // usually carry different names. The interval value is passed twice.
            _timerScheduleJobsForPrinters = new LantavoTimer(string.Format(CultureInfo.InvariantCulture, "EngineJobManager-ScheduleJobs{0}", GetHashCode()), _jobManagerPollingInterval, _jobManagerPollingInterval, false, ScheduleJobsForPrintersTimerDoWork);
            // The synchronous drain methods are wrapped into functions that return a completed
            // task, the worker shape the execution helper takes.
            _executorScheduleJobsForPrinters = new LantavoTaskExecutionHelper("EngineJobManager-ScheduleJobs")
                .SetWorker(LantavoTaskExtensions.CreateCompletedTaskFunction(ScheduleJobsForPrintersViaExecutionHelper));
            _executorSendJobsForPrinters = new LantavoTaskExecutionHelper("EngineJobManager-SendJobs")
                .SetWorker(LantavoTaskExtensions.CreateCompletedTaskFunction(SendJobsForPrintersViaExecutionHelper));
        }

        #endregion


        #region Methods

        /// <summary>
        /// Builds one engine print object from a job object. It walks up panel, area, page, file
        /// and item, copies their settings, and resolves media path, zoom, stamp, exit tray,
        /// feeder, density, demo stamp flag and label hints. It returns null for a null job object
        /// or an HTML or Another file. It throws ArgumentException when no feeder or media size
        /// fits or when the scan color mode is invalid. It also writes AttachedTargetId,
        /// UsedMonochromeColorant and UsedFeederMediaSizeId back to the job object.
        /// </summary>
        private LantavoPrintObject CreateEnginePrintObject(LantavoJobObject jobObject, ILantavoBasicJobData jobData, LantavoInstalledPrinter printer, LantavoColorantColor? monochromeColorant, string jobCreatorApplication)
        {
            // JobObjectsToPrintObjects drops null results, so a null job object simply yields no
            // print object.
            if (jobObject == null)
            {
                return null;
            }

            var jobPanel = jobObject.JobPanel;
            var jobArea = jobPanel.JobArea;
            var jobPage = jobArea.JobPage;
            var jobFile = jobPage.JobFile;
            var jobItem = jobFile.JobItem;
            var fileDetail = jobFile.FileDetail;

            // These file types produce no print object, so their job objects never reach the print
            // service; callers skip the null.
            switch (fileDetail.FileType)
            {
                case LantavoFileType.Html:
                case LantavoFileType.Another:
                    return null;
            }

            var printObject = new LantavoPrintObject
            {
                Id = jobObject.Id,
                SetNumber = jobObject.SetNumber,
                CopyNumber = jobObject.CopyNumber,
                JobPanelId = jobPanel.Id,
                PrintSetting = jobArea.PrintSetting,
            };

            var pageDetail = fileDetail.GetPageDetailByIndex(jobPage.PageIndex);

            // Written to the job object before any later step can throw, so it stays set even when
            // conversion fails.
            jobObject.AttachedTargetId = printer.Id;

            var doCropOnPrinterMargins = jobArea.PlacementSetting.DoCropOnPrinterMargins;
            printObject.DoCropOnPrinterMargins = doCropOnPrinterMargins;
            // The border is taken at LantavoMarginType.Maximum, whatever the job's own margin settings
            // are.
            printObject.PrinterBorder = printer.PrinterMillimeterBorder(LantavoMarginType.Maximum);
            // Zero-based position of this page in the job item's page list;
            // GetPageSetCopyNumberHint shows it plus one.
            printObject.PrintRelatedPageIndex = jobItem.JobPages.IndexOf(jobPage);

            LantavoEngineJobManagerStatic.SetScalingPlacementToPrintObject(printObject, jobObject, null, printer, _serverSetting.SystemSetting.HostPrinterSetting, _jobManager.UpdateJobObjectStatus);

            printObject.PrintQualitySetting = jobArea.PrintQualitySetting.DeepClone();
            // The print object carries the effective color mode computed by the job area, not the
            // mode that was requested.
            printObject.PrintQualitySetting.ColorMode = jobArea.CalculateEffectiveColorMode();
            printObject.TechnicalLabel = jobArea.TechnicalLabel;
            printObject.FileType = fileDetail.FileType;
            printObject.ImageDataFormat = fileDetail.ImageDataFormat;
            printObject.HpglSetting = jobArea.HpglSetting;
            printObject.PsSetting = jobArea.PsSetting;
            printObject.JobTitle = jobItem.JobTitle;
            printObject.JobOwner = jobItem.JobOwner;
            printObject.JobId = jobItem.Id;
            // A null colorant means the configured colorant is not possible on this printer (see
            // ScheduleJobsForPrinter), and MonochromeColorant then keeps whatever value the print
            // object already has.
            if (monochromeColorant != null)
            {
                printObject.MonochromeColorant = monochromeColorant.Value;
            }

            // Copied back after the conditional, so the job object records the colorant the print
            // object actually ends up with.
            jobObject.UsedMonochromeColorant = printObject.MonochromeColorant;
            // An unknown user SID gives an empty UserName rather than failing.
            var user = _userAccountingProvider.GetUserBySid(jobItem.AccountingSetting.UserSid);
            printObject.UserName = user != null ? user.DisplayName : string.Empty;
            // Accounting fields are keyed by tag display name. Values whose tag ID matches no tag
            // are dropped. If two tags share a display name, the indexer keeps the value seen
            // last.
            foreach (var accountingItem in jobItem.AccountingSetting.AccountingValues)
            {
                var tag = _userAccountingProvider.Tags.FirstOrDefault(x => x.Id == accountingItem.TagId);
                if (tag != null)
                {
                    printObject.AccountingFields[tag.DisplayName] = accountingItem.Value;
                }
            }

            printObject.Mirroring = jobArea.Mirroring;
            printObject.OriginalFileName = fileDetail.OriginalFileName;
            printObject.PageDetail = pageDetail;
            printObject.PrintFileFingerprint = fileDetail.FileFingerprint;
            // Both conditions must hold. For example, a page flagged as inked with an inked area
            // of 0 gives false.
            printObject.IsInkedArea = jobPage.IsInkedArea && jobPage.PageDetail.InkedArea.Area > 0;

            // The media and print mode versions taken from this path feed the source DPI and
            // printer hints further down.
            var mediaPrintModeVersionPath = _mediaManager.GetMediaPrintModeVersionPath(jobObject);
            printObject.MediaPrintModeVersionPath = mediaPrintModeVersionPath;
            var mediaInfoVersion = mediaPrintModeVersionPath.MediaInfoVersion;
            var printModeVersion = mediaPrintModeVersionPath.PrintModeVersion;

            // Do after creation of media print mode version path
            SetMediaZoomToPrintObject(printObject);

            printObject.ImageEnhancement = jobArea.ImageEnhancement;

            // Stamp, exit tray and feeder are resolved in this order. The feeder step can throw,
            // and then the print object is discarded.
            SetStampToPrintObject(printObject, jobArea, jobData);

            SetFoldingAndExitTrayToPrintObject(printObject, jobArea, printer);

            // SetFeederToPrintObject throws ArgumentException when no media size can be chosen,
            // and every step after this line is then skipped for the job object.
            SetFeederToPrintObject(printObject, jobObject, printer);

            var systemSetting = _serverSetting.SystemSetting;
            printObject.FileFormatSetting = systemSetting.FileFormatSetting;
            var printerStatePrinterSpecificOpenApi = printer.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi;
            // Densities are set only when the printer reports this state. Otherwise PrintDensity
            // is left as the print object already has it.
            if (printerStatePrinterSpecificOpenApi is not null)
            {
                // Jobs without a scan setting take the RIP density; scan or copy jobs take the
                // copy density.
                if (jobFile.ScanSetting is null)
                {
                    printObject.PrintDensity = printerStatePrinterSpecificOpenApi.Setting.PrintDensityRip;
                }
                else
                {
                    printObject.PrintDensity = printerStatePrinterSpecificOpenApi.Setting.PrintDensityCopy;
                }

                // Clamp to supported range.
                foreach (var densityAssignment in printObject.PrintDensity.Density)
                {
                    //min
                    densityAssignment.ValueK = Math.Min(densityAssignment.ValueK, (short)printerStatePrinterSpecificOpenApi.Status.PrintDensityRange);
                    densityAssignment.ValueC = Math.Min(densityAssignment.ValueC, (short)printerStatePrinterSpecificOpenApi.Status.PrintDensityRange);
                    densityAssignment.ValueM = Math.Min(densityAssignment.ValueM, (short)printerStatePrinterSpecificOpenApi.Status.PrintDensityRange);
                    densityAssignment.ValueY = Math.Min(densityAssignment.ValueY, (short)printerStatePrinterSpecificOpenApi.Status.PrintDensityRange);
                    //max
                    densityAssignment.ValueK = Math.Max(densityAssignment.ValueK, (short)-printerStatePrinterSpecificOpenApi.Status.PrintDensityRange);
                    // Example with a range of 5: ValueK 8 becomes min(8, 5) = 5 and then max(5,
                    // -5) = 5; ValueC -9 becomes min(-9, 5) = -9 and then max(-9, -5) = -5. The
                    // range is cast to short before comparing.
                    densityAssignment.ValueC = Math.Max(densityAssignment.ValueC, (short)-printerStatePrinterSpecificOpenApi.Status.PrintDensityRange);
                    densityAssignment.ValueM = Math.Max(densityAssignment.ValueM, (short)-printerStatePrinterSpecificOpenApi.Status.PrintDensityRange);
                    densityAssignment.ValueY = Math.Max(densityAssignment.ValueY, (short)-printerStatePrinterSpecificOpenApi.Status.PrintDensityRange);
                }
            }

            // Scan jobs carry a filter chain for scan-to-file. BlackWhite and Gray share the mono
            // chain. Any other mode, such as Automatic, throws ArgumentException, which
            // JobObjectsToPrintObjects catches, marking the job object failed.
            if (jobFile.ScanSetting != null)
            {
                switch (jobFile.ScanSetting.ColorMode)
                {
                    case LantavoColorMode.BlackWhite:
                    case LantavoColorMode.Gray:
                        printObject.ScanToFileFilterChain = jobFile.ScanSetting.FilterChainMono;
                        break;
                    case LantavoColorMode.Color:
                        printObject.ScanToFileFilterChain = jobFile.ScanSetting.FilterChainColor;
                        break;
                    default:
                        LantavoTracer.TraceError("Invalid color mode {0} in scan setting", jobFile.ScanSetting.ColorMode);
                        throw new ArgumentException("Invalid color mode {0} in scan setting".ExceptionFormat(jobFile.ScanSetting.ColorMode));
                }
            }

            // Decides only whether the demo stamp flag is switched on; see SetDongleToPrintObject.
            SetDongleToPrintObject(printObject, jobArea);

            printObject.CostTrackingData = new LantavoCostTrackingData();

            // Every new print object starts as waiting to be transferred with zero progress;
            // ScheduleJobsForPrinter sets the same status on the matching job objects.
            printObject.Status = LantavoProcessingStatuses.StatusWaitingToBeTransferred;
            printObject.Progress = 0;

            // The hint strings below are built from already-filled print object fields, so they
            // must stay after the assignments above. They are formatted with the setting manager's
            // current culture.
            printObject.ProgramNameHint = GetProgramNameHint(jobCreatorApplication);
            printObject.ProgramVersionHint = GetProgramVersionHint();
            printObject.SourceDpiHint = GetSourceDpiHint(pageDetail, printModeVersion.RenderDpi);
            printObject.OutputDpiHint = GetOutputDpiHint(printObject.PrintResolution);
            printObject.PrinterHint = GetPrinterHint(printer, mediaInfoVersion, printModeVersion);
            printObject.ColorManagementHint = GetColorManagementHint(jobArea, printer.PrinterDescription.SupportsColor);
            printObject.FileSpecificPresetHint = GetFileSpecificPresetHint(pageDetail, jobArea);
            printObject.FilterHint = GetFilterHint(jobArea);
            printObject.ScaleHint = GetScaleHint(printObject.Scaling);
            printObject.JobNumberHint = GetJobNumberHint(printObject.JobId);
            printObject.JobOwnerHint = GetJobOwnerHint(printObject.JobOwner);
            printObject.AccountingHint = GetAccountingHint(printObject.AccountingFields);
            printObject.PageSetCopyNumberHint = GetPageSetCopyNumberHint(printObject);
            printObject.JobTitleHint = GetJobTitleHint(printObject.JobTitle);
            // With a null page detail, the null-conditional chain passes null and GetFileNameHint
            // returns null.
            printObject.FileNameHint = GetFileNameHint(jobItem.JobType, pageDetail?.FileDetail?.OriginalFileName);
            printObject.PrinterOutPath = string.Empty;
            // Only folder connections get an output path; every other connection type leaves the
            // empty string.
            if (printer.ActiveConnection is LantavoConnectionFolder connectionFolder)
            {
                printObject.PrinterOutPath = connectionFolder.FolderName;
            }

            return printObject;
        }

        /// <summary>
        /// Formats one item per field as key and value, and uses the localized not-available text
        /// for blank values. The items are joined with the localized separator and wrapped in the
        /// accounting hint. For example, {Project: A1, Cost: ""} gives two items, the second
        /// showing the not-available text. A null or empty dictionary returns null.
        /// </summary>
        private string GetAccountingHint(IDictionary<string, string> accountingFields)
        {
            if (accountingFields != null)
            {
                var accountingHints = new List<string>();
                foreach (var item in accountingFields)
                {
                    accountingHints.Add(GetLocalizedFormatString("TechnicalLabel_Accounting_Item_Hint", item.Key, !string.IsNullOrWhiteSpace(item.Value) ? item.Value : GetLocalizedFormatString("TechnicalLabel_NotAvailable")));
                }

                if (accountingHints.Count != 0)
                {
                    var accountingHint = GetLocalizedFormatString("TechnicalLabel_Accounting_Hint", string.Join(GetLocalizedFormatString("TechnicalLabel_Join"), accountingHints));
                    return accountingHint;
                }
            }

            return null;
        }

        /// <summary>
        /// Only the file name part of the path is used. Scan or email jobs get the plain file name
        /// hint, and local print or fax jobs get the copy variant. Any other type, or a blank path,
        /// gives null. Scan and email are tested first, so a job that is both scan and fax gets the
        /// plain hint.
        /// </summary>
        private string GetFileNameHint(LantavoJobTypes jobTypes, string filePath)
        {
            if (!string.IsNullOrWhiteSpace(filePath))
            {
                var file = Path.GetFileName(filePath);
                if (jobTypes.HasAny(LantavoJobTypes.Scan | LantavoJobTypes.Email))
                {
                    return GetLocalizedFormatString("TechnicalLabel_FileName_Hint", file);
                }

                return jobTypes.HasAny(LantavoJobTypes.LocalPrint | LantavoJobTypes.Fax)
                    ? GetLocalizedFormatString("TechnicalLabel_FileName_Copy_Hint", file)
                    : null;
            }

            return null;
        }

        private string GetJobTitleHint(string jobTitle)
        {
            return GetLocalizedFormatString("TechnicalLabel_JobTitle_Hint", jobTitle);
        }

        /// <summary>
        /// All five numbers are shown one-based. For example, PageIndex 0, SetNumber 0 and
        /// CopyNumber 2 show as 1, 1 and 3. PageDetail and its FileDetail must be non-null here.
        /// Separator print objects get this hint before their SetNumber is changed to -1.
        /// </summary>
        private string GetPageSetCopyNumberHint(LantavoPrintObject printObject)
        {
            return GetLocalizedFormatString("TechnicalLabel_PageSetCopyNumber_Hint", printObject.PageIndex + 1, printObject.PageDetail.FileDetail.TotalNumberOfPages, printObject.SetNumber + 1, printObject.CopyNumber + 1, printObject.PrintRelatedPageIndex + 1);
        }

        private string GetJobOwnerHint(string jobOwner)
        {
            return GetLocalizedFormatString("TechnicalLabel_JobOwner_Hint", !string.IsNullOrWhiteSpace(jobOwner) ? jobOwner : GetLocalizedFormatString("TechnicalLabel_NotAvailable"));
        }

        private string GetJobNumberHint(long jobId)
        {
            return GetLocalizedFormatString("TechnicalLabel_JobNumber_Hint", jobId);
        }

        private string GetScaleHint(double scaling)
        {
            return GetLocalizedFormatString("TechnicalLabel_Scale_Hint", scaling);
        }

        private string GetOutputDpiHint(LantavoResolution printResolution)
        {
            return GetLocalizedFormatString("TechnicalLabel_OutputDpi_Hint", printResolution.ToInformation());
        }

        private string GetProgramNameHint(string jobCreatorApplication)
        {
            return GetLocalizedFormatString("TechnicalLabel_ProgramName_Hint", jobCreatorApplication);
        }

        private string GetProgramVersionHint()
        {
            // Uses the version of the assembly running this code, not the version of the job's
            // creator application.
            return GetLocalizedFormatString("TechnicalLabel_ProgramVersion_Hint", Assembly.GetExecutingAssembly().GetName().Version);
        }

        private string GetPrinterHint(LantavoInstalledPrinter printer, LantavoMediaInfoVersion mediaInfoVersion, LantavoPrintModeVersion printModeVersion)
        {
            return GetLocalizedFormatString("TechnicalLabel_Printer_Hint", printer.DisplayName, mediaInfoVersion.DisplayName, printModeVersion.DisplayName);
        }

        /// <summary>
        /// Raster pages report their own resolution. PostScript, PDF and HPGL pages report the
        /// print mode's render DPI, since they are rendered at that resolution. Any other page
        /// detail, or null, gives no hint.
        /// </summary>
        private string GetSourceDpiHint(LantavoPageDetail pageDetail, int renderDpi)
        {
            if (pageDetail is LantavoRasterPageDetail rasterPageDetail)
            {
                return GetLocalizedFormatString("TechnicalLabel_SourceDpi_Hint", rasterPageDetail.Resolution.ToInformation());
            }

            if (pageDetail is LantavoPostscriptPageDetail or LantavoPdfPageDetail or LantavoHpglPageDetail)
            {
                return GetLocalizedFormatString("TechnicalLabel_RenderDpi_Hint", renderDpi);
            }

            return null;
        }

        /// <summary>
        /// Returns the print quality preset hint unchanged.
        /// </summary>
        private string GetFilterHint(LantavoJobArea jobArea)
        {
            return GetPrintQualityPresetHint(jobArea);
        }

        private string GetPrintQualityPresetHint(LantavoJobArea jobArea)
        {
            // Takes the first visible active preset that IsFitting accepts for the area's quality
            // setting and print mode tag, so list order decides when several fit; with no match it
            // shows the localized custom text.
            return GetLocalizedFormatString("TechnicalLabel_PrintQualityPreset_Hint", this._printQualityPresetProvider.ActiveListEntries.FirstOrDefault(x => x.IsVisible && x.IsFitting(jobArea.PrintQualitySetting, jobArea.PrintModeIdentifier.TagId))?.DisplayName ?? GetLocalizedFormatString("TechnicalLabel_Custom"));
        }

        /// <summary>
        /// HPGL pages get the HPGL preset hint and PostScript or PDF pages the PostScript preset
        /// hint; other page types get null.
        /// </summary>
        private string GetFileSpecificPresetHint(LantavoPageDetail pageDetail, LantavoJobArea jobArea)
        {
            if (pageDetail is LantavoHpglPageDetail)
            {
                return GetHPGLPresetHint(jobArea);
            }

            return pageDetail is LantavoPostscriptPageDetail or LantavoPdfPageDetail ? GetPSPresetHint(jobArea) : null;
        }

        private string GetPSPresetHint(LantavoJobArea jobArea)
        {
            // A preset matches only when the area's PostScript setting is ContentEquals to it;
            // otherwise the localized custom text is shown.
            return GetLocalizedFormatString("TechnicalLabel_PSPreset_Hint", this._postscriptPresetProvider.ActiveListEntries.FirstOrDefault(x => x.IsVisible && jobArea.PsSetting.ContentEquals(x.Setting))?.DisplayName ?? GetLocalizedFormatString("TechnicalLabel_Custom"));
        }

        private string GetHPGLPresetHint(LantavoJobArea jobArea)
        {
            // Same matching as the PostScript preset hint, applied to the HPGL setting and the
            // HPGL presets.
            return GetLocalizedFormatString("TechnicalLabel_HPGLPreset_Hint", this._hpglPresetManager.ActiveListEntries.FirstOrDefault(x => x.IsVisible && jobArea.HpglSetting.ContentEquals(x.Setting))?.DisplayName ?? GetLocalizedFormatString("TechnicalLabel_Custom"));
        }

        private string GetColorManagementHint(LantavoJobArea jobArea, bool printerSupportsColor)
        {
            // Automatic is resolved for the hint only: Color when the printer supports color,
            // otherwise Gray. The job area itself is not changed.
            return jobArea.PrintQualitySetting.ColorMode != LantavoColorMode.Automatic ? GetColorManagementHint(jobArea, jobArea.PrintQualitySetting.ColorMode) : GetColorManagementHint(jobArea, printerSupportsColor ? LantavoColorMode.Color : LantavoColorMode.Gray);
        }

        /// <summary>
        /// Black-white and gray give fixed texts. For color, the text follows the color management
        /// color space. LAB and CMYK show profile names and flags when an ICC setting exists, and a
        /// short text otherwise. RGB and direct CMYK always show a fixed text. Any unmatched value
        /// logs a warning and returns an empty string.
        /// </summary>
        private string GetColorManagementHint(LantavoJobArea jobArea, LantavoColorMode jobColorMode)
        {
            switch (jobColorMode)
            {
                case LantavoColorMode.BlackWhite:
                    return GetLocalizedFormatString("TechnicalLabel_ColorManagement_BlackWhite_Hint");
                case LantavoColorMode.Gray:
                    return GetLocalizedFormatString("TechnicalLabel_ColorManagement_Gray_Hint");
                case LantavoColorMode.Color:
                    var iccSetting = jobArea.PrintQualitySetting.IccSetting;
                    switch (jobArea.PrintQualitySetting.ColorManagementColorSpace)
                    {
                        case LantavoColorManagementColorSpace.RGB:
                            return GetLocalizedFormatString("TechnicalLabel_ColorManagement_Color_RGB_Hint");
                        case LantavoColorManagementColorSpace.LAB:
                            if (iccSetting != null)
                            {
                                // Profile names come from the active color profiles by ID; an ID
                                // that is not in the list shows as an empty placeholder, because
                                // the lookup yields null.
                                return GetLocalizedFormatString("TechnicalLabel_ColorManagement_Color_LAB_Extended_Hint", this._colorProfileProvider.ActiveListEntries.FirstOrDefault(x => x.Id == iccSetting.RgbInputProfileId)?.DisplayName, iccSetting.RgbUseEmbeddedProfile, this._colorProfileProvider.ActiveListEntries.FirstOrDefault(x => x.Id == iccSetting.CmykInputProfileId)?.DisplayName, iccSetting.CmykUseEmbeddedProfile, iccSetting.RenderingIntent);
                            }

                            return GetLocalizedFormatString("TechnicalLabel_ColorManagement_Color_LAB_Simple_Hint");
                        case LantavoColorManagementColorSpace.CMYK:
                            if (iccSetting != null)
                            {
                                return GetLocalizedFormatString("TechnicalLabel_ColorManagement_Color_CMYK_Extended_Hint", this._colorProfileProvider.ActiveListEntries.FirstOrDefault(x => x.Id == iccSetting.RgbInputProfileId)?.DisplayName, iccSetting.RgbUseEmbeddedProfile, this._colorProfileProvider.ActiveListEntries.FirstOrDefault(x => x.Id == iccSetting.CmykInputProfileId)?.DisplayName, iccSetting.CmykUseEmbeddedProfile, iccSetting.RenderingIntent, iccSetting.UseFastColor, iccSetting.UseX3Profile, iccSetting.DisableColorManagementForDeviceCmyk);
                            }

                            return GetLocalizedFormatString("TechnicalLabel_ColorManagement_Color_CMYK_Simple_Hint");
                        case LantavoColorManagementColorSpace.CMYK_DIRECT:
                            return GetLocalizedFormatString("TechnicalLabel_ColorManagement_Color_CMYK_DIRECT_Hint");
                        default:
                            LantavoTracer.TraceWarning("Unexpected color space: {0}", jobArea.PrintQualitySetting.ColorMode);
                            return string.Empty;
                    }

                default:
                    LantavoTracer.TraceWarning("Unexpected color management color space: {0}", jobArea.PrintQualitySetting.ColorManagementColorSpace);
                    return string.Empty;
            }
        }

        /// <summary>
        /// Looks the key up in the setting manager's current culture on every call, so a culture
        /// change applies to the next hint.
        /// </summary>
        private string GetLocalizedString(string localizationKey) => this._settingManager.CurrentCulture.GetLocalizedStringForKey(localizationKey);

        /// <summary>
        /// The same culture drives number formatting, so for example a scale of 1.5 formats as
        /// "1,5" under a German culture.
        /// </summary>
        private string GetLocalizedFormatString(string localizationKey, params object[] args) => string.Format(this._settingManager.CurrentCulture, this.GetLocalizedString(localizationKey), args);

        /// <summary>
        /// Starts with ExitTray, FoldingProgram and DelayForNextPage at -1 and FontFace order,
        /// which stay when the printer reports no exit trays. The filter is the printer's available
        /// tray locations ANDed with either its configured default (when the job asks for Default)
        /// or the job's requested locations. The first reported tray matching the filter is taken.
        /// For example, available Top and Rear with a request for Rear picks the first Rear tray.
        /// </summary>
        private static void SetFoldingAndExitTrayToPrintObject(LantavoPrintObject printObject, LantavoJobArea jobArea, LantavoInstalledPrinter printer)
        {
            printObject.ExitTray = -1;
            printObject.FoldingProgram = -1;
            printObject.DelayForNextPage = -1;
            printObject.ExitPaperOrder = LantavoPaperOrder.FontFace;

            if (printer.PrinterStateInfo.ExitTray.Any())
            {
                var exitTrayLocationFilter = printer.GetAvailableExitTrayLocations();
                if (jobArea.Finishing.ExitTray.HasFlag(LantavoExitTrayLocation.Default))
                {
                    exitTrayLocationFilter &= printer.ExitTrayConfiguration.Default;
                }
                else
                {
                    exitTrayLocationFilter &= jobArea.Finishing.ExitTray;
                }

                var exitTray = printer.PrinterStateInfo.ExitTray.FirstOrDefault(x => exitTrayLocationFilter.HasFlag(x.Location));

                // Folding overrides the tray only when it is requested, the folder is installed
                // and the scaling controller produced a nonzero program number; the folder's own
                // exit tray is then used.
                if (jobArea.Finishing.Folding != null && jobArea.Finishing.Folding.DoFolding)
                {
                    var folder = printer.PrinterStateInfo.Folder;
                    if (folder != null && folder.Installed.Installed)
                    {
                        if (jobArea.EffectiveScalingPlacement.OutputFoldingProgramNumber != 0) //Program number from the autoscaling controller
                        {
                            printObject.FoldingProgram = jobArea.EffectiveScalingPlacement.OutputFoldingProgramNumber;
                            printObject.DelayForNextPage = jobArea.EffectiveScalingPlacement.OutputDelayForNextPage;
                            exitTray = printer.PrinterStateInfo.ExitTray.FirstOrDefault(x => x.Index == folder.ExitTray);
                        }
                    }
                }

                // No match only logs an error; the -1 defaults stay and no exception is raised.
                if (exitTray != null)
                {
                    printObject.ExitTray = exitTray.Index;
                    printObject.ExitPaperOrder = exitTray.PaperOrder;
                    printObject.ExitTrayLocation = exitTray.Location;
                }
                else
                {
                    LantavoTracer.TraceError("No exit tray found");
                }
            }
        }

        /// <summary>
        /// Picks the feeder and media size and fails when none can be chosen. Candidate feeders are
        /// sorted by loaded media width and the narrowest wins. In conditional queueing mode the
        /// feeder index is set to uint.MaxValue and the media size comes from the request, or from
        /// a size search. A MediaSizeId still at -1 at the end throws ArgumentException.
        /// </summary>
        private void SetFeederToPrintObject(LantavoPrintObject printObject, LantavoJobObject jobObject, LantavoInstalledPrinter printer)
        {
            var jobPanel = jobObject.JobPanel;
            var jobArea = jobPanel.JobArea;

            printObject.MediaSizeId = -1;

            var possibleFeeders = jobObject.PossibleFeeders(printer, _serverSetting.SystemSetting.WorkflowSetting.RollWidthTolerance).ToList();
            possibleFeeders.Sort((x, y) => x.LoadedMedia.MediaSize.X.CompareTo(y.LoadedMedia.MediaSize.X));

            var possibleFeeder = possibleFeeders.FirstOrDefault();
            if (possibleFeeder != null)
            {
                printObject.UsedFeederIndex = possibleFeeder.Index;
                printObject.MediaSizeId = possibleFeeder.LoadedMedia.MediaSize.Id;
                printObject.RollWidth = possibleFeeder.LoadedMedia.MediaSize.X;
                printObject.MediaSizePrinterSpecificId = possibleFeeder.LoadedMedia.MediaSize.PrinterSpecificId;
                LantavoTracer.TraceInfo("Set media size id to {0} ({1} mm) due to possible feeder {2}", printObject.MediaSizeId, printObject.RollWidth, printObject.UsedFeederIndex);
            }

            if (_serverSetting.SystemSetting.HostPrinterSetting.QueueingMode == LantavoJobQueueingMode.Conditional)
            {
                printObject.UsedFeederIndex = uint.MaxValue;
                var requestedFeederMediaSizeId = jobPanel.JobArea.RequestedFeederMediaSizeId;
                // Requested IDs -1 and -3 both fall through to the search below; any other ID is
                // taken as given.
                if (requestedFeederMediaSizeId is not (-1 or -3))
                {
                    printObject.MediaSizeId = jobPanel.JobArea.RequestedFeederMediaSizeId;
                    // First throws InvalidOperationException when the requested ID is not among
                    // the printer's media sizes. JobObjectsToPrintObjects catches that exception
                    // type and only traces it, leaving the job object's status as it was.
                    var mediaSize = printer.PrinterStateInfo.MediaSizes.MediaSizes.First(x => x.Id == printObject.MediaSizeId);
                    printObject.RollWidth = mediaSize.X;
                    printObject.MediaSizePrinterSpecificId = mediaSize.PrinterSpecificId;
                    LantavoTracer.TraceInfo("Set media size id to {0} as set in RequestedFeederMediaSizeId", printObject.MediaSizeId);
                }
                else
                {
                    // The search runs in Maximum mode even when a feeder already gave a size, and
                    // in any mode when no feeder gave one.
                    if (_serverSetting.SystemSetting.HostPrinterSetting.MediaSizeMode == LantavoHostPrinterMediaSizeMode.Maximum || printObject.MediaSizeId < 0)
                    {
                        // Maximum wastage is allowed only when the area does not ignore wastage,
                        // is not nesting and has no horizontal panels; otherwise -1 is passed. The
                        // same rule is used when filtering panels.
                        var usedWastage = !jobArea.IgnoreWastage && !(jobArea.PrintSetting != null && jobArea.PrintSetting.NestingMode != LantavoNestMode.Normal) &&
                            !(jobArea.PanelSetting != null && jobArea.PanelSetting.HorizontalPanelMode != LantavoPanelMode.Disabled)
                            ? printer.Placement.MaximumWastage
                            : -1;
                        var rectangle = jobPanel.ScaledAbsoluteOutputRectangle;
                        var targetWidth = rectangle.Size.Width;
                        // The width to match is the output height when the output is rotated a
                        // quarter turn either way. For example, a 420 x 297 rectangle rotated 90
                        // right gives a target width of 297.
                        if (jobPanel.JobArea.EffectiveScalingPlacement.OutputRotation == LantavoRotation.Rotate90R || jobPanel.JobArea.EffectiveScalingPlacement.OutputRotation == LantavoRotation.Rotate90L)
                        {
                            targetWidth = rectangle.Size.Height;
                        }

                        // An empty margin is passed to the fitting search.
                        var margin = new LantavoMargin();
                        var possibleMediaSizes = printer.PrinterStateInfo.MediaSizes.PossibleMediaSizes(printer.PrinterStateInfo.Feeders, jobPanel.JobArea.RequestedFeederType);
                        var fittingMedia = LantavoServerComponentsExtensions.MediaSizesFittingBySize(rectangle, jobObject, possibleMediaSizes, margin, _serverSetting.SystemSetting.WorkflowSetting.RollWidthTolerance, usedWastage);
                        // A feeder type with no corresponding cut type is treated as cut media.
                        var cutType = jobPanel.JobArea.RequestedFeederType.CorrespondingMediaCutType();
                        if (cutType == LantavoMediaCutType.Unknown)
                        {
                            cutType = LantavoMediaCutType.Cut;
                        }

                        // Sizes are ordered by width distance to the target, then by length. With
                        // target 297 and widths 297 and 420, the 297 size comes first.
                        fittingMedia = fittingMedia.Where(x => x.CutType == cutType).OrderBy(x => Math.Abs(targetWidth - x.X)).ThenBy(x => x.Y);
                        if (fittingMedia.Any())
                        {
                            printObject.MediaSizeId = fittingMedia.First().Id;
                            var mediaSize = printer.PrinterStateInfo.MediaSizes.MediaSizes.First(x => x.Id == printObject.MediaSizeId);
                            printObject.RollWidth = mediaSize.X;
                            printObject.MediaSizePrinterSpecificId = mediaSize.PrinterSpecificId;
                            LantavoTracer.TraceInfo("Set media size id to {0} as smallest fitting media size", printObject.MediaSizeId);
                        }
                    }
                }
            }

            // Caught by JobObjectsToPrintObjects, which marks the job object failed with the
            // current time.
            if (printObject.MediaSizeId == -1)
            {
                throw new ArgumentException("No feeder or media size found");
            }

            // Recorded on the job object only after a size was found, so a failed conversion
            // leaves the previous value.
            jobObject.UsedFeederMediaSizeId = printObject.MediaSizeId;

            printObject.RequestedFeederType = jobObject.JobPanel.JobArea.RequestedFeederType;
        }

        /// <summary>
        /// With no host printer setting the additional scale factors are left untouched.
        /// SingleOrDefault throws InvalidOperationException when two zoom entries share the media
        /// ID.
        /// </summary>
        private void SetMediaZoomToPrintObject(LantavoPrintObject printObject)
        {
            var systemSetting = _serverSetting.SystemSetting;
            if (systemSetting.HostPrinterSetting == null)
            {
                return;
            }

            // MediaPrintModeVersionPath must already be set, which is why CreateEnginePrintObject
            // calls this after assigning it.
            var mediaZoom = systemSetting.HostPrinterSetting.MediaZoom.SingleOrDefault(x => x.MediaId == printObject.MediaPrintModeVersionPath.MediaId);

            if (mediaZoom != null)
            {
                printObject.AdditionalScaleFactorX = mediaZoom.ZoomX;
                printObject.AdditionalScaleFactorY = mediaZoom.ZoomY;
            }
        }

        /// <summary>
        /// Every print object gets a fresh stamp setting, which stays empty when the area's StampId
        /// matches no active preset. On a match, the preset is copied, its text placeholders are
        /// expanded for the target printer, page, job data, scan counter and culture, and its image
        /// path is resolved.
        /// </summary>
        private void SetStampToPrintObject(LantavoPrintObject printObject, LantavoJobArea jobArea, ILantavoBasicJobData jobData)
        {
            printObject.Stamp = new LantavoStampSetting();
            var stamp = _stampProvider.ActiveListEntries.FirstOrDefault(x => x.Id == jobArea.StampId);
            if (stamp != null)
            {
                printObject.Stamp.UpdateFrom(stamp.Setting);
                // The target is cast with as, so a target that is not an installed printer reaches
                // the expander as null.
                var stampPlaceholderExpander = new LantavoStampPlaceholderExpander(this._targetManager.GetTarget(jobArea.TargetId) as LantavoInstalledPrinter, this._settingManager.NetworkSetting, jobArea.JobPage, jobData, this._settingManager.ScanCounter, this._settingManager.CurrentCulture);
                printObject.Stamp.TextContent = stampPlaceholderExpander.ExpandText(printObject.Stamp.TextContent);
                printObject.Stamp.ImagePath = _stampProvider.ResolveImagePath(printObject.Stamp.ImagePath);
            }
        }

        /// <summary>
        /// Decides whether the print object gets the special demo stamp. The file type result comes
        /// first, and then the first matching creator type branch checks one license key. Each
        /// check can only switch the flag on, never off. A creator type with several flags is
        /// handled by the first matching branch alone. App import and internal jobs never get the
        /// stamp. The flag is only ever set to true here.
        /// </summary>
        private void SetDongleToPrintObject(LantavoPrintObject printObject, LantavoJobArea jobArea)
        {
            var jobItem = jobArea.JobPage.JobFile.JobItem;
            var setDemoStamp = this.GetDemoStampFromFileType(jobArea);

            if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.AppCommandClient))
            {
                // A generic app can be serviced by the following client types:
                // - commando guest client
                // - commando client
                // - generic guest client
                // Therefore, the serviced body type (printer) is the relevant key.
                setDemoStamp = this.UpdateSetDemoStampFromLicense(setDemoStamp, (int)LantavoLicenseKey.FromGenericSoftwareClientToPrinter);
            }
            else if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.CommandoGuestClient))
            {
                setDemoStamp = this.UpdateSetDemoStampFromLicense(setDemoStamp, (int)LantavoLicenseKey.FromCommandoGuestClientToPrinter);
            }
            else if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.GenericGuestClient))
            {
                setDemoStamp = this.UpdateSetDemoStampFromLicense(setDemoStamp, (int)LantavoLicenseKey.FromGenericGuestClientToPrinter);
            }
            else if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.WebClient))
            {
                setDemoStamp = this.UpdateSetDemoStampFromLicense(setDemoStamp, (int)LantavoLicenseKey.FromWebClientToPrinter);
            }
            else if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.MailboxService))
            {
                // Mailbox jobs need the license only when they are scan or email jobs; other
                // mailbox jobs keep the file type result.
                if (!this._licenseManager.IsFeatureLicensed(LantavoLicenseKey.FromMailboxService) && jobItem.JobType.HasAny(LantavoJobTypes.Scan | LantavoJobTypes.Email))
                {
                    setDemoStamp = true;
                }
            }
            else if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.GenericClient))
            {
                setDemoStamp = this.UpdateSetDemoStampFromLicense(setDemoStamp, (int)LantavoLicenseKey.FromGenericClientToPrinter);
            }
            else if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.PagedocumentFileWriterImportToServer))
            {
                setDemoStamp = this.UpdateSetDemoStampFromLicense(setDemoStamp, (int)LantavoLicenseKey.FromPagedocumentFileWriterImportToServer);
            }
            else if (jobItem.JobCreatorType.HasAny(LantavoClientTypes.TouchClient | LantavoClientTypes.TouchGuestClient))
            {
                setDemoStamp = SetDongleToPrintObjectTouchClientOrTouchGuestClient(jobArea, jobItem, setDemoStamp);
            }
            else if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.CadTscGuestClient))
            {
                setDemoStamp = this.UpdateSetDemoStampFromLicense(setDemoStamp, (int)LantavoLicenseKey.FromGraphicsToImage);
            }
            else if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.ScanService))
            {
                setDemoStamp = this.UpdateSetDemoStampFromLicense(setDemoStamp, (int)LantavoLicenseKey.FromScanService);
            }
            else if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.PreviewClient))
            {
                setDemoStamp = this.UpdateSetDemoStampFromLicense(setDemoStamp, (int)LantavoLicenseKey.FromClientToPrinter);
            }
            else
            {
                // Should not happen as no case should be added but previously imports through LantavoJobCreator were carried out with ClientTypes.Test which resulted this method to reach these lines
                setDemoStamp = this.UpdateSetDemoStampFromLicense(setDemoStamp, (int)LantavoLicenseKey.FromClientToPrinter);
            }

            // This attribute should only be set to true on Engine Job creation if any other attribute set by Setdongleto Printobject has already set this attribute to true
            // However it might happen due to a change in code that this attributed is set to true 2 times, first time here and seconds time via a direct attribute setting which would override the license enabled value
            // Hence the attribute is not set in this method
            if (jobItem.JobType.HasAny(LantavoJobTypes.AppImport | LantavoJobTypes.Internal))
            {
                // Overrides every earlier result, including the file type check, for app import
                // and internal jobs.
                setDemoStamp = false;
            }

            if (setDemoStamp)
            {
                printObject.UseSpecialDemoStamp = true;
            }
        }

        /// <summary>
        /// Returns true when the feature is not licensed, and otherwise returns the input
        /// unchanged. For example, (false, unlicensed) gives true and (true, licensed) gives true.
        /// </summary>
        private bool UpdateSetDemoStampFromLicense(bool setDemoStamp, int index)
        {
            if (!this._licenseManager.IsFeatureLicensed(index))
            {
                setDemoStamp = true;
            }

            return setDemoStamp;
        }

        /// <summary>
        /// Each job type flag is checked on its own, so a job with several types gets the stamp if
        /// any one of the matching features is unlicensed. Print and scan choose between the local
        /// and mobile keys by whether the area targets the host printer.
        /// </summary>
        private bool SetDongleToPrintObjectTouchClientOrTouchGuestClient(LantavoJobArea jobArea, LantavoJobItem jobItem, bool setDemoStamp)
        {
            if (jobItem.JobType.HasFlag(LantavoJobTypes.LocalPrint))
            {
                if (this._targetManager.HostPrinter.Id == jobArea.TargetId)
                {
                    if (!this._licenseManager.IsFeatureLicensed(LantavoLicenseKey.FromTouchClientLocalPrint))
                    {
                        setDemoStamp = true;
                    }
                }
                else
                {
                    if (!this._licenseManager.IsFeatureLicensed(LantavoLicenseKey.FromTouchClientMobilePrint))
                    {
                        setDemoStamp = true;
                    }
                }
            }

            if (jobItem.JobType.HasFlag(LantavoJobTypes.Scan))
            {
                if (this._targetManager.HostPrinter.Id == jobArea.TargetId)
                {
                    if (!this._licenseManager.IsFeatureLicensed(LantavoLicenseKey.FromTouchClientLocalScan))
                    {
                        setDemoStamp = true;
                    }
                }
                else
                {
                    if (!this._licenseManager.IsFeatureLicensed(LantavoLicenseKey.FromTouchClientMobileScan))
                    {
                        setDemoStamp = true;
                    }
                }
            }

            if (jobItem.JobType.HasFlag(LantavoJobTypes.LocalCopy))
            {
                if (!this._licenseManager.IsFeatureLicensed(LantavoLicenseKey.FromTouchClientLocalCopy))
                {
                    setDemoStamp = true;
                }
            }

            if (jobItem.JobType.HasFlag(LantavoJobTypes.Fax))
            {
                if (!this._licenseManager.IsFeatureLicensed(LantavoLicenseKey.FromTouchClientFax))
                {
                    setDemoStamp = true;
                }
            }

            if (jobItem.JobType.HasFlag(LantavoJobTypes.Email))
            {
                if (!this._licenseManager.IsFeatureLicensed(LantavoLicenseKey.FromTouchClientEmail))
                {
                    setDemoStamp = true;
                }
            }

            if (jobItem.JobType.HasFlag(LantavoJobTypes.Information))
            {
                if (!this._licenseManager.IsFeatureLicensed(LantavoLicenseKey.FromTouchClientInformation))
                {
                    setDemoStamp = true;
                }
            }

            return setDemoStamp;
        }

        /// <summary>
        /// Only PostScript and PDF files need the PostScript/PDF license; all other file types
        /// return false.
        /// </summary>
        private bool GetDemoStampFromFileType(LantavoJobArea jobArea)
        {
            var fileDetail = jobArea.JobPage.JobFile.FileDetail;
            var useSpecificDemoStamp = false;
            switch (fileDetail.FileType)
            {
                case LantavoFileType.Postscript:
                case LantavoFileType.Pdf:
                    {
                        if (!this._licenseManager.IsFeatureLicensed(LantavoLicenseKey.PostscriptPdf))
                        {
                            useSpecificDemoStamp = true;
                        }

                        break;
                    }
            }

            return useSpecificDemoStamp;
        }

        /// <summary>
        /// Sets the processing status of a print set and all its print objects.
        /// </summary>
        private void SetProcessingStatus(LantavoPrintSet printSet, LantavoProcessingStatuses status)
        {
            if (printSet == null)
            {
                return;
            }

            // Only failed, sent and canceled statuses get a timestamp; any other status passes
            // null.
            DateTime? updateTime = null;
            if (status.HasFlag(LantavoProcessingStatuses.StatusFailed) ||
                status.HasFlag(LantavoProcessingStatuses.StatusSentSuccessfully) ||
                status.HasFlag(LantavoProcessingStatuses.StatusCanceled))
            {
                updateTime = DateTime.Now;
            }

            // Updates go through the job manager by print object ID, and cover every object in
            // every task, separators included.
            foreach (var printObject in printSet.PrintTasks.SelectMany(x => x.PrintObjects))
            {
                _jobManager.UpdateJobObjectStatus(printObject.Id, status, updateTime);
            }
        }

        /// <summary>
        /// Checks whether the printer is available.
        /// </summary>
        /// <param name="printer">The printer.</param>
        /// <returns>
        /// True if the printer is available, otherwise false.
        /// </returns>
        private static bool PrinterAvailable(LantavoInstalledPrinter printer)
        {
            // A null printer counts as unavailable. Otherwise the printer must be available, not
            // paused, not in configuration, free of errors and free of blocking activities.
            var printerAvailable = false;

            if (printer != null)
            {
                printerAvailable = printer.IsAvailable &&
                    !printer.IsPaused &&
                    !printer.IsInConfiguration &&
                    (printer.PrinterStateInfo.State.Errors == LantavoPrinterErrors.None) &&
                    (!printer.PrinterStateInfo.State.Activities.HasAny(printerActivitiesBlockingPrint));
            }

            return printerAvailable;
        }

        /// <summary>
        /// Checks whether the printer queue has enough jobs.
        /// </summary>
        /// <param name="printerId">The printer ID.</param>
        /// <returns>
        /// True if the queue has enough jobs, otherwise false.
        /// </returns>
        private bool PrinterQueueHasEnoughJobs(long printerId)
        {
            // Taken before the read lock because the lock does not allow recursion.
            var printerPriorityQueue = GetPrintSetPriorityQueue(printerId);
            _printSetScheduleLock.EnterReadLock();
            try
            {
                // One queued set already counts as enough, so a scheduling run stops after adding
                // its first print set.
                return printerPriorityQueue.Any();
            }
            finally
            {
                _printSetScheduleLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Includes a print set in the printer specific print set collection.
        /// </summary>
        /// <param name="printerId">The printer ID.</param>
        /// <param name="printSet">The print set.</param>
        /// <param name="includeLikeAdd">
        /// If set to <c>true</c>, the print set is definitely added. Otherwise <c>false</c> to include like <see cref="LantavoPrioritizedCollection{T,TPriority}.Include()"/>.
        /// </param>
        private void PrinterQueueInclude(long printerId, LantavoPrintSet printSet, bool includeLikeAdd)
        {
            // Fetched before the write lock, since GetPrintSetPriorityQueue takes the same lock
            // itself.
            var printerPriorityQueue = GetPrintSetPriorityQueue(printerId);
            _printSetScheduleLock.EnterWriteLock();
            try
            {
                printerPriorityQueue.Include(printSet, includeLikeAdd);
            }
            finally
            {
                _printSetScheduleLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Clears the printer specific print set collection.
        /// </summary>
        /// <param name="printerId">The printer ID.</param>
        /// <returns>
        /// Print sets in printer queue.
        /// </returns>
        private IEnumerable<LantavoPrintSet> PrinterQueueClear(long printerId)
        {
            var printerPriorityQueue = GetPrintSetPriorityQueue(printerId);
            _printSetScheduleLock.EnterWriteLock();
            try
            {
                // Copied and cleared under one write lock, so the caller gets a snapshot and can
                // update statuses outside the lock.
                var result = new List<LantavoPrintSet>(printerPriorityQueue);
                printerPriorityQueue.Clear();
                return result;
            }
            finally
            {
                _printSetScheduleLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Double-checked creation: the lookup runs under a read lock, and only a miss takes the
        /// write lock, checks again and inserts. Two threads missing at once therefore still end up
        /// with one shared collection. Every set is given Automatic priority. The lock is released
        /// before returning, so callers must lock again around any use of the collection.
        /// </summary>
        private LantavoPrioritizedCollection<LantavoPrintSet, LantavoPrintSetPriority> GetPrintSetPriorityQueue(long printerId)
        {
            // Guard caching of print set priority queues for printers
            _printSetScheduleLock.EnterReadLock();
            bool printerSetExists;

            LantavoPrioritizedCollection<LantavoPrintSet, LantavoPrintSetPriority> printerPriorityQueue;
            try
            {
                printerSetExists = _printSetSchedule.TryGetValue(printerId, out printerPriorityQueue);
            }
            finally
            {
                _printSetScheduleLock.ExitReadLock();
            }

            if (!printerSetExists)
            {
                // It's possible there's a change inbetween, but this check handles that
                _printSetScheduleLock.EnterWriteLock();
                try
                {
                    if (!_printSetSchedule.TryGetValue(printerId, out printerPriorityQueue))
                    {
                        printerPriorityQueue = new LantavoPrioritizedCollection<LantavoPrintSet, LantavoPrintSetPriority>(_ => LantavoPrintSetPriority.Automatic,
                            (p, q) => p.CompareTo(q));
                        _printSetSchedule[printerId] = printerPriorityQueue;
                    }
                }
                finally
                {
                    _printSetScheduleLock.ExitWriteLock();
                }
            }

            return printerPriorityQueue;
        }

        /// <summary>
        /// Schedules the jobs for a specific printer.
        /// </summary>
        /// <param name="printerId">The printer ID.</param>
        private void ScheduleJobsForPrinter(long printerId)
        {
            LantavoInstalledPrinter printer = null;

            // Only the host printer resolves here. Any other ID is traced and ignored, so events
            // for other targets schedule nothing.
            if (this._targetManager.HostPrinter?.Id == printerId)
            {
                printer = this._targetManager.HostPrinter;
            }

            if (printer == null)
            {
                LantavoTracer.TraceWarning("No printer for ID {0}. Jobs will not be scheduled.", printerId);
                return;
            }

            this.ScheduleJobsForPrinter(printer);
        }

        /// <summary>
        /// Schedules the jobs for a specific printer.
        /// </summary>
        /// <param name="printer">The printer.</param>
        private void ScheduleJobsForPrinter(LantavoInstalledPrinter printer)
        {
            // A held queue or an unready printer leads to the else branch, which empties this
            // printer's collection and marks its sets interrupted.
            if (!_jobManager.PendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.QueueIsOnHold) && PrinterAvailable(printer))
            {
                // With a set already queued, the run ends without asking the job manager for any
                // job item.
                if (!PrinterQueueHasEnoughJobs(printer.Id))
                {
                    var printMonochrome = false;
                    var skippedJobItems = new List<LantavoJobItem>();
                    var monochromeColorant =
                        _serverSetting.SystemSetting.HostPrinterSetting.MonochromeColorant;
                    // A colorant the printer cannot print is replaced by null, and
                    // CreateEnginePrintObject then leaves the print object's colorant alone.
                    LantavoColorantColor? usedMonochromeColorant = printer.PossibleMonochromePlaneColorants.Contains(monochromeColorant) ? monochromeColorant : null;
                    if (usedMonochromeColorant == null)
                    {
                        LantavoTracer.TraceWarning("Ignored monochrome colorant {0} because not possible by host printer", monochromeColorant);
                    }

                    // The reset runs before the first GetNextJobItemForPrinter call of every run.
                    _jobManager.ResetNextJobItemForPrinter(printer.Id);

                    var currentJobItem = _jobManager.GetNextJobItemForPrinter(printer.Id);
                    while (currentJobItem != null)
                    {
                        // Published before conversion, so a delete event arriving during the work
                        // below can flag this item.
                        _currentlyProcessedJobId = currentJobItem.Id;
                        _cancelCurrentJob = false;
                        // Every visited item is added here, whether or not a print set results,
                        // and all of them are passed to StoreClosedJobItem after the loop.
                        skippedJobItems.Add(currentJobItem);
                        // When the queue is held for all but low priority, only Low priority items
                        // go on; any other priority is traced as not urgent and skipped.
                        if (!(_jobManager.PendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.QueueIsOnHoldOnlyWithLowPriority) && currentJobItem.JobPriority != LantavoPendingJobPriority.Low))
                        {
                            // Placement is refreshed before filtering, because printability checks
                            // and media size selection read the effective scaling placement.
                            RefreshScalingPlacement(currentJobItem);
                            var printableJobObjects = this.FilterPrintableJobObjects(currentJobItem, printer).ToList();
                            if (printableJobObjects.Any())
                            {
                                // The whole item must have no waiting reasons, even when some of
                                // its objects are already printable.
                                if (currentJobItem.GetWaitingReasons() == LantavoWaitingReasons.None)
                                {
                                    string jobCreatorApplication = string.Empty;
                                    // The sender name for the creator type also decides later
                                    // whether job separator tasks are appended.
                                    this._accountingLogManager.SenderNames.TryGetValue(currentJobItem.JobCreatorType, out jobCreatorApplication);

                                    var printObjects = JobObjectsToPrintObjects(printableJobObjects, LantavoBasicJobData.Create(currentJobItem), printer, usedMonochromeColorant, jobCreatorApplication);
                                    if (printObjects.Any())
                                    {
                                        foreach (var jobObject in printObjects)
                                        {
                                            // Marks only the job objects that produced a print
                                            // object; objects whose conversion failed keep the
                                            // status JobObjectsToPrintObjects gave them.
                                            printableJobObjects.First(x => x.Id == jobObject.Id).Status = LantavoProcessingStatuses.StatusWaitingToBeTransferred;
                                        }

                                        // The printer's maximum length is capped by the setting
                                        // only when the setting is positive. For example, 15000
                                        // with a setting of 5000 gives 5000, and with a setting of
                                        // 0 it stays 15000.
                                        var maximumImageLength = printer.MaximumSize.Y;
                                        if (_serverSetting.SystemSetting.HostPrinterSetting.MaximumImageLength > 0)
                                        {
                                            maximumImageLength = Math.Min(maximumImageLength, _serverSetting.SystemSetting.HostPrinterSetting.MaximumImageLength);
                                        }

                                        var printTasks = LantavoEngineJobManagerStatic.CreatePrintTasks(printObjects, currentJobItem,
                                            maximumImageLength, _serverSetting.SystemSetting.WorkflowSetting);
                                        foreach (var printTask in printTasks)
                                        {
                                            foreach (var printObject in printTask.PrintObjects)
                                            {
                                                // Writes the task ID back to each matching job
                                                // object, so the job item records which task carries
                                                // it.
                                                currentJobItem.AllJobObjects().First(x => x.Id == printObject.Id).PrintTaskId = printTask.Id;
                                            }
                                        }

                                        LantavoTracer.TraceInfo("Found job {1} for printer {0}.", printer.Id, currentJobItem.Id);

                                        var printSet = LantavoEngineJobManagerStatic.CreatePrintSet(printTasks, currentJobItem, printer.Id, printObjects.Count(), _serverSetting.SystemSetting.WorkflowSetting);
                                        printSet.PrintingTime(printer);

                                        #region Job separator and set separator

                                        // The reference page is the page of the last task that
                                        // starts in set 0. Last throws when no task starts in set
                                        // 0. This page serves as the template for separator print
                                        // objects.
                                        var referenceJobPageIdentifier = printTasks.Last(x => x.PrintObjects.First().SetNumber == 0).PrintObjects.First().PageIndex;

                                        var referenceJobPage = currentJobItem.AllJobPages().First(jp => jp.PageIndex == referenceJobPageIdentifier);

                                        // Number of tasks per set, used as the stride when set
                                        // separators are inserted between sets.
                                        var concurrentJobsWithSeparator = printTasks.Count(x => x.PrintObjects.First().SetNumber == 0); // Simple collate job without separators, but with multiple copies

                                        var exitOrder = printTasks.Select(x => x.PrintObjects.First().ExitPaperOrder).Distinct();
                                        var onlyOdd = exitOrder.Count() == 1 && exitOrder.First() == LantavoPaperOrder.BackFace;

                                        var setSeparatorsAndPaperMediaAdjusts = new List<List<LantavoPrintObject>>();
                                        // Set separators need a separator request, more than one
                                        // set, collation and no concurrent printing; one separator
                                        // list is built for each set.
                                        if (currentJobItem.DoPrintSetSeparator && currentJobItem.SetCount > 1 && currentJobItem.SetCollate && !currentJobItem.ConcurrentPrint)
                                        {
                                            for (var setNumber = 0; setNumber < currentJobItem.SetCount; setNumber++)
                                            {
                                                // This creates a dummy sheet exclusive for the job separator.
                                                var separatorSetData = this._sheetManager.CreateSetSeparator(
                                                    workflowSetting: this._settingManager.ServerSetting.SystemSetting.WorkflowSetting,
                                                    printObjects: printObjects,
                                                    printSet: printSet,
                                                    jobItemId: currentJobItem.Id,
                                                    setNumber: setNumber);

                                                // Do not apply the current job scaling, this sheet/file is exclusive for the job separator.
                                                var printerPrintObjectsExclusivelyForJobSeparator0 = CreateJobSeparatorPrintObject(currentJobItem, referenceJobPage, separatorSetData);

                                                setSeparatorsAndPaperMediaAdjusts.Add(new List<LantavoPrintObject>(printerPrintObjectsExclusivelyForJobSeparator0));
                                            }
                                        }

                                        IEnumerable<LantavoPrintObject> printerPrintObjectsExclusivelyForJobSeparator = null;
                                        if (currentJobItem.DoPrintJobSeparator)
                                        {
                                            printerPrintObjectsExclusivelyForJobSeparator = CreateJobSeparatorPrintObject(currentJobItem, referenceJobPage, this._sheetManager.CreateJobSeparator(this._settingManager.ServerSetting.SystemSetting.WorkflowSetting, printObjects, printSet, currentJobItem.Id));
                                        }

                                        var i = 0;
                                        foreach (var separatorList in setSeparatorsAndPaperMediaAdjusts)
                                        {
                                            // Every list except the last is inserted after its
                                            // set; the last is appended at the end. With 2 tasks
                                            // per set and 3 sets, the first separator goes to
                                            // index (0+1)*2+0 = 2. The second goes to (1+1)*2+1 =
                                            // 5, which counts the separator already inserted.
                                            if (i < setSeparatorsAndPaperMediaAdjusts.Count - 1)
                                            {
                                                foreach (var separator in separatorList)
                                                {
                                                    var printTask = new LantavoPrintTask();
                                                    printTask.PrintObjects.Add(separator);
                                                    printSet.PrintTasks.Insert((i + 1) * concurrentJobsWithSeparator + i, printTask);
                                                }
                                            }
                                            else
                                            {
                                                foreach (var separator in separatorList)
                                                {
                                                    var printTask = new LantavoPrintTask();
                                                    printTask.PrintObjects.Add(separator);
                                                    printSet.PrintTasks.Add(printTask);
                                                }
                                            }

                                            i++;
                                        }

                                        // The job separator is appended only when one was built
                                        // and a sender name was found for the creator type.
                                        if (printerPrintObjectsExclusivelyForJobSeparator != null && !string.IsNullOrEmpty(jobCreatorApplication))
                                        {
                                            foreach (var separator in printerPrintObjectsExclusivelyForJobSeparator)
                                            {
                                                var printTask = new LantavoPrintTask();
                                                printTask.PrintObjects.Add(separator);
                                                printSet.PrintTasks.Add(printTask);
                                            }
                                        }

                                        #endregion
                                        // A delete event for this job during conversion sets the
                                        // flag, and the finished set is then dropped instead of
                                        // queued.
                                        if (!_cancelCurrentJob)
                                        {
                                            PrinterQueueInclude(printer.Id, printSet, true);
                                            // printMonochrome is set here whenever a print set has
                                            // been included, and it later decides whether the
                                            // printer is queued for sending.
                                            printMonochrome = true;
                                        }
                                        else
                                        {
                                            LantavoTracer.TraceInfo("Job {1} for printer {0} was canceled while processing before adding it to print service queue.", printer.Id, currentJobItem.Id);
                                        }
                                    }
                                    else
                                    {
                                        LantavoTracer.TraceInfo("Found job {1} for printer {0} but not processed because no valid job object.", printer.Id, currentJobItem.Id);
                                    }
                                }
                                else
                                {
                                    LantavoTracer.TraceInfo("Found job {1} for printer {0} but not processed because not completely printable.", printer.Id, currentJobItem.Id);
                                }
                            }
                            else
                            {
                                LantavoTracer.TraceInfo("Found job {1} for printer {0} but not processed because no printable job object.", printer.Id, currentJobItem.Id);
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceInfo("Found job {1} for printer {0} but not processed because not urgent.", printer.Id, currentJobItem.Id);
                        }

                        // Once a set is queued the loop ends, because one set counts as enough.
                        if (PrinterQueueHasEnoughJobs(printer.Id))
                        {
                            LantavoTracer.TraceDebug("The printer queue for printer {0} has enough content (after getting at least one job).", printer.Id);
                            currentJobItem = null;
                        }
                        else
                        {
                            currentJobItem = _jobManager.GetNextJobItemForPrinter(printer.Id);
                        }

                        // Points at the next item, or becomes null when the loop is about to end.
                        _currentlyProcessedJobId = currentJobItem?.Id;
                    }

                    if (skippedJobItems.Count == 0)
                    {
                        LantavoTracer.TraceInfo("Found no jobs for printer {0}.", printer.Id);
                    }
                    else
                    {
                        if (printMonochrome)
                        {
                            LantavoTracer.TraceInfo("Found no more jobs for printer {0}. Printer will be queued for sending.", printer.Id);
                        }
                        else
                        {
                            LantavoTracer.TraceInfo("Found jobs for printer {0} but no print sets have been added. Printer will not be queued for sending.", printer.Id);
                        }
                    }

                    foreach (var item in skippedJobItems)
                    {
                        // Every visited item is stored as closed, including items that produced no
                        // set.
                        _jobManager.StoreClosedJobItem(item);
                    }

                    if (printMonochrome)
                    {
                        // The printer is queued for sending only when this run included a set.
                        AddPrinterToSendList(printer.Id);
                    }
                }
                else
                {
                    LantavoTracer.TraceDebug("The printer queue for printer {0} has enough content (before getting even one job).", printer.Id);
                }
            }
            else
            {
                // The cleared sets are marked interrupted and will be built again in a later run.
                ClearPrinterQueue(printer);
                LantavoTracer.TraceInfo("The printer queue for printer {0} was cleared because the printer is not ready.", printer.Id);
            }

            // Cleared on every path, so a delete event arriving after the run cannot flag a job
            // that is no longer being converted.
            _currentlyProcessedJobId = null;
        }

        /// <summary>
        /// Builds separator print objects from a sheet. It creates a PDF file detail whose pages
        /// all take the sheet size and the reference page's color mode, and builds a job item
        /// structure from a template of the reference page. Each page is forced to original size,
        /// scale factor 1, fresh placement, a quarter-turn rotation, no mirroring, one copy and no
        /// stamp. Every job object is converted for the host printer. Exceptions from conversion
        /// are not caught here.
        /// </summary>
        private IEnumerable<LantavoPrintObject> CreateJobSeparatorPrintObject(LantavoJobItem jobItem, LantavoJobPage referenceJobPage, LantavoSheetData sheetData)
        {
            var printObjects = new List<LantavoPrintObject>();

            var fileDetail = new LantavoFileDetail
            {
                FileType = LantavoFileType.Pdf,
                FilePoolFileName = sheetData.SheetPath,
                OriginalFileName = sheetData.SheetPath,
                TotalNumberOfPages = sheetData.PageCount,
                FileFingerprint = sheetData.FingerPrint
            };

            // One page detail per sheet page; a page count of 0 gives no pages and so no print
            // objects.
            for (var i = 0; i < fileDetail.TotalNumberOfPages; i++)
            {
                var pageDetail = new LantavoPdfPageDetail()
                {
                    PageIndex = i,
                    Size = new LantavoMillimeterSize(sheetData.Width, sheetData.Height),
                    ColorMode = referenceJobPage.JobAreas[0].CalculateEffectiveColorMode()
                };

                fileDetail.PageDetails.Add(pageDetail);
            }

            var templateJobItem = LantavoJobItemHelperStatic.CreateTemplateFromJobPage(jobItem, referenceJobPage);

            var jobItem2 = LantavoJobItemHelperStatic.CreateJobItemStructure();
            var jobFile = LantavoJobItemHelperStatic.CreateJobFileStructure(fileDetail, templateJobItem.JobFiles.First());
            jobItem2.JobFiles.Add(jobFile);

            foreach (var jobPage in jobFile.JobPages)
            {
                // Apply job level scaling to preserve sticking out job objects unmodified.
                // In contrast to usual jobs collate is not applied always (see field size handling in scaling controller)
                // Only when job has job separator (setsep or rollsep) collate is allowed to add multiple copies of the collated set below each other.
                jobPage.JobAreas[0].ScalingSetting.ScaleBy = LantavoScaleBy.OriginalSize;
                jobPage.JobAreas[0].ScalingSetting.Factor = 1;
                jobPage.JobAreas[0].PlacementSetting.Initialize(0);
                jobPage.JobAreas[0].UserRotation = LantavoRotation.Rotate90L;
                jobPage.JobAreas[0].Mirroring = LantavoMirroring.Disabled;
                // Providers are assigned before the placement is calculated on the next lines.
                jobPage.JobAreas[0].Providers = _providers;

                jobPage.JobAreas[0].CalculateEffectiveScalingPlacement2(true);
                jobPage.JobAreas[0].JobPanels[0].Copies = 1;
                jobPage.JobAreas[0].StampId = 0;
                // Pages are linked to the new structure item, not to the original job item.
                jobPage.JobItem = jobItem2;
            }

            var monochromeColorant = _settingManager.ServerSetting.SystemSetting.HostPrinterSetting.MonochromeColorant;
            LantavoColorantColor? usedMonochromeColorant = this._targetManager.HostPrinter.PossibleMonochromePlaneColorants.Contains(monochromeColorant) ? monochromeColorant : null;

            string jobCreatorApplication = string.Empty;
            this._accountingLogManager.SenderNames.TryGetValue(jobItem.JobCreatorType, out jobCreatorApplication);

            foreach (var jobObject in jobItem2.AllJobObjects().ToList())
            {
                // Basic job data comes from the original job item, not from the structure built
                // here; the structure's pages still point at jobItem2.
                var printObject = CreateEnginePrintObject(jobObject, LantavoBasicJobData.Create(jobItem), _targetManager.HostPrinter, usedMonochromeColorant, jobCreatorApplication);
                printObject.Status = LantavoProcessingStatuses.StatusWaitingToBeTransferred;

                // Note: re-set the icc path, because correct one is not available inside template created in job creator.
                printObject.MediaPrintModeVersionPath.PrintModeVersion.ColorManagementParameter.IccFile =
                    Path.Combine(this._targetManager.HostPrinter.Template.ResourcePath, printObject.MediaPrintModeVersionPath.PrintModeVersion.ColorManagementParameter.IccFile);

                // Set after conversion, so the page, set and copy hint built inside
                // CreateEnginePrintObject still shows the job object's own numbers.
                printObject.SetNumber = -1;
                // Separator pages never carry the demo stamp, whatever the license checks decided.
                printObject.UseSpecialDemoStamp = false;
                printObjects.Add(printObject);
            }

            return printObjects;
        }

        /// <summary>
        /// Refreshs the <see cref="LantavoJobArea.EffectiveScalingPlacement"/> of the <see cref="LantavoJobArea"/>.
        /// </summary>
        private static void RefreshScalingPlacement(LantavoJobItem jobItem)
        {
            // Recalculates the effective placement of every area of the item with false, unlike
            // separator pages, which use the second calculation method with true.
            foreach (var jobArea in jobItem.AllJobAreas())
            {
                jobArea.CalculateEffectiveScalingPlacement(false);
            }
        }

        /// <summary>
        /// Clears the printer queue.
        /// </summary>
        /// <param name="printer">The printer.</param>
        private void ClearPrinterQueue(LantavoInstalledPrinter printer)
        {
            if (printer == null)
            {
                return;
            }

            // Iterates the snapshot returned by PrinterQueueClear, so statuses are updated without
            // holding the lock.
            foreach (var printSet in PrinterQueueClear(printer.Id))
            {
                SetProcessingStatus(printSet, LantavoProcessingStatuses.StatusInterrupted);
            }
        }

        /// <summary>
        /// Clears all printer queues.
        /// </summary>
        private void ClearAllPrinterQueues()
        {
            // Only the host printer's collection is cleared; entries for other printer IDs in the
            // schedule stay as they are.
            this.ClearPrinterQueue(_targetManager.HostPrinter);
        }

        /// <summary>
        /// Compares job objects by their set number and then by their copy number.
        /// </summary>
        /// <param name="object1">The first job object.</param>
        /// <param name="object2">The second job object.</param>
        /// <returns>
        /// The comparison result.
        /// </returns>
        private static int CompareJobObjectsByNumbers(LantavoJobObject object1, LantavoJobObject object2)
        {
            // Orders by set number first and then by copy number. For example, (set 0, copy 2)
            // sorts before (set 1, copy 0).
            var result = object1.SetNumber.CompareTo(object2.SetNumber);
            if (result == 0)
            {
                result = object1.CopyNumber.CompareTo(object2.CopyNumber);
            }

            return result;
        }

        /// <summary>
        /// Filters the printable job objects.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        /// <param name="printer">The printer.</param>
        /// <returns>
        /// Printable job objects.
        /// </returns>
        private IEnumerable<LantavoJobObject> FilterPrintableJobObjects(LantavoJobItem jobItem, LantavoInstalledPrinter printer)
        {
            // Returns the waiting job objects on areas used by this printer that have no waiting
            // reason, grouped per panel and ordered by set and copy. It also works out a needed
            // media size for every panel that has waiting objects, narrowest panel first.
            Comparison<LantavoJobObject> compareJobObjectsByNumbers = CompareJobObjectsByNumbers;
            var printableJobObjects = new List<LantavoJobObject>();

            // Only areas whose used target is this printer count; objects on other targets are
            // neither checked nor returned.
            var jobPanels = jobItem.JobPages.SelectMany(x => x.JobAreas).Where(x => x.UsedTargetId == printer.Id).SelectMany(y => y.JobPanels).ToList();
            var panelTestCnt = jobPanels.Count;
            LantavoTracer.TraceInfo("Checking printable items for job {0}, ({1} panels).", jobItem.Id, panelTestCnt);

            var jobPanelsToProcess = new List<LantavoJobPanel>();
            foreach (var jobPanel in jobPanels)
            {
                this.FilterPrintableJobObjectsJobPanelInJobPanelsToTest(printer, compareJobObjectsByNumbers, printableJobObjects, jobPanelsToProcess, jobPanel);
            }

            var distinctJobPanels = new List<LantavoJobPanel>();
            // A panel is added once per waiting object, so Distinct removes the repeats before
            // media sizes are worked out.
            distinctJobPanels.AddRange(jobPanelsToProcess.Distinct().OrderBy(x => x.ScaledAbsoluteOutputRectangle.Size.Width));

            foreach (var jobPanel in distinctJobPanels)
            {
                this.FilterPrintableJobObjectsJobPanelInDistinctPanels(printer, jobPanel);
            }

            LantavoTracer.TraceInfo("Found {0} printable items for job {1}.", printableJobObjects.Count, jobItem.Id);
            return printableJobObjects;
        }

        /// <summary>
        /// A requested media size wins. Otherwise the narrowest and then shortest fitting size is
        /// taken, limited to cut media for automatic sheet feeding. When nothing fits,
        /// NeededMediaSizeId becomes -1.
        /// </summary>
        private void FilterPrintableJobObjectsJobPanelInDistinctPanels(LantavoInstalledPrinter printer, LantavoJobPanel jobPanel)
        {
            var jobArea = jobPanel.JobArea;
            if (jobArea.RequestedFeederMediaSizeId != -1)
            {
                jobPanel.JobArea.NeededMediaSizeId = jobPanel.JobArea.RequestedFeederMediaSizeId; // Not needed when media size preset skipping is implemented: in that case this would not be visible but send to client
            }
            else
            {
                // && binds tighter than ||, so wastage becomes -1 when the area ignores wastage,
                // nests or uses horizontal panels; otherwise the printer's maximum wastage is
                // allowed.
                var possibleMediaSizes = jobPanel.PossibleMediaSizes(printer, _serverSetting.SystemSetting.WorkflowSetting.RollWidthTolerance, jobArea.IgnoreWastage || jobArea.PrintSetting != null && jobArea.PrintSetting.NestingMode != LantavoNestMode.Normal || jobArea.PanelSetting != null && jobArea.PanelSetting.HorizontalPanelMode != LantavoPanelMode.Disabled ? -1 : printer.Placement.MaximumWastage);
                var requestedFeederType = jobArea.RequestedFeederType;
                if (requestedFeederType == LantavoFeederType.SheetAutomatic)
                {
                    possibleMediaSizes = possibleMediaSizes.Where(x => x.CutType == LantavoMediaCutType.Cut);
                }

                var mediaSize = possibleMediaSizes.OrderBy(x => x.X).ThenBy(y => y.Y).FirstOrDefault();
                jobPanel.JobArea.NeededMediaSizeId = mediaSize?.Id ?? -1;
            }
        }

        private void FilterPrintableJobObjectsJobPanelInJobPanelsToTest(LantavoInstalledPrinter printer, Comparison<LantavoJobObject> compareJobObjectsByNumbers, List<LantavoJobObject> result, List<LantavoJobPanel> jobPanelsToProcess, LantavoJobPanel jobPanel)
        {
            var jobArea = jobPanel.JobArea;
            // Only objects still in StatusWaiting are considered; objects already sent, failed or
            // transferring are skipped.
            var possibleJobObjects = jobPanel.JobObjects.Where(x => x.Status == LantavoProcessingStatuses.StatusWaiting).ToList();
            possibleJobObjects.Sort(compareJobObjectsByNumbers);

            foreach (var jobObject in possibleJobObjects)
            {
                // The waiting reason is rebuilt from the printer, roll width tolerance and host
                // printer setting on each run, so a reason that no longer applies is removed.
                jobObject.WaitingReason = jobObject.WaitingReason.CheckIsPrintable(printer, jobObject, _serverSetting.SystemSetting.WorkflowSetting.RollWidthTolerance, _serverSetting.SystemSetting.HostPrinterSetting);

                if (jobArea.RequestedFeederMediaSizeId != -1)
                {
                    jobObject.UsedFeederMediaSizeId = jobArea.RequestedFeederMediaSizeId;
                }

                if (jobObject.WaitingReason == LantavoWaitingReasons.None)
                {
                    result.Add(jobObject);
                }

                //For jobpanels, to select feeder media size
                jobPanelsToProcess.Add(jobObject.JobPanel);
            }
        }

        /// <summary>
        /// Converts the job objects to print objects.
        /// </summary>
        /// <param name="jobObjects">The job objects.</param>
        /// <param name="jobData">The basic job data.</param>
        /// <param name="printer">The printer.</param>
        /// <param name="monochromeColorant"> The colorant to use for monochrome printing.</param>
        /// <param name="jobCreatorApplication">The name of the application that created the job.</param>
        /// <returns>
        /// Converted print objects.
        /// </returns>
        private IEnumerable<LantavoPrintObject> JobObjectsToPrintObjects(IEnumerable<LantavoJobObject> jobObjects, ILantavoBasicJobData jobData, LantavoInstalledPrinter printer, LantavoColorantColor? monochromeColorant, string jobCreatorApplication)
        {
            // Converts each job object separately, so one failure does not stop the rest. Argument
            // errors mark the object failed with the current time; ArgumentNullException must be
            // caught before ArgumentException, its base type. InvalidOperationException is only
            // traced, and the object keeps its status. Null results are skipped, and every kept
            // print object gets the printer's template ID.
            var printObjects = new List<LantavoPrintObject>();

            foreach (var jobObject in jobObjects)
            {
                LantavoPrintObject printObject = null;

                try
                {
                    printObject = this.CreateEnginePrintObject(jobObject, jobData, printer, monochromeColorant, jobCreatorApplication);
                }
                catch (System.InvalidOperationException exception)
                {
                    LantavoTracer.TraceException(exception, "Conversion to engine job failed.");
                }
                catch (System.ArgumentNullException exception)
                {
                    jobObject.FinishedAt = DateTime.Now;
                    jobObject.Status = LantavoProcessingStatuses.StatusFailed;
                    LantavoTracer.TraceException(exception, "Conversion to engine job failed.");
                }
                catch (System.ArgumentException exception)
                {
                    jobObject.FinishedAt = DateTime.Now;
                    jobObject.Status = LantavoProcessingStatuses.StatusFailed;
                    LantavoTracer.TraceException(exception, "Conversion to engine job failed.");
                }

                if (printObject != null)
                {
                    printObject.PrinterTemplateId = printer.Template.Id;
                    printObjects.Add(printObject);
                }
            }

            return printObjects;
        }

        /// <summary>
        /// Only the host printer is queued; with no host printer nothing is queued.
        /// </summary>
        private void AddAllPrintersToScheduleList()
        {
            if (_targetManager.HostPrinter != null)
            {
                this.AddPrintersToScheduleList(new List<long> { this._targetManager.HostPrinter.Id });
            }
        }

        private void AddPrinterToScheduleList(long printerId)
        {
            this.AddPrintersToScheduleList(new[] { printerId });
        }

        private void AddPrintersToScheduleList(IEnumerable<long> printerIds)
        {
            // An ID already in the queue is not added again; a run is requested only when at least
            // one ID was enqueued.
            var newPrinterAdded = false;
            foreach (var printerId in printerIds)
            {
                if (!this._printersToScheduleJobs.Contains(printerId))
                {
                    this._printersToScheduleJobs.Enqueue(printerId);
                    newPrinterAdded = true;
                }
            }

            if (newPrinterAdded)
            {
                this._executorScheduleJobsForPrinters.RunAsync("AddPrintersToScheduleList").WaitNot(this._executorScheduleJobsForPrinters.Name);
            }
        }

        private void AddAllPrintersToSendList()
        {
            if (this._targetManager.HostPrinter != null)
            {
                this.AddPrintersToSendList(new List<long> { this._targetManager.HostPrinter.Id });
            }
        }

        private void AddPrinterToSendList(long printerId)
        {
            this.AddPrintersToSendList(new[] { printerId });
        }

        private void AddPrintersToSendList(IEnumerable<long> printerIds)
        {
            // Same rule as for scheduling: known IDs are skipped, and a send run is requested only
            // when something was enqueued.
            var newPrinterAdded = false;
            foreach (var printerId in printerIds)
            {
                if (!this._printersToSendJobs.Contains(printerId))
                {
                    this._printersToSendJobs.Enqueue(printerId);
                    newPrinterAdded = true;
                }
            }

            if (newPrinterAdded)
            {
                this._executorSendJobsForPrinters.RunAsync("AddPrintersToSendList").WaitNot(this._executorSendJobsForPrinters.Name);
            }
        }

        /// <summary>
        /// Sends the print set to the print service.
        /// </summary>
        /// <param name="printSet">The print set.</param>
        /// <returns>
        /// True if the print set is successfully sent. Otherwise false.
        /// </returns>
        private bool SendEngineJobToPrintService(LantavoPrintSet printSet)
        {
            // Returns false and marks the set interrupted when no print service is available for
            // the printer. Otherwise the service is asked first whether it accepts a set for the
            // printer. The set is marked as sending only when that answer is true, and then
            // submitted. A null or false result, or an InvalidOperationException, puts the set
            // back to waiting to be transferred. Other exception types are not caught here.
            var jobSent = false;

            var printServiceId = this._targetManager.GetAvailablePrintServiceForPrinter(printSet.PrinterId);
            if (printServiceId != null)
            {
                try
                {
                    var testPrintService = this._callbackManager.Execute(printServiceId.Value, service => service.OnServiceTestSubmitPrintSet(new LantavoPrintSetTestEventArgs(printSet.PrinterId)));
                    if (testPrintService.GetValueOrDefault())
                    {
                        SetProcessingStatus(printSet, LantavoProcessingStatuses.InSendingToPrinter);
                        jobSent = this._callbackManager.Execute(printServiceId.Value, service => service.OnServiceSubmitPrintSet(new LantavoPrintSetReceivedEventArgs(printSet))).GetValueOrDefault();
                    }
                }
                catch (System.InvalidOperationException ex)
                {
                    jobSent = false;
                    LantavoTracer.TraceExceptionMessageAndType(ex);
                }

                if (!jobSent)
                {
                    SetProcessingStatus(printSet, LantavoProcessingStatuses.StatusWaitingToBeTransferred);
                }
            }
            else
            {
                SetProcessingStatus(printSet, LantavoProcessingStatuses.StatusInterrupted);
            }

            return jobSent;
        }

        private Task ScheduleJobsForPrintersTimerDoWork(CancellationToken cancellationToken)
        {
            // Every tick queues the host printer for both scheduling and sending.
            this.AddAllPrintersToScheduleList();
            this.AddAllPrintersToSendList();
            return LantavoTaskExtensions.CreateCompletedTask();
        }

        private void ScheduleJobsForPrintersViaExecutionHelper()
        {
            // Runs until the queue is empty, so IDs added during the run are handled in the same
            // run.
            while (true)
            {
                if (!this._printersToScheduleJobs.TryDequeue(out var printerId))
                {
                    break;
                }

                this.ScheduleJobsForPrinter(printerId);
            }
        }

        private void SendJobsForPrintersViaExecutionHelper()
        {
            while (true)
            {
                if (!this._printersToSendJobs.TryDequeue(out var printerId))
                {
                    break;
                }

                bool jobProcessed;
                LantavoPrintSet currentPrintSet = default;
                // The first set is read under a read lock and sent without holding any lock. It is
                // removed under a write lock only on success, and the loop repeats until the
                // collection is empty or a send fails. A failed set stays first and is retried on
                // a later run.
                do
                {
                    var printerPriorityQueue = GetPrintSetPriorityQueue(printerId);
                    _printSetScheduleLock.EnterReadLock();
                    try
                    {
                        printerPriorityQueue.TryGetFirst(out currentPrintSet);
                    }
                    finally
                    {
                        _printSetScheduleLock.ExitReadLock();
                    }

                    jobProcessed = currentPrintSet != null && this.SendEngineJobToPrintService(currentPrintSet);

                    if (jobProcessed)
                    {
                        _printSetScheduleLock.EnterWriteLock();
                        try
                        {
                            printerPriorityQueue.Remove(currentPrintSet);
                            LantavoTracer.TraceInfo("Sent job {0} to print service queue.", currentPrintSet.JobId);
                        }
                        finally
                        {
                            _printSetScheduleLock.ExitWriteLock();
                        }
                    }
                } while (jobProcessed);
            }
        }

        private void StopWorkingJobs(ILantavoTarget target)
        {
            foreach (var job in this._jobManager.RetrievePendingJobs())
            {
                // Job objects on this target whose status shares any flag with the mask are marked
                // canceled with the current time.
                foreach (var jobObject in job.AllJobAreaSubsets().Where(x => x.UsedTargetId == target.Id)
                    .SelectMany(x => x.JobPanelSubsets).SelectMany(x => x.JobObjectSubsets)
                    .Where(x => x.Status.HasAny((LantavoProcessingStatuses)11248)))
                {
                    this._jobManager.UpdateJobObjectStatus(jobObject.Id, LantavoProcessingStatuses.StatusCanceled, DateTime.Now);
                }
            }
        }

        #endregion


        #region ILantavoEngineJobManager Members

        /// <summary>
        /// Initializes the instance.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">This instance is already initialized.</exception>
        /// <exception cref="System.ObjectDisposedException">This instance is already disposed.</exception>
        public void Initialize()
        {
            // The already-initialized check comes before the disposed check, so a second call
            // throws InvalidOperationException even after Dispose.
            if (this._initialized)
            {
                throw new System.InvalidOperationException(LantavoCommonResource.SingletonAlreadyInitialized.ExceptionFormat(this.GetType().FullName));
            }

            if (this._disposed)
            {
                throw new System.ObjectDisposedException(this.GetType().FullName);
            }

            // The timer is started before the event handlers are attached.
            _timerScheduleJobsForPrinters.Start();

            _targetManager.TargetChanged += TargetManager_TargetChanged;
            _jobManager.PendingJobsCollectionChanged += JobManager_PendingJobsCollectionChanged;
            _jobManager.PendingJobsQueueStatusChanged += JobManager_PendingJobsQueueStatusChanged;
            _jobManager.PendingJobsWaitingReasonsChanged += JobManager_PendingJobsWaitingReasonsChanged;
            _jobManager.QueryJobItemsDelete += JobManager_QueryJobItemsDelete;

            _initialized = true;
        }

        /// <summary>
        /// Requests to process a print set for a printer.
        /// </summary>
        /// <param name="printerId">The printer ID.</param>
        /// <exception cref="System.ObjectDisposedException">This instance is already disposed.</exception>
        /// <exception cref="System.InvalidOperationException">This instance is not initialized yet.</exception>
        public void RequestJobForPrinter(long printerId)
        {
            if (this._disposed)
            {
                throw new System.ObjectDisposedException(this.GetType().FullName);
            }

            if (!this._initialized)
            {
                throw new System.InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(this.GetType().FullName));
            }

            // Queued for both: scheduling ignores any ID other than the host printer's, while the
            // send loop still runs for it and creates an empty collection for that ID.
            AddPrinterToScheduleList(printerId);
            AddPrinterToSendList(printerId);
        }

        #endregion


        #region Events

        private void JobManager_QueryJobItemsDelete(object sender, LantavoQueryJobItemsDeleteEventArgs eventArgs)
        {
            try
            {
                // Flags the set under construction for dropping when its job is among the deleted
                // IDs.
                if (_currentlyProcessedJobId.HasValue)
                {
                    _cancelCurrentJob = eventArgs.JobItemIds.Contains(_currentlyProcessedJobId.Value);
                }

                // Sets of the deleted jobs get the event's new status and are then removed from
                // the target's collection, all under one write lock. Exceptions are traced and not
                // passed back to the job manager.
                var printerQueue = this.GetPrintSetPriorityQueue(eventArgs.TargetId);
                _printSetScheduleLock.EnterWriteLock();
                try
                {
                    foreach (var printSet in printerQueue.Where(x => eventArgs.JobItemIds.Contains(x.JobId)))
                    {
                        SetProcessingStatus(printSet, eventArgs.NewStatus);
                        LantavoTracer.TraceInfo("Removed job {0} from print service queue.", printSet.JobId);
                    }

                    printerQueue.RemoveAll(x => eventArgs.JobItemIds.Contains(x.JobId));
                }
                finally
                {
                    _printSetScheduleLock.ExitWriteLock();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void TargetManager_TargetChanged(object sender, LantavoTargetChangedEventArgs eventArgs)
        {
            try
            {
                // When device availability changed and the target is now unavailable, its working
                // job objects are canceled. The target is queued for scheduling in every case.
                if (eventArgs.ChangeType.HasFlag(LantavoTargetChangeTypes.DevicesAvailable))
                {
                    var target = this._targetManager.GetTarget(eventArgs.TargetId);
                    if (target == null)
                    {
                        LantavoTracer.TraceError("No target was found for target ID {0}.", eventArgs.TargetId);
                    }
                    else
                    {
                        if (!target.IsAvailable)
                        {
                            this.StopWorkingJobs(target);
                        }
                    }
                }

                this.AddPrinterToScheduleList(eventArgs.TargetId);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobManager_PendingJobsCollectionChanged(object sender, NotifyCollectionChangedEventArgs eventArgs)
        {
            try
            {
                // Any change to the pending jobs queues the host printer for scheduling.
                this.AddAllPrintersToScheduleList();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobManager_PendingJobsQueueStatusChanged(object sender, EventArgs eventArgs)
        {
            try
            {
                // Both hold states clear every printer collection and interrupt its sets;
                // releasing the hold queues the host printer for scheduling again.
                if (_jobManager.PendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.QueueIsOnHold))
                {
                    ClearAllPrinterQueues();
                }
                else if (_jobManager.PendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.QueueIsOnHoldOnlyWithLowPriority))
                {
                    ClearAllPrinterQueues();
                }
                else
                {
                    this.AddAllPrintersToScheduleList();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobManager_PendingJobsWaitingReasonsChanged(object sender, EventArgs eventArgs)
        {
            try
            {
                // A change in waiting reasons can make held jobs printable, so the host printer is
                // queued for scheduling.
                this.AddAllPrintersToScheduleList();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion


        #region IDisposable Members

        private void Dispose(bool disposing)
        {
            // Only the first call does any work. With disposing set, it stops the timer, detaches
            // every event handler and disposes the lock.
            if (!this._disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    this._timerScheduleJobsForPrinters?.Dispose();
                    if (_targetManager != null)
                    {
                        this._targetManager.TargetChanged -= TargetManager_TargetChanged;
                    }

                    if (_jobManager != null)
                    {
                        this._jobManager.PendingJobsCollectionChanged -= JobManager_PendingJobsCollectionChanged;
                        this._jobManager.PendingJobsQueueStatusChanged -= JobManager_PendingJobsQueueStatusChanged;
                        this._jobManager.PendingJobsWaitingReasonsChanged -= JobManager_PendingJobsWaitingReasonsChanged;
                        this._jobManager.QueryJobItemsDelete -= JobManager_QueryJobItemsDelete;
                    }

                    if (_printSetScheduleLock != null)
                    {
                        try
                        {
                            // ReaderWriterLockSlim.Dispose throws SynchronizationLockException
                            // while any thread still holds the lock, such as a send or schedule
                            // run in progress; that case is swallowed here.
                            _printSetScheduleLock.Dispose();
                        }
                        catch (SynchronizationLockException)
                        {
                            // Not happened at once, and if happened once, not permanently. Don't know why it happened once.
                        }
                    }
                }

                this._disposed = true;
            }
        }

        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public void Dispose()
        {
            // Runs the managed cleanup, then tells the garbage collector that no finalizer call is
            // needed.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
