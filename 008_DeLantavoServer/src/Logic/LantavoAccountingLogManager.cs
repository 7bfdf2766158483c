/*
 * Turns finished print jobs and printer meter counters into text log files in the configured
 * accounting directory, and keeps a status file for an external helper process up to date.
 * Initialize must run first. It sets the working directories, creates the month-name file and the
 * current monthly log, subscribes to job, printer, license and dealer-info events, starts an
 * hourly meter timer and launches the helper executable. When the job manager removes pending
 * jobs, each printed page or merged print task becomes one accounting entry. Entries are queued in
 * a locked cache and appended as quoted comma-separated lines by a task-execution helper. Meter
 * counters go hourly to a monthly meter file, and the unattend file is rewritten when counters,
 * license, dealer info or the host printer change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using De.Lantavo.Common;
using De.Lantavo.Common.AccountingLogModel;
using De.Lantavo.Common.Components;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.NativeHelper;
using De.Lantavo.Printer;
using Ninject;
using De.Lantavo.Server.Logic.Model;

namespace De.Lantavo.Server.Logic
{
    public sealed class LantavoAccountingLogManager : LantavoAccountingLogManagerPrintBase, ILantavoAccountingLogManager, IDisposable
    {
        #region Constants
        /// <summary>
        /// Executable started by StartFileTransferListener. No directory is given, so it is found
        /// through the normal executable search for a process started without the shell.
        /// </summary>
        private const string IPS_SERVE_FILE_NAME = "ipsServe.exe";
        #endregion

        #region Fields

        private readonly ILantavoMediaTagProvider _tagProvider;
        private readonly ILantavoMediaInfoSubsetProvider _mediaProvider;
        private readonly ILantavoListEntryProvider<LantavoMailboxInfo> _mailboxProvider;
        private readonly ILantavoPageSizeProvider _pageSizeProvider;
        private readonly ILantavoTargetProvider _targetProvider;
        private readonly ILantavoStampPresetProvider _stampProvider;
        private readonly ILantavoLicenseManager _licenseManager;
        private readonly ILantavoEmailPrintPresetProvider _emailPrintPresetProvider;
        private readonly ILantavoHotFolderPresetProvider _hotFolderPresetProvider;

        /// <summary>
        /// Captured once in the constructor. Initialize reads the accounting directory from it, and
        /// WriteUnattendFile reads dealer details from its SystemSetting.
        /// </summary>
        private readonly LantavoServerSetting _currentSetting;

        private readonly ILantavoJobManager _jobManager;

        /// <summary>
        /// Created by Initialize with a one-hour due time and a one-hour period, so the first meter
        /// line appears an hour after start. Dispose disposes it and sets it to null.
        /// </summary>
        private Timer _meterLogTimer;

        /// <summary>
        /// Helper process started by StartFileTransferListener. It stays null if starting threw a
        /// Win32Exception, and Dispose kills it when set.
        /// </summary>
        private Process _childProcess;

        /// <summary>
        /// Counters last written to IPSUnattend.dat. WriteUnattendFile skips a rewrite while new
        /// counters are ValueEquals to these, and WriteUnattendFile(true) clears this field to
        /// force a write.
        /// </summary>
        private LantavoOpenApiCounters _lastCounter;

        /// <summary>
        /// Wraps WriteToPrintAccountingFile as its worker. The job-removal handler runs it after
        /// queuing entries into _cache.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorWriteToPrintAccountingFile;

        #endregion

        #region GenericLantavoPrintAccountingDataEntryCache

        /// <summary>
        /// Guards _cache, which the job event handler fills and the file writer drains.
        /// </summary>
        private readonly object _cacheLock = new object();

        /// <summary>
        /// Entries waiting to be appended to the monthly log. They are cleared only after every one
        /// of them has been written in a single attempt.
        /// </summary>
        private readonly List<LantavoPrintAccountingDataEntry> _cache = new List<LantavoPrintAccountingDataEntry>();
        #endregion

        #region Public Properties
        /// <summary>
        /// Maps the exact JobCreatorType value to the Sender column text. Lookup uses TryGetValue,
        /// so a combined flag value matches only when it is listed as its own key, as
        /// WindowsDriver|HdiDriver is. Unlisted values leave Sender unset. WebAccess and Web both
        /// yield the same text.
        /// </summary>
        public Dictionary<LantavoClientTypes, string> SenderNames { get; } = new Dictionary<LantavoClientTypes, string>
        {
          {LantavoClientTypes.HdiDriver, "HDI Driver" },
          {LantavoClientTypes.DorrelorPrintProNet, "Fabrikam PrintPro.NET"},
          {LantavoClientTypes.DorrelorPrintProCommon, "Fabrikam PrintPro"},
          {LantavoClientTypes.WindowsDriver, "Windows Driver" },
          {LantavoClientTypes.SmartPrinting, "SmartPrinting" },
          {LantavoClientTypes.HotFolder, "HotFolder" },
          {LantavoClientTypes.TouchClient, "TouchClient" },
          {LantavoClientTypes.TouchGuestClient, "TouchGuestClient" },
          {LantavoClientTypes.GraphicsClient, "Fabrikam Color Pro / Fabrikam Graphics Pro" },
          {LantavoClientTypes.Graphics, "GraphicsClient" },
          {LantavoClientTypes.ImageClient, "Fabrikam ImagePro" },
          {(LantavoClientTypes.WindowsDriver | LantavoClientTypes.HdiDriver), "Windows/HDI Driver" },
          {LantavoClientTypes.WebAccess , "SDK"},
          {LantavoClientTypes.Web, "SDK"}
        };

        #endregion 

        /// <summary>
        /// Every dependency except the setting manager is stored as given and rejected when null.
        /// Only the setting manager's ServerSetting is kept. No files, events or processes are
        /// touched here; that work is left to Initialize.
        /// </summary>
        [Inject]
        public LantavoAccountingLogManager(
            ILantavoUserAccountingProvider userAccountingProvider,
            ILantavoMediaTagProvider tagProvider,
            ILantavoMediaInfoSubsetProvider mediaProvider,
            ILantavoPageSizeProvider pageSizeProvider,
            ILantavoJobManager jobManager,
            ILantavoTargetProvider targetProvider,
            ILantavoListEntryProvider<LantavoMailboxInfo> mailboxProvider,
            ILantavoSettingManager settingManager,
            ILantavoLicenseManager licenseManager,
            ILantavoStampPresetProvider stampProvider,
            ILantavoHotFolderPresetProvider hotFolderPresetProvider,
            ILantavoEmailPrintPresetProvider emailPrintPresetProvider,
            ILantavoAccountingTierEntryManager accountingTierManager,
            ILantavoSessionManager sessionManager
        )
            : base(userAccountingProvider, accountingTierManager, sessionManager)
        {
            // Checked with an explicit if because its ServerSetting is read, rather than the
            // manager itself being stored.
            if (settingManager == null)
                throw new ArgumentNullException(nameof(settingManager));
            _currentSetting = settingManager.ServerSetting;
            _tagProvider = tagProvider ?? throw new ArgumentNullException(nameof(tagProvider));
            _mediaProvider = mediaProvider ?? throw new ArgumentNullException(nameof(mediaProvider));
            _mailboxProvider = mailboxProvider ?? throw new ArgumentNullException(nameof(mailboxProvider));
            _jobManager = jobManager ?? throw new ArgumentNullException(nameof(jobManager));
            _pageSizeProvider = pageSizeProvider ?? throw new ArgumentNullException(nameof(pageSizeProvider));
            _targetProvider = targetProvider ?? throw new ArgumentNullException(nameof(targetProvider));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
            _stampProvider = stampProvider ?? throw new ArgumentNullException(nameof(stampProvider));
            _emailPrintPresetProvider = emailPrintPresetProvider ?? throw new ArgumentNullException(nameof(emailPrintPresetProvider));
            _hotFolderPresetProvider = hotFolderPresetProvider ?? throw new ArgumentNullException(nameof(hotFolderPresetProvider));

            // The Action cast lets the method group take CreateCompletedTaskFunction, which gives
            // the helper a task-returning worker around the blocking write loop.
            _executorWriteToPrintAccountingFile = new LantavoTaskExecutionHelper("AccountingLogManager-WriteToPrintAccountingFile").SetWorker(((Action)WriteToPrintAccountingFile).CreateCompletedTaskFunction());
        }

        /// <summary>
        /// Must be called once before the other members are used; a second call throws. The order
        /// matters: WorkingDirectory must be set before any log path is built. Initialized must be
        /// true before the first counter and unattend writes, because those methods only trace a
        /// warning while it is false.
        /// </summary>
        public void Initialize()
        {
            if (Initialized)
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonAlreadyInitialized, GetType().FullName));

            // Only existence is checked and the directory is not created. A missing accounting
            // directory therefore aborts initialization before any field is changed.
            if (!Directory.Exists(_currentSetting.AccountingLogDirectory))
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not a valid path", nameof(WorkingDirectory)));

            WorkingDirectory = _currentSetting.AccountingLogDirectory;
            StatInfoDirectory = Path.Combine(WorkingDirectory, STAT_INFO_NAME);
            // The stat-info subdirectory holds IPSUnattend.dat and is created here if absent.
            LantavoNewTools.CheckOrCreateDirectory(StatInfoDirectory);

            CreateStaticLogDirFiles();
            // From here on, every Remove on the pending jobs collection triggers accounting for
            // the removed jobs.
            _jobManager.PendingJobsCollectionChanged += JobManager_PendingJobsCollectionChanged;

            //to create it in advance even if nothing has been printed for this month
            CreatePrintAccountingFile();

            // Both due time and period are one hour, so the first hourly meter line is written by
            // the immediate call further down, not by the timer.
            _meterLogTimer = new Timer(MeterLogTimerCallback, null, new TimeSpan(1, 0, 0), new TimeSpan(1, 0, 0));

            // Launched after the log files exist. A failure to start is traced inside, and
            // initialization continues without the helper.
            StartFileTransferListener();

            _targetProvider.HostPrinterChanged += TargetProvider_HostPrinterChanged;
            _currentSetting.SystemSetting.DealerInfoSetting.PropertyChanged += DealerInfoSetting_PropertyChanged;

            _licenseManager.LicenseChanged += LicenseManager_LicenseChanged;

            UpdateAccumulatedTierInfo();

            Initialized = true;
            LantavoInstalledPrinter hostPrinter = _targetProvider.HostPrinter;
            // ?? binds tighter than ?:, so this reads (IsMetric ?? true) ? Metric : English. With
            // no host printer the unit system is Metric.
            CurrentUnitSystem = hostPrinter?.IsMetric ?? true ? LantavoUnitSystem.Metric : LantavoUnitSystem.English;
            LantavoTracer.TraceInfo("hostprinter is {0}, so unit system was set to {1}.", hostPrinter?.DisplayName, CurrentUnitSystem);
            // Unattendant must also be created if currently no printer is online
            if (hostPrinter != null)
            {
                // When the printer reports counters, one meter line is written at once, the
                // unattend file gets the counters, and unit changes on CounterA are watched. The
                // early return skips the counter-less write below.
                LantavoPrinterStatePrinterSpecificOpenApi openApiCounterInfo = hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi;
                if (openApiCounterInfo != null)
                {
                    WriteToCounterFile(openApiCounterInfo.Counter);
                    WriteUnattendFile(LantavoNewTools.DeepClone(openApiCounterInfo.Counter));
                    // Subscribed only on this path. If no counters were present at initialization,
                    // the unit system follows only host-printer changes.
                    openApiCounterInfo.Counter.CounterA.PropertyChanged += CounterA_PropertyChanged;
                    return;
                }
                // Counters are unavailable, but the file still gets the PScript, printer and
                // dealer lines.
                WriteUnattendFile((LantavoOpenApiCounters) null);
            }
            else
            {
                // With no host printer, only the PScript and dealer lines can be written.
                WriteUnattendFile((LantavoOpenApiCounters) null);
            }
        }


        /// <summary>
        /// Zips every raw log file that RetrieveRawLogFiles selects from startDate onward, with
        /// DateTime.MaxValue as an open upper bound, into a new temporary zip and returns its path.
        /// Item1 is the file on disk and Item2 the entry name inside the archive. Errors while
        /// zipping are traced and swallowed. The caller can therefore receive a path to a partial
        /// archive or to no file; only a warning marks the second case.
        /// </summary>
        public string RetrieveRawLogFileArchive(DateTime startDate)
        {
            if (!Initialized)
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));

            IEnumerable<Tuple<string, string>> logFiles = RetrieveRawLogFiles(startDate, DateTime.MaxValue);

            string resultZip = LantavoNewTools.GetTempFileName("zip", false);

            ZipArchive zip = null;
            try
            {
                zip = ZipFile.Open(resultZip, ZipArchiveMode.Create);
                foreach (Tuple<string, string> logFile in logFiles)
                {
                    zip.CreateEntryFromFile(logFile.Item1, logFile.Item2);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
            finally
            {
                // Disposing the archive completes it on disk. The null check covers ZipFile.Open
                // having thrown.
                zip?.Dispose();
            }

            // Existence is checked only for tracing; the path is returned either way.
            FileInfo resultZipInfo = new FileInfo(resultZip);
            if (resultZipInfo.Exists)
            {
                resultZipInfo.Refresh();
            }
            else
            {
                LantavoTracer.TraceWarning("The log file zip does not exist at {0}.", resultZip);
            }

            return resultZip;
        }

        /// <summary>
        /// Builds a base file name from the host printer's serial number, display name and
        /// creationDate to the minute. It then replaces every character that is invalid in file
        /// names with an underscore; for example, a slash in the display name becomes an
        /// underscore. Without a host printer, only the timestamp follows the prefix.
        /// </summary>
        public string AccountingFileNameWithoutExtension(DateTime creationDate)
        {
            string retVal;
            LantavoInstalledPrinter hostPrinter = _targetProvider.HostPrinter;
            if (hostPrinter != null)
            {
                retVal = string.Format(CultureInfo.InvariantCulture, "Accounting {0} {1} {2:yyyy-MM-dd-HH-mm}", hostPrinter.PrinterStateInfo.ProductInfo.SerialNumber, hostPrinter.PrinterDescription.DisplayName, creationDate);
            }
            else
            {
                LantavoTracer.TraceThisCannotHappen("No hostprinter");
                retVal = string.Format(CultureInfo.InvariantCulture, "Accounting {0:yyyy-MM-dd-HH-mm}", creationDate);
            }

            foreach (char pathChar in Path.GetInvalidFileNameChars())
            {
                retVal = retVal.Replace(pathChar, '_');
            }

            return retVal;
        }

        /// <summary>
        /// Appends .zip to the same base name, so archive names always follow the accounting file
        /// naming.
        /// </summary>
        public string AccountingArchiveName(DateTime creationDate)
        {
            return AccountingFileNameWithoutExtension(creationDate) + ".zip";
        }

        //The order of items must always be mutually defined by PrintAccountingLine() method and
        //AccountingItemColumnTitle() method (in localization resource).
        private static string PrintAccountingLine(LantavoPrintAccountingDataEntry data)
        {
            // Produces one log line of 37 double-quoted, comma-separated fields in a fixed order:
            // 30 from the list below, then job type, graphics mode, quality mode, unit system,
            // colour, sender and preset. A null entry returns a plain unquoted message instead,
            // and the writer still writes it as a line.
            if (data is null)
            {
                LantavoTracer.TraceError("No valid data passed for logging");
                return ("No valid data passed for logging");
            }

            // For each item a quotation mark is placed in the file.
            List<string> allFields = new List<string>
            {
                data.JobName,
                data.PageNumber.ToString(CultureInfo.InvariantCulture),
                data.TotalPageNumber.ToString(CultureInfo.InvariantCulture),
                data.SetNumber.ToString(CultureInfo.InvariantCulture),
                data.TotalSetNumber.ToString(CultureInfo.InvariantCulture),
                data.UserName,
                data.JobNumber,
                data.Description,
                Path.GetFileName(data.FileName),
                data.OriginalSize?.Width.ToString(CultureInfo.InvariantCulture),
                data.OriginalSize?.Height.ToString(CultureInfo.InvariantCulture),
                data.OriginalResolution?.HorizontalDpi.ToString(CultureInfo.InvariantCulture),
                data.PrintSize?.Width.ToString(CultureInfo.InvariantCulture),
                data.PrintSize?.Height.ToString(CultureInfo.InvariantCulture),
                data.PrintResolution?.HorizontalDpi.ToString(CultureInfo.InvariantCulture),
                AreaToUnitSystem(data.Area, data.UnitSystem).ToString("F7", CultureInfo.InvariantCulture),
                data.MediaName,
                data.MediaType.ToString(CultureInfo.InvariantCulture),
                data.SubMediaType.ToString(CultureInfo.InvariantCulture),
                data.RollSize.ToString("F2", CultureInfo.InvariantCulture),
                data.PageSize,
                data.StartedAt.ToString("MM/dd/yy HH:mm:ss", CultureInfo.InvariantCulture),
                data.FinishedAt.ToString("MM/dd/yy HH:mm:ss", CultureInfo.InvariantCulture),
                data.CoverageCyan.ToString("F5", CultureInfo.InvariantCulture),
                data.CoverageMagenta.ToString("F5", CultureInfo.InvariantCulture),
                data.CoverageYellow.ToString("F5", CultureInfo.InvariantCulture),
                data.CoverageBlack.ToString("F5", CultureInfo.InvariantCulture),
                data.CoverageTotal.ToString("F5", CultureInfo.InvariantCulture),
                data.Rotation ? "1" : "0",
                data.Folding ? "1" : "0"
            };
            // Print and Reprint give P, and Copy and ScanToPrint give C. Any other type still adds
            // an empty field, so the later columns keep their positions.
            if (data.JobType.HasAny(LantavoJobTypes.Print | LantavoJobTypes.Reprint))
            {
                allFields.Add("P");
            }
            else if (data.JobType.HasAny(LantavoJobTypes.Copy | LantavoJobTypes.ScanToPrint))
            {
                allFields.Add("C");
            }
            else
            {
                LantavoTracer.TraceWarning("Accounting of job with unexpected job type {0} ignored.", data.JobType);
                allFields.Add(string.Empty);
            }

            allFields.Add(data.GraphicsMode);
            allFields.Add(data.QualityMode);
            // M for metric and E for English. Any other value is traced and written as an empty
            // field, which keeps the column count.
            switch (data.UnitSystem)
            {
                case LantavoUnitSystem.Metric:
                    {
                        allFields.Add("M");
                        break;
                    }
                case LantavoUnitSystem.English:
                    {
                        allFields.Add("E");
                        break;
                    }
                default:
                    {
                        LantavoTracer.TraceError("Accounting of job with unit system {0}", data.UnitSystem);
                        allFields.Add("");
                        break;
                    }
            }
            // Colour jobs write COLOR. Monochrome jobs name the colorant, and both Black and
            // unknown colorants are written as MONO.
            if (data.IsColor)
            {
                allFields.Add("COLOR");
            }
            else
            {
                switch (data.MonochromeColorant)
                {
                    case LantavoColorantColor.Black:
                        allFields.Add("MONO");
                        break;
                    case LantavoColorantColor.Cyan:
                        allFields.Add("CYAN");
                        break;
                    case LantavoColorantColor.Magenta:
                        allFields.Add("MAGENTA");
                        break;
                    case LantavoColorantColor.Yellow:
                        allFields.Add("YELLOW");
                        break;
                    default:
                        allFields.Add("MONO");
                        LantavoTracer.TraceWarning("Unsupported monochrome colorant {0}", data.MonochromeColorant);
                        break;
                }
            }
            allFields.Add(data.Sender);
            allFields.Add(data.PresetName);

            // Enclose all fields in quotes.
            IEnumerable<string> quotedFields = allFields.Select(x => string.Format(CultureInfo.InvariantCulture, "\"{0}\"", x));
            // Fields are joined with commas and no spaces. A null field, such as a size left
            // unset, is formatted as an empty string and appears as "".
            return string.Join(",", quotedFields);
        }

        /// <summary>
        /// Builds one meter line of 23 quoted fields. These are the local timestamp, CounterA value
        /// and unit, CounterB value and unit, the total, the supported flags for A and B, then
        /// three columns each for C through G. A and B are written without a supported check, while
        /// C to G need both the flag and a non-null counter. A KeyNotFoundException from any lookup
        /// yields an empty string, which WriteToCounterFile does not write.
        /// </summary>
        private static string PrintCounterLine(LantavoOpenApiCounters counter)
        {
            List<string> allFields = new List<string>();

            string retVal = string.Empty;
            try
            {
                allFields.Add(DateTime.Now.ToString("MM/dd/yy HH:mm:ss", CultureInfo.InvariantCulture));
                allFields.Add(counter.CounterA.Value.ToString(CultureInfo.InvariantCulture));
                allFields.Add(counter.CounterA.UnitInfo.AccountingLogString);
                allFields.Add(counter.CounterB.Value.ToString(CultureInfo.InvariantCulture));
                allFields.Add(counter.CounterB.UnitInfo.AccountingLogString);
                allFields.Add(counter.TotalCounter.ToString(CultureInfo.InvariantCulture));
                allFields.Add(counter.SupportedCounters.HasFlag(LantavoOpenApiCapableCounter.CounterA) ? "1" : "0");
                allFields.Add(counter.SupportedCounters.HasFlag(LantavoOpenApiCapableCounter.CounterB) ? "1" : "0");
                // A present counter writes 1, its value and its unit. Otherwise AddEmptyLogColumn
                // fills the same three positions, so every line has the same columns.
                if (counter.SupportedCounters.HasFlag(LantavoOpenApiCapableCounter.CounterC) && counter.CounterC != null)
                {
                    allFields.Add("1");
                    allFields.Add(counter.CounterC.Value.ToString(CultureInfo.InvariantCulture));
                    allFields.Add(counter.CounterC.UnitInfo.AccountingLogString);
                }
                else
                {
                    AddEmptyLogColumn(allFields);
                }

                if (counter.SupportedCounters.HasFlag(LantavoOpenApiCapableCounter.CounterD) && counter.CounterD != null)
                {
                    allFields.Add("1");
                    allFields.Add(counter.CounterD.Value.ToString(CultureInfo.InvariantCulture));
                    allFields.Add(counter.CounterD.UnitInfo.AccountingLogString);
                }
                else
                {
                    AddEmptyLogColumn(allFields);
                }
                if (counter.SupportedCounters.HasFlag(LantavoOpenApiCapableCounter.CounterE) && counter.CounterE != null)
                {
                    allFields.Add("1");
                    allFields.Add(counter.CounterE.Value.ToString(CultureInfo.InvariantCulture));
                    allFields.Add(counter.CounterE.UnitInfo.AccountingLogString);
                }
                else
                {
                    AddEmptyLogColumn(allFields);
                }

                if (counter.SupportedCounters.HasFlag(LantavoOpenApiCapableCounter.CounterF) && counter.CounterF != null)
                {
                    allFields.Add("1");
                    allFields.Add(counter.CounterF.Value.ToString(CultureInfo.InvariantCulture));
                    allFields.Add(counter.CounterF.UnitInfo.AccountingLogString);
                }
                else
                {
                    AddEmptyLogColumn(allFields);
                }

                if (counter.SupportedCounters.HasFlag(LantavoOpenApiCapableCounter.CounterG) && counter.CounterG != null)
                {
                    allFields.Add("1");
                    allFields.Add(counter.CounterG.Value.ToString(CultureInfo.InvariantCulture));
                    allFields.Add(counter.CounterG.UnitInfo.AccountingLogString);
                }
                else
                {
                    AddEmptyLogColumn(allFields);
                }

                // Enclose all fields in quotes.
                IEnumerable<string> quotedFields = allFields.Select(x => string.Format(CultureInfo.InvariantCulture, "\"{0}\"", x));
                retVal = string.Join(",", quotedFields);
            }
            catch (KeyNotFoundException)
            {
                LantavoTracer.TraceWarning("The open API counter are not initialized correctly (Key not found exception).");
            }
            return retVal;
        }

        /// <summary>
        /// Placeholder for an absent counter: 0 in the supported-flag column, 0 as the value, and
        /// an empty unit.
        /// </summary>
        private static void AddEmptyLogColumn(List<string> allFields)
        {
            allFields.Add("0");
            allFields.Add("0");
            allFields.Add(string.Empty);
        }

        /// <summary>
        /// Merges all job objects printed by one print task into a single entry. Base fields come
        /// from the first object. Coverages are averaged, weighted by each child's scaled output
        /// area. The finish time is the latest among the children, and page number and total come
        /// from the caller. Example: children of area 2 and 1 with black coverage 10 and 40 give
        /// (2·10 + 1·40) / 3 = 20.
        /// </summary>
        private LantavoPrintAccountingDataEntry NestedJobObjectsToPrintAccountingData(IList<LantavoJobObject> nestedJobObjects, int pageNumber, int totalPages)
        {
            double area = 0;
            long printWidth = 0, printHeight = 0;
            double CoverageBlack = 0, CoverageCyan = 0, CoverageMagenta = 0, CoverageYellow = 0, CoverageTotal = 0;
            // Start value lies before any real finish time, so the first child's finish time
            // replaces it.
            DateTime finishedAt = new DateTime(1900, 1, 1);
            foreach (LantavoJobObject child in nestedJobObjects)
            {
                // Each child is converted in full, so its print size and coverages come from the
                // same helpers used for a single-object page.
                LantavoPrintAccountingDataEntry printdata = JobObjectToPrintAccountingData(child);

                double childArea = child.JobPanel.ScaledAbsoluteOutputRectangle.Size.Area;

                area += childArea;
                // Widths add up while height takes the maximum, so the combined print size
                // describes the children laid side by side. A PrintSize left unset because no
                // print mode matched adds nothing.
                printWidth += printdata.PrintSize?.Width ?? 0;
                printHeight = Math.Max(printHeight, printdata.PrintSize?.Height ?? 0);
                CoverageBlack += printdata.CoverageBlack * childArea;
                CoverageCyan += printdata.CoverageCyan * childArea;
                CoverageMagenta += printdata.CoverageMagenta * childArea;
                CoverageTotal += printdata.CoverageTotal * childArea;
                CoverageYellow += printdata.CoverageYellow * childArea;

                if (printdata.FinishedAt > finishedAt)
                {
                    finishedAt = printdata.FinishedAt;
                }
            }

            // The caller passes all objects sharing the current object's print task, including
            // that object, so the list has at least one element for First().
            LantavoJobObject firstobject = nestedJobObjects.First();
            // Converted again to get a separate entry, whose per-child values are then overwritten
            // with the merged ones.
            LantavoPrintAccountingDataEntry data = JobObjectToPrintAccountingData(firstobject);

            data.CoverageBlack = CoverageBlack / area;
            data.CoverageCyan = CoverageCyan / area;
            data.CoverageMagenta = CoverageMagenta / area;
            data.CoverageTotal = CoverageTotal / area;
            data.CoverageYellow = CoverageYellow / area;

            data.FinishedAt = finishedAt;
            data.PageNumber = pageNumber;
            // A first object without a matching print mode has no PrintSize, so one is created to
            // hold the summed width and the largest height.
            data.PrintSize = data.PrintSize ?? new LantavoPixelSize();
            data.PrintSize.Width = printWidth;

            data.PrintSize.Height = printHeight;
            data.TotalPageNumber = totalPages;

            // RollSize is in inches, so × 25.4 turns it back into millimetres, and / 1e6 gives the
            // m² noted. Example: RollSize 36 gives 914.4, and with a RollHeight of 1000 the area
            // is 0.9144.
            data.Area = data.RollSize * 25.4 * firstobject.CostTrackingData.RollHeight / 1e6; // in m²

            return data;
        }

        /// <summary>
        /// Builds the entry for one printed job object by walking up from panel, area and page to
        /// the job item. Each level fills part of the entry through the helpers below. The page
        /// number is the object's position among the job's printed, non-discarded objects ordered
        /// by last print time. The page total counts their distinct print tasks.
        /// </summary>
        private LantavoPrintAccountingDataEntry JobObjectToPrintAccountingData(LantavoJobObject jobObject)
        {
            LantavoJobArea jobArea = jobObject.JobPanel.JobArea;
            LantavoJobPage jobPage = jobArea.JobPage;
            LantavoJobItem jobItem = jobPage.JobFile.JobItem;

            // OrderBy on a nullable timestamp sorts objects with no LastPrintedAt before all
            // others.
            IOrderedEnumerable<LantavoJobObject> allPrintedJobObjects = jobItem.AllJobObjects().Where(x => x.Status.HasFlag(LantavoProcessingStatuses.Printed) && !x.Status.HasFlag(LantavoProcessingStatuses.Discarded)).OrderBy(x => x.CostTrackingData.LastPrintedAt);

            LantavoPrintAccountingDataEntry data = new LantavoPrintAccountingDataEntry();
            FillBaseAccountingDataEntry(data, jobItem);
            data.JobName = jobItem.Id.ToString(CultureInfo.InvariantCulture);
            // Counts distinct print tasks, so several objects of one task count as one page.
            // Example: task ids 5, 5 and 7 give 2.
            data.TotalPageNumber = allPrintedJobObjects.Select(x => x.PrintTaskId).Distinct().Count();
            data.TotalSetNumber = jobItem.SetCount;
            // TakeWhile counts the objects before this one, and + 1 makes the number one-based.
            // Example: the third object in print order gets 3. If this object is not in the list,
            // all items are counted, giving count + 1.
            data.PageNumber = allPrintedJobObjects.TakeWhile(x => x != jobObject).Count() + 1;
            // SetNumber on the object is zero-based; the log shows it one-based.
            data.SetNumber = jobObject.SetNumber + 1;

            OriginalFileToAccountingData(jobPage, data);
            MediaToAccountingItem(jobObject, data);
            PrintSizeToAccountingData(jobObject, data);
            // The finish time falls back from the object's own finish time, to its last print
            // time, and finally to when the job item was last submitted.
            if (jobObject.FinishedAt != null)
            {
                data.FinishedAt = jobObject.FinishedAt.Value;
            }
            else if (jobObject.CostTrackingData.LastPrintedAt != null)
            {
                data.FinishedAt = jobObject.CostTrackingData.LastPrintedAt.Value;
            }
            else
            {
                data.FinishedAt = jobItem.LastSubmittedAt;
            }
            
            CoverageToAccountingItem(jobObject, data);

            // Without folding info the error is traced, and Folding keeps the entry's default.
            if (jobArea.Finishing.Folding != null)
            {
                data.Folding = jobArea.Finishing.Folding.DoFolding;
            }
            else
            {
                LantavoTracer.TraceError("Folding NULL with folding id {0}", jobArea.Finishing.FoldingId);
            }

            PrintModeToAccountingItem(jobObject, data);
            if (SenderNames.TryGetValue(jobItem.JobCreatorType, out string s))
            {
                data.Sender = s;
            }
            ILantavoListEntry preset = null;
            // Both checks run. If JobCreatorType carries both flags, the SmartPrinting lookup
            // replaces the hot-folder result, even when it finds nothing.
            if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.HotFolder))
            {
                preset = _hotFolderPresetProvider.ActiveListEntries.FirstOrDefault(x=>x.Id == jobItem.PresetId);
            }
            if (jobItem.JobCreatorType.HasFlag(LantavoClientTypes.SmartPrinting))
            {
                preset = _emailPrintPresetProvider.ActiveListEntries.FirstOrDefault(x => x.Id == jobItem.PresetId);
            }            

            // No matching active preset gives an empty preset column.
            data.PresetName = preset == null ? string.Empty : preset.DisplayName;
            return data;
        }

        /// <summary>
        /// Sets the rotation flag, print resolution and pixel size, printed area in m², roll width
        /// in inches, and the page-size name when scaling is by page size. Resolution and pixel
        /// size are set only when the target's media offers the job's print mode; area and roll
        /// size are always set. Example: a 914.4 mm roll and an unrotated output 1200 mm high give
        /// 914.4·1200 / 1e6 = 1.09728 m² and a roll size of 36.
        /// </summary>
        private void PrintSizeToAccountingData(LantavoJobObject jobObject, LantavoPrintAccountingDataEntry accountingData)
        {
            LantavoJobPanel jobPanel = jobObject.JobPanel;
            LantavoJobArea jobArea = jobPanel.JobArea;
            double usedRollWidth = GetUsedRollWidth(jobObject);
            LantavoMillimeterSize size = jobPanel.ScaledAbsoluteOutputRectangle.Size;
            LantavoRotation effectiveRotation = jobObject.EffectiveRotation;
            // Only quarter turns swap the axes. Any rotation other than None still sets the
            // Rotation flag.
            bool rotate = effectiveRotation == LantavoRotation.CounterClockwise90 || effectiveRotation == LantavoRotation.Clockwise90;
            accountingData.Rotation = effectiveRotation != LantavoRotation.None;

            LantavoMediaInfoSubset mediaSubset = _mediaProvider.GetMediaInfoSubsetsForTarget(jobArea.UsedTargetId)?.FirstOrDefault(x => x.Identifier.IsSameMedia(jobArea.MediaIdentifier));

            LantavoPrintModeSubset printMode = mediaSubset?.PrintModeSubsets.FirstOrDefault(x => x.Identifier.IsSamePrintMode(jobArea.PrintModeIdentifier));
            if (printMode != null)
            {
                accountingData.PrintResolution = printMode.PrintingResolution;
                accountingData.PrintSize = size.ToPixelSize(accountingData.PrintResolution);
                if (rotate)
                {
                    // After a quarter turn the output's width runs along the roll, so the pixel
                    // dimensions are exchanged. For the same reason, the area below uses the width
                    // instead of the height.
                    accountingData.PrintSize.Swap();
                }
            }
            //m^2
            accountingData.Area = usedRollWidth * (rotate ? size.Width : size.Height) / 1e6;
            //inch
            accountingData.RollSize = usedRollWidth / 25.4;
            // PageSize stays unset unless scaling is by page size and the page-size id is still
            // among the active entries.
            if (jobArea.ScalingSetting.ScaleBy == LantavoScaleBy.PageSize)
            {
                LantavoPageSizeHelper pageSize = _pageSizeProvider.PageSizeHelperProvider.ActiveListEntries.FirstOrDefault(x => x.Id == jobArea.ScalingSetting.PageSizeId);
                if (pageSize != null)
                {
                    accountingData.PageSize = pageSize.DisplayName;
                }
            }
        }

        /// <summary>
        /// FileName prefers the display name over the original file name. A .TMP or .WPD extension,
        /// in any letter case, is stripped. Raster pages supply resolution and pixel size. Any
        /// other page detail gets freshly constructed size and resolution objects instead of nulls.
        /// </summary>
        private static void OriginalFileToAccountingData(LantavoJobPage jobPage, LantavoPrintAccountingDataEntry accountingData)
        {
            LantavoJobFile jobFile = jobPage.JobFile;
            LantavoPageDetail pageDetail = jobFile.FileDetail.GetPageDetailByIndex(jobPage.PageIndex);
            if (!string.IsNullOrEmpty(jobFile.DisplayName))
            {
                accountingData.FileName = jobFile.DisplayName;
            }
            else
            {
                accountingData.FileName = jobFile.OriginalFileName;
            }
            if (Path.GetExtension(accountingData.FileName).Equals(".TMP", StringComparison.OrdinalIgnoreCase)
            || Path.GetExtension(accountingData.FileName).Equals(".WPD", StringComparison.OrdinalIgnoreCase))
            {
                accountingData.FileName = Path.GetFileNameWithoutExtension(accountingData.FileName);
            }

            if (pageDetail is LantavoRasterPageDetail rasterPageDetail)
            {
                accountingData.OriginalResolution = rasterPageDetail.Resolution;
                accountingData.OriginalSize = rasterPageDetail.SizePixel;
            }
            else
            {
                accountingData.OriginalSize = new LantavoPixelSize();
                accountingData.OriginalResolution = new LantavoResolution();
            }
        }

        /// <summary>
        /// Starts with the roll width recorded at print time. It replaces that width with the
        /// feeder media's X size when the object was printed on the current host printer and that
        /// media id is still listed. Every other case traces an error and keeps the recorded width.
        /// </summary>
        private double GetUsedRollWidth(LantavoJobObject jobObject)
        {
            double retVal = jobObject.CostTrackingData.RollWidth;
            LantavoInstalledPrinter hostPrinter = _targetProvider.HostPrinter;
            if (hostPrinter != null && hostPrinter.Id == jobObject.AttachedTargetId)
            {
                LantavoMediaSize feederMedia = hostPrinter.PrinterStateInfo.MediaSizes.MediaSizes.FirstOrDefault(x => x.Id == jobObject.UsedFeederMediaSizeId);
                if (feederMedia != null)
                {
                    retVal = feederMedia.X;
                }
                else
                {
                    LantavoTracer.TraceError("Printer {0} has no media size with id {1}", hostPrinter.DisplayName, jobObject.UsedFeederMediaSizeId);
                }
            }
            else
            {
                LantavoTracer.TraceError("TargetManager has no printer with id {0}", jobObject.AttachedTargetId);
            }

            return retVal;
        }

        /// <summary>
        /// The graphics and quality columns come from the print-mode tag, or read Custom when no
        /// tag has the id. SingleOrDefault throws if more than one tag shares the id.
        /// </summary>
        private void PrintModeToAccountingItem(LantavoJobObject jobObject, LantavoPrintAccountingDataEntry accountingData)
        {
            LantavoJobArea jobArea = jobObject.JobPanel.JobArea;
            LantavoPrintModeTag printModeTag = _tagProvider.PrintModeTags.SingleOrDefault(x => x.Id == jobArea.PrintModeIdentifier.TagId);
            if (printModeTag != null)
            {
                accountingData.GraphicsMode = printModeTag.GraphicsMode;
                accountingData.QualityMode = printModeTag.QualityMode;
            }
            else
            {
                accountingData.GraphicsMode = "Custom";
                accountingData.QualityMode = "Custom";
            }

            LantavoColorMode colorMode = jobArea.CalculateEffectiveColorMode();
            // A job that is not full colour is still counted as colour when its stamp prints
            // non-empty text in a font colour that is not all the same and the host printer
            // supports colour.
            if (colorMode != LantavoColorMode.FullColor)
            {
                LantavoStampPreset stamp = _stampProvider.ActiveListEntries.FirstOrDefault(x => x.Id == jobArea.StampId);
                if (stamp != null && !string.IsNullOrEmpty(stamp.Setting.TextContent) && !stamp.Setting.TextFontColor.IsAllTheSame && _targetProvider.HostPrinter.PrinterDescription.SupportsColor)
                {
                    colorMode = LantavoColorMode.FullColor;
                }
            }
            // Both monochrome modes record the colorant actually used. An unexpected mode is
            // traced and leaves IsColor and MonochromeColorant as they were.
            switch (colorMode)
            {
                case LantavoColorMode.Monochrome:
                case LantavoColorMode.MonochromeCromaticity:
                    accountingData.IsColor = false;
                    accountingData.MonochromeColorant = jobObject.UsedMonochromeColorant;
                    break;
                case LantavoColorMode.FullColor:
                    accountingData.IsColor = true;
                    accountingData.MonochromeColorant = LantavoColorantColor.None;
                    break;
                default:
                    LantavoTracer.TraceThisCannotHappen("Unexpected color mode {0}, using job default IsColor={1}", colorMode, accountingData.IsColor);
                    break;
            }
        }

        /// <summary>
        /// Each plane's coverage fraction is scaled to a percentage, and the total is the sum of
        /// the four process colours; other plane colours are ignored. Example: black 0.12 and cyan
        /// 0.05 give 12, 5 and a total of 17. A colour listed twice keeps its last value but adds
        /// to the total both times.
        /// </summary>
        private static void CoverageToAccountingItem(LantavoJobObject jobObject, LantavoPrintAccountingDataEntry accountingData)
        {
            // Reset because the total is accumulated below, while the per-colour fields are
            // assigned rather than added.
            accountingData.CoverageTotal = 0;
            foreach (LantavoPlaneCoverage planeCoverage in jobObject.CostTrackingData.PlaneCoverages)
            {
                switch (planeCoverage.PlaneColor)
                {
                    case LantavoColorantColor.Black:
                        accountingData.CoverageBlack = (planeCoverage.Coverage * 100);
                        accountingData.CoverageTotal += accountingData.CoverageBlack;
                        break;
                    case LantavoColorantColor.Cyan:
                        accountingData.CoverageCyan = (planeCoverage.Coverage * 100);
                        accountingData.CoverageTotal += accountingData.CoverageCyan;
                        break;
                    case LantavoColorantColor.Magenta:
                        accountingData.CoverageMagenta = (planeCoverage.Coverage * 100);
                        accountingData.CoverageTotal += accountingData.CoverageMagenta;
                        break;
                    case LantavoColorantColor.Yellow:
                        accountingData.CoverageYellow = (planeCoverage.Coverage * 100);
                        accountingData.CoverageTotal += accountingData.CoverageYellow;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Maps the media's system tags to a numeric type: plain, coated or tracing 0, canvas 1,
        /// film 2, synthetic 3. The groups are checked in that order, so the first matching group
        /// wins, and media with none of these tags also get 0. If the media is not found for the
        /// target, the name, type and sub type stay at the entry's defaults.
        /// </summary>
        private void MediaToAccountingItem(LantavoJobObject jobObject, LantavoPrintAccountingDataEntry accountingData)
        {
            LantavoJobArea jobArea = jobObject.JobPanel.JobArea;
            LantavoMediaIdentifier mediaIdentifier = jobArea.MediaIdentifier;
            ReadOnlyObservableCollection<LantavoMediaInfoSubset> mediaCollection = _mediaProvider.GetMediaInfoSubsetsForTarget(jobArea.UsedTargetId);
            LantavoMediaInfoSubset mediaSubset = mediaCollection?.FirstOrDefault(x => x.Identifier.IsSameMedia(mediaIdentifier));
            if (mediaSubset != null)
            {
                accountingData.MediaName = mediaSubset.DisplayName;
                if (mediaSubset.SystemTagIds.Any(x => x == (Int32)SystemTagType.Plain || x == (Int32)SystemTagType.Coated || x == (Int32)SystemTagType.Tracing))
                {
                    accountingData.MediaType = 0;
                }
                else if (mediaSubset.SystemTagIds.Any(x => x == (Int32)SystemTagType.Canvas))
                {
                    accountingData.MediaType = 1;
                }
                else if (mediaSubset.SystemTagIds.Any(x => x == (Int32)SystemTagType.Film))
                {
                    accountingData.MediaType = 2;
                }
                else if (mediaSubset.SystemTagIds.Any(x => x == (Int32)SystemTagType.Synthetic))
                {
                    accountingData.MediaType = 3;
                }
                else
                {
                    accountingData.MediaType = 0;
                }

                // The sub type is always 0 when the media is known.
                accountingData.SubMediaType = 0;
            }
        }

        /// <summary>
        /// Writes Months.dat once, one line per MonthNames value in the dictionary's enumeration
        /// order. An existing file is left untouched.
        /// </summary>
        private void CreateStaticLogDirFiles()
        {
            string monthsFile = Path.Combine(WorkingDirectory, "Months.dat");
            if (!File.Exists(monthsFile))
            {
                using (StreamWriter writer = new StreamWriter(monthsFile, false))
                {
                    foreach (KeyValuePair<int, string> month in MonthNames)
                    {
                        writer.WriteLine(month.Value);
                    }

                    writer.Flush();
                }
            }
        }

        /// <summary>
        /// Only queues the entry. Nothing reaches the file until the executor runs
        /// WriteToPrintAccountingFile.
        /// </summary>
        private void WriteToPrintAccountingFileCached(LantavoPrintAccountingDataEntry data)
        {
            lock (_cacheLock)
            {
                _cache.Add(data);
            }
        }

        /// <summary>
        /// The log name depends on the host printer's colour support and the current local month:
        /// ColorLog- or MonoLog-, then the MonthNames entry, then the year modulo 100 without
        /// padding, so a year ending in 05 gives 5. A missing host printer selects Mono. The name
        /// is recomputed on every write, so a new month starts a new file.
        /// </summary>
        private string CurrentAccountingLogFileName()
        {
            string colorLogFileName;
            if (_targetProvider.HostPrinter != null && _targetProvider.HostPrinter.PrinterDescription.SupportsColor)
            {
                colorLogFileName = "Color";
            }
            else
            {
                colorLogFileName = "Mono";
            }

            DateTime now = DateTime.Now;

            return Path.Combine(WorkingDirectory, string.Format(CultureInfo.InvariantCulture, "{0}Log-{1}{2}.Log", colorLogFileName, MonthNames[now.Month], now.Year % 100));
        }

        /// <summary>
        /// Append mode creates the file if it is absent and leaves existing content unchanged.
        /// </summary>
        private void CreatePrintAccountingFile()
        {
            using (StreamWriter writer = new StreamWriter(CurrentAccountingLogFileName(), true))
            {
                writer.Flush();
            }
        }

        /// <summary>
        /// One attempt: open the current monthly file for appending, write every cached entry under
        /// the lock, then clear the cache. Any exception is traced and reported as false, and the
        /// cache is not cleared when the exception comes before Clear.
        /// </summary>
        private bool WriteToPrintAccountingFileAttempt()
        {
            string accountingLogFileName = CurrentAccountingLogFileName();
            bool success = false;

            try
            {
                // Opened before taking the lock, so producers adding to the cache are not held up
                // while the file opens.
                using (StreamWriter writer = new StreamWriter(accountingLogFileName, true))
                {
                    lock (_cacheLock)
                    {
                        foreach (LantavoPrintAccountingDataEntry item in _cache)
                            writer.WriteLine(PrintAccountingLine(item));
                        _cache.Clear();
                    }

                    writer.Flush();
                }
                success = true;
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return success;
        }

        /// <summary>
        /// Repeats attempts with a 100 ms pause until one succeeds. The worker therefore returns
        /// only after the cache has been written out.
        /// </summary>
        private void WriteToPrintAccountingFile()
        {
            //Retry write and wait if it fails
            Boolean success = false;
            while (!success)
            {
                success = WriteToPrintAccountingFileAttempt();
                if (!success)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Appends one meter line to Meter, then the month name and the year modulo 100, then .Log
        /// in the working directory. Null counters write nothing, and before initialization only a
        /// warning is traced. The file is opened, and so created, even when PrintCounterLine
        /// returns an empty line, which is then not written.
        /// </summary>
        private void WriteToCounterFile(LantavoOpenApiCounters counter)
        {
            if (Initialized)
            {
                if (counter != null)
                {
                    DateTime now = DateTime.Now;
                    string filename = Path.Combine(WorkingDirectory, string.Format(CultureInfo.InvariantCulture, "Meter{0}{1}.Log", MonthNames[now.Month], now.Year % 100));
                    using (StreamWriter streamWriter = new StreamWriter(filename, true))
                    {
                        string locString = PrintCounterLine(counter);

                        if (!string.IsNullOrEmpty(locString))
                        {
                            streamWriter.WriteLine(locString);
                            streamWriter.Flush();
                        }
                    }
                }
            }
            else
            {
                LantavoTracer.TraceWarning("LantavoAccountingLogManager is not yet initialized.");
            }
        }

        /// <summary>
        /// Rewrites IPSUnattend.dat in the stat-info directory as key=value lines. These are
        /// PScript, the Total and Units pairs for supported counters, the host printer's
        /// SerialNumber and Model, and the dealer, customer, supplies and service details. Non-null
        /// counters that are ValueEquals to the last written ones skip the rewrite; null always
        /// rewrites. _lastCounter is updated only after the file has been written and flushed.
        /// </summary>
        private void WriteUnattendFile(LantavoOpenApiCounters counter)
        {
            if (Initialized)
            {
                if (counter == null || !counter.ValueEquals(_lastCounter))
                {
                    using (StreamWriter writer = new StreamWriter(Path.Combine(StatInfoDirectory, "IPSUnattend.dat"), false))
                    {
                        //Print Accounting Hook
                        writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "PScript={0}", _licenseManager.IsFeatureLicensed(20) ? "true" : "false"));

                        if (counter != null)
                        {
                            AddUnattendCounterInfo(writer, counter, LantavoOpenApiCapableCounter.CounterA);

                            AddUnattendCounterInfo(writer, counter, LantavoOpenApiCapableCounter.CounterB);

                            AddUnattendCounterInfo(writer, counter, LantavoOpenApiCapableCounter.CounterC);

                            AddUnattendCounterInfo(writer, counter, LantavoOpenApiCapableCounter.CounterD);

                            AddUnattendCounterInfo(writer, counter, LantavoOpenApiCapableCounter.CounterE);

                            AddUnattendCounterInfo(writer, counter, LantavoOpenApiCapableCounter.CounterF);

                            AddUnattendCounterInfo(writer, counter, LantavoOpenApiCapableCounter.CounterG);
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("No counter found. Cannot write counters to IPSUnattend.dat.");
                        }

                        var hostPrinter = _targetProvider.HostPrinter;
                        if (hostPrinter != null)
                        {
                            writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "SerialNumber={0}",
                                hostPrinter.PrinterStateInfo.ProductInfo.SerialNumber));
                            writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "Model={0}",
                                hostPrinter.PrinterDescription.DisplayName));
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("No host printer found. Cannot write printer serial number and model to IPSUnattend.dat.");
                        }

                        var systemSetting = _currentSetting.SystemSetting;
                        if (systemSetting != null)
                        {
                            writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "DealerName={0}", systemSetting.DealerInfoSetting.Name));
                            writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "CustomerName={0}", systemSetting.DealerInfoSetting.CustomerName));
                            writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "Supplies={0}", systemSetting.DealerInfoSetting.SuppliesNumber));
                            writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "Service={0}", systemSetting.DealerInfoSetting.ServiceNumber));
                        }
                        else
                        {
                            LantavoTracer.TraceError("No system setting found. Cannot write dealer name, customer name, supplies and service to IPSUnattend.dat.");
                        }

                        writer.Flush();
                        _lastCounter = counter;
                    }
                }
            }
            else
            {
                LantavoTracer.TraceWarning("LantavoAccountingLogManager is not yet initialized.");
            }
        }

        /// <summary>
        /// Writes the Total and Units lines for one counter only when it is both flagged as
        /// supported and returned by CounterByName. The key uses the character CounterName gives
        /// for that counter.
        /// </summary>
        private static void AddUnattendCounterInfo(TextWriter writer, LantavoOpenApiCounters counters, LantavoOpenApiCapableCounter requestedCounter)
        {
            if (counters.SupportedCounters.HasFlag(requestedCounter))
            {
                char requestedCounterName = LantavoOpenApiCounters.CounterName(requestedCounter);
                LantavoOpenApiCounter counter = counters.CounterByName(requestedCounter);
                if (counter != null)
                {
                    writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "Counter{0}Total={1}", requestedCounterName, counter.Value));
                    writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "Counter{0}Units={1}", requestedCounterName, counter.UnitInfo.AccountingLogString));
                }
            }
        }

        private void WriteUnattendFile(bool enforce)
        {
            LantavoOpenApiCounters counter = GetCurrentCounters();
            if (enforce)
            {
                // Clearing _lastCounter makes the next comparison run against null instead of the
                // last written counters. Callers whose changes don't touch the counters can still
                // get the file rewritten.
                _lastCounter = null;
            }

            WriteUnattendFile(counter);
        }

        /// <summary>
        /// Starts the helper executable at below-normal priority, passing the parent of the
        /// accounting directory, quoted, to both -d and -k. Only a Win32Exception, as thrown when
        /// the executable cannot be started, is caught. The process object is kept for Dispose.
        /// </summary>
        private void StartFileTransferListener()
        {
            try
            {
                string logParentDirectory = Path.GetDirectoryName(_currentSetting.AccountingLogDirectory);
                // A parent that is a drive root, such as C:\, is the case that ends in a
                // backslash.
                if (logParentDirectory != null && logParentDirectory.EndsWith("\\", StringComparison.Ordinal))
                {
                    // a trailing backslash would escape the closing quote
                    logParentDirectory += "\\";
                }
                ProcessStartInfo info = new ProcessStartInfo(IPS_SERVE_FILE_NAME, string.Format(CultureInfo.InvariantCulture, "-v -m -d \"{0}\" -k \"{0}\"", logParentDirectory))
                {
                    UseShellExecute = false,
                };
                _childProcess = Process.Start(info);
                _childProcess.PriorityClass = ProcessPriorityClass.BelowNormal;
                _childProcess.EnableRaisingEvents = true;
            }
            catch (Win32Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Returns null when there is no host printer or it reports no OpenApi counters. Otherwise
        /// it returns the DeepClone of the printer's counters.
        /// </summary>
        private LantavoOpenApiCounters GetCurrentCounters()
        {
            LantavoOpenApiCounters counter = null;
            LantavoPrinterStatePrinterSpecificOpenApi openApiCounterInfo = _targetProvider.HostPrinter?.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi;
            if (openApiCounterInfo != null)
            {
                counter = LantavoNewTools.DeepClone(openApiCounterInfo.Counter);
            }

            return counter;
        }

        /// <summary>
        /// Unknown or inactive mailbox ids give LantavoMailboxGroup.None.
        /// </summary>
        protected override LantavoMailboxGroup GetMailboxGroup(Int32 mailboxId)
        {
            LantavoMailboxGroup mailboxGroup = LantavoMailboxGroup.None;
            LantavoMailboxInfo mailboxInfo = _mailboxProvider.ActiveListEntries.FirstOrDefault(x => x.Id == mailboxId);
            if (mailboxInfo != null)
            {
                mailboxGroup = mailboxInfo.Group;
            }

            return mailboxGroup;
        }

        #region Eventhandler

        /// <summary>
        /// Runs hourly on a timer thread, and exceptions are traced so none escape the callback.
        /// The same counter snapshot feeds both the meter line and the unattend comparison.
        /// </summary>
        private void MeterLogTimerCallback(Object state)
        {
            try
            {
                LantavoOpenApiCounters counter = GetCurrentCounters();
                WriteToCounterFile(counter);
                WriteUnattendFile(counter);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceExceptionMessageAndType(exception);
            }
        }

        /// <summary>
        /// Accounting happens when jobs leave the pending collection. Only Remove actions with old
        /// items are processed, and only while license feature 2 is licensed. For each removed job,
        /// its printed objects are visited in print-time order. A print task with one object gives
        /// one entry. A task with several objects gives one merged entry, made the first time any
        /// of its objects is reached. Any exception is traced and ends processing of the event.
        /// </summary>
        private void JobManager_PendingJobsCollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (_licenseManager.IsFeatureLicensed(2))
                {
                    List<LantavoPrintAccountingDataEntry> itemsToAccountFor = new List<LantavoPrintAccountingDataEntry>();

                    if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
                    {
                        foreach (Object item in e.OldItems)
                        {
                            // If an old item is not a LantavoJobItemSubset, jobItemSubSet is null
                            // and the next line throws. The catch below then drops the remaining
                            // items of this event, including the tier update.
                            LantavoJobItemSubset jobItemSubSet = item as LantavoJobItemSubset;
                            LantavoJobItem jobItem = _jobManager.GetJobItem(jobItemSubSet.Id);

                            List<Int64> concatenated = new List<Int64>();
                            // Page total used for merged entries: distinct print tasks among
                            // printed, non-discarded objects, the same count used for single
                            // entries.
                            Int32 printPerObjectCount = jobItem.AllJobObjects().Where(x => x.Status.HasFlag(LantavoProcessingStatuses.Printed) && !x.Status.HasFlag(LantavoProcessingStatuses.Discarded)).Select(x => x.PrintTaskId).Distinct().Count();
                            // One-based page counter shared by both branches, advanced once per
                            // entry produced.
                            Int32 index = 1;

                            foreach (LantavoJobObject jobObject in jobItem.AllJobObjects().OrderBy(x => x.CostTrackingData.LastPrintedAt))
                            {
                                // Exact equality, so an object whose Status carries any flag
                                // besides Printed is not accounted here.
                                if (jobObject.Status == LantavoProcessingStatuses.Printed)
                                {
                                    // Includes jobObject itself, so the list is never empty.
                                    IList<LantavoJobObject> sameLineOrPageJobObjects = jobItem.AllJobObjects().Where(x => x.PrintTaskId == jobObject.PrintTaskId).ToList();
                                    if (sameLineOrPageJobObjects.Count == 1) //Normal scenario (not collate/combine and no tile or no concatenation)
                                    {
                                        LantavoPrintAccountingDataEntry data = JobObjectToPrintAccountingData(jobObject);                                        
                                        WriteToPrintAccountingFileCached(data);
                                        itemsToAccountFor.Add(data);
                                        index++;
                                    } 
                                    else if (!concatenated.Contains(jobObject.PrintTaskId)) //Sum them up
                                    {
                                        // concatenated records the task ids already merged, so the
                                        // remaining objects of that task add nothing. Example:
                                        // objects of tasks 7, 7 and 9 give a merged entry for 7 as
                                        // page 1 and a single entry for 9 as page 2.
                                        LantavoPrintAccountingDataEntry nestedData = NestedJobObjectsToPrintAccountingData(sameLineOrPageJobObjects, index, printPerObjectCount);
                                        WriteToPrintAccountingFileCached(nestedData);
                                        itemsToAccountFor.Add(nestedData);
                                        concatenated.Add(jobObject.PrintTaskId);
                                        index++;
                                    }
                                }
                            }

                            LantavoTracer.TraceInfo("Wrote {0} ({1}), Id={2} \"{3}\" to accounting log.", jobItemSubSet.DisplayName, jobItemSubSet.DisplayNumber, jobItemSubSet.Id,
                                jobItemSubSet.JobTitle);

                            // Runs the writer once per removed job, after that job's entries have
                            // been queued.
                            _executorWriteToPrintAccountingFile.RunAsync(nameof(JobManager_PendingJobsCollectionChanged)).WaitNot(_executorWriteToPrintAccountingFile.Name);

                            if (jobItem.JobType.HasAny(LantavoJobTypes.Scan | LantavoJobTypes.Send))
                            {
                                // Scan and send jobs additionally go through the base scan
                                // accounting.
                                DoScanAccounting(jobItem);
                            }
                        }
                        // Called once per event, with the entries of all removed jobs together.
                        UpdateAccountingTierInfo(itemsToAccountFor);
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// For a new host printer, the unattend file is refreshed only if its counters differ from
        /// the last written ones. The unit system follows IsMetric and defaults to Metric when
        /// there is no host printer.
        /// </summary>
        private void TargetProvider_HostPrinterChanged(Object sender, EventArgs eventArgs)
        {
            try
            {
                LantavoInstalledPrinter hostPrinter = _targetProvider.HostPrinter;
                if (hostPrinter != null)
                {
                    WriteUnattendFile(false);
                }
                CurrentUnitSystem = hostPrinter?.IsMetric ?? true ? LantavoUnitSystem.Metric : LantavoUnitSystem.English;
                LantavoTracer.TraceInfo("HostPrinterChanged (new: {0}), so unit system was set to {1}.", hostPrinter?.DisplayName, CurrentUnitSystem);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
        }

        /// <summary>
        /// A license change can alter the PScript line without changing the counters, so the write
        /// is forced.
        /// </summary>
        private void LicenseManager_LicenseChanged(object sender, LantavoLicenseChangedEventArgs eventArgs)
        {
            try
            {
                WriteUnattendFile(true);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
        }

        /// <summary>
        /// Dealer details are written to the unattend file, so any change to them forces a rewrite.
        /// </summary>
        private void DealerInfoSetting_PropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
            try
            {
                WriteUnattendFile(true);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
        }

        private void CounterA_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only a change of the Unit property affects the unit system.
                if (e.PropertyName == "Unit")
                {
                    // Not nice, but if it is/was offline, we need the previous setting. If it is still offline now, are just not able to get the info, so has
                    // to stay as it is/was.
                    CurrentUnitSystem = _targetProvider.HostPrinter?.IsMetric ?? true ?  LantavoUnitSystem.Metric  : LantavoUnitSystem.English;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
        }

        #endregion

        #region IDisposable
        /// <summary>
        /// Internal variable which checks if Dispose has already been called
        /// </summary>
        private Boolean _disposed;

        /// <summary>
        /// Calls the base first. On the first call with disposing true, it kills the helper process
        /// and disposes the timer; later calls do nothing here.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            base.Dispose(disposing);

            if (!_disposed)
            {
                if (disposing)
                {
                    if (_childProcess != null)
                    {
                        try
                        {
                            _childProcess.Kill();
                        }
                        catch (InvalidOperationException)
                        {
                            // Process has already been terminated, so there is nothing to do.
                        }
                        catch (Win32Exception)
                        {
                            // Got some errors for termination using the closing of client - this is not a big deal,
                            // so we ignore it. Maybe we want something like WaitForExit(TimeSpan) after kill in the future.
                        }
                    }

                    if (_meterLogTimer != null)
                    {
                        _meterLogTimer.Dispose();
                        _meterLogTimer = null;
                    }
                }
                _disposed = true;
            }
        }
        #endregion

        #region ILantavoAccountingLogManager

        //please keep these members declared with "access modifier interfaceName.memberName" format, otherwise it happens that
        //FXCop raises wrong warnings for such cases.
        string ILantavoAccountingLogManager.WorkingDirectory
        {
            // Explicit implementation that exposes the base WorkingDirectory, which Initialize
            // sets.
            get { return base.WorkingDirectory; }
        }
        void ILantavoAccountingLogManager.DoScanAccounting(LantavoJobItem jobItem)
        {
            // Forwards to the base scan accounting, the same call the job-removal handler makes
            // for scan and send jobs.
            base.DoScanAccounting(jobItem);
        }
        #endregion
    }
}
