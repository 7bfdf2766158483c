/*
 * Keeps track of the one installed host printer and of the printer definitions found in the static
 * printer directory, and persists both as XML. Initialize must run first: it prepares the printer
 * and static directories, loads the definitions under a reader-writer lock, reads the saved
 * installed printers, picks the first as host printer, upgrades it if its definition version
 * differs, and loads the stored host counter. After that, print service logon and logoff events
 * assign the host printer to a print service and toggle its availability. State updates from
 * clients are merged into the host printer, checked against the stored counter, and announced
 * through TargetChanged and the session manager's change broadcasts. Package installs copy
 * definition folders into the static directory, merge media through MediaManager, and reload the
 * definitions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml.Serialization;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;

using Ninject;


namespace De.Lantavo.Server.Logic
{
    /// <summary>
    /// Singleton, manages LANTAVO targets (installed printer, media).
    /// </summary>
    public sealed class LantavoTargetManager : ILantavoTargetManager, ILantavoTargetProvider, IDisposable
    {
        #region Constants

        /// <summary>
        /// Reserved ID that AddTarget never hands out to a new printer. It is public, so other code
        /// can compare IDs against it.
        /// </summary>
        public const int MagicPrinterIdForScan = -2;
        /// <summary>
        /// Largest difference in TotalCounter, in either direction, between the stored host counter
        /// and the counter the printer reports that CheckOpenApiCounter still accepts and adopts.
        /// For example, stored 1000 against reported 1200 is accepted, while 1000 against 1201
        /// raises CounterMismatch.
        /// </summary>
        private const int _maximumCounterDelta = 200;
        /// <summary>
        /// Main counter file in the printer directory. SetupCounter reads it first, and the counter
        /// writes in CheckOpenApiCounter and ResetHostPrinterCounter target it.
        /// </summary>
        private const string _hostPrinterCounterFileName = "hostprinter.ctr";
        /// <summary>
        /// Fallback that SetupCounter reads when the main counter file is missing or cannot be
        /// deserialized. It is also passed with the main path to SecureSerializeInto when an
        /// accepted counter is persisted.
        /// </summary>
        private const string _hostPrinterBackupCounterFileName = "hostprinter_bck.ctr";
        /// <summary>
        /// Name of the media slot file that LoadMediaSlotsAndAddToPrinter reads from the static
        /// printer directory, not from the printer directory.
        /// </summary>
        public const string MediaSlotFileName = "MediaTypeSlots.XML";

        #endregion

        #region Variables

        private readonly ILantavoSessionManager _sessionManager;

        private readonly ILantavoPrintServiceManager _printServiceManager;

        private readonly ILantavoCallbackManager<ILantavoServiceCallback> _callbackManager;

        private readonly LantavoServerSetting _serverSetting;

        private readonly LantavoServerType _serverType;

        private readonly ILantavoSettingManager _settingManager;

        /// <summary>
        /// Only UpdateTarget takes this lock, while it swaps the host printer object and saves it.
        /// </summary>
        private readonly object _hostPrinterLock = new object();

        /// <summary>
        /// Printer definitions loaded from the subfolders of the static printer directory.
        /// GetAllAvailablePrinters and the reload in AddOrUpdateAvailablePrinter fill it under the
        /// write lock, and AvailablePrinterInfos hands out copies of it.
        /// </summary>
        private readonly List<LantavoPrinterInfo> _availablePrinterInfos = new List<LantavoPrinterInfo>();

        /// <summary>
        /// Set by Initialize once the directory exists. It holds one "&lt;Id&gt;.XML" file per
        /// installed printer, the two counter files and the counter reset trace files.
        /// </summary>
        private string _printerDirectory = string.Empty;

        /// <summary>
        /// Readers take a snapshot in AvailablePrinterInfos. Writers are GetAllAvailablePrinters
        /// and the reload after a package install.
        /// </summary>
        private readonly ReaderWriterLockSlim _availablePrintersReaderWriterLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Serialises writes of _hostPrinterCounter to the counter file between CheckOpenApiCounter
        /// and ResetHostPrinterCounter.
        /// </summary>
        private readonly object _counterFileLock = new object();

        /// <summary>
        /// Controller-side counter compared with the counter the printer reports. SetupCounter
        /// leaves it non-null, so the later code uses it without a null check.
        /// </summary>
        private LantavoOpenApiCounters _hostPrinterCounter;

        /// <summary>
        /// Built from _printerDirectory in SetupCounter. It and the backup path below are null
        /// until Initialize has reached that step.
        /// </summary>
        private string _counterFile;

        private string _backupCounterFile;

        private readonly ILantavoProviders _providers;

        /// <summary>
        /// Backing field of HostPrinter. UpdateTarget and the host upgrade in
        /// AddOrUpdateAvailablePrinter assign it directly, which skips the setter's events, so they
        /// raise TargetChanged themselves.
        /// </summary>
        private LantavoInstalledPrinter _hostPrinter;

        /// <summary>
        /// Set once by Dispose. Most public members check it and then throw
        /// ObjectDisposedException.
        /// </summary>
        private bool _disposed;

        #endregion

        #region Constructor

        /// <summary>
        /// Rejects any null dependency with ArgumentNullException and caches the server setting and
        /// server type. The history queue handler is attached here, before Initialize, so it can
        /// fire while no host printer exists yet; that is why the handler checks HostPrinter for
        /// null.
        /// </summary>
        [Inject]
        public LantavoTargetManager(ILantavoSessionManager sessionManager,
                                 ILantavoPrintServiceManager printServiceManager,
                                 ILantavoCallbackManager<ILantavoServiceCallback> callbackManager,
                                 ILantavoSettingManager settingManager,
                                 ILantavoProviders providers)
        {
            _sessionManager = sessionManager ?? throw new ArgumentNullException(nameof(sessionManager));
            _printServiceManager = printServiceManager ?? throw new ArgumentNullException(nameof(printServiceManager));
            _callbackManager = callbackManager ?? throw new ArgumentNullException(nameof(callbackManager));
            _settingManager = settingManager ?? throw new ArgumentNullException(nameof(settingManager));
            _providers = providers ?? throw new ArgumentNullException(nameof(providers));

            _serverSetting = settingManager.ServerSetting;
            _serverType = settingManager.ServerType;
            _serverSetting.SystemSetting.HistoryQueueSetting.PropertyChanged += HistoryQueueSetting_PropertyChanged;
        }

        #endregion

        #region Interface ILantavoTargetManager

        #region Properties

        /// <summary>
        /// Set by Initialize only after the directory has been created and found to exist. It stays
        /// null before that.
        /// </summary>
        public string StaticPrinterDirectory { get; private set; }

        public LantavoInstalledPrinter HostPrinter
        {
            get => _hostPrinter;
            // Acts only when the reference changes, so assigning the same object again raises
            // nothing. A cleared host printer is reported with ID -1. TargetChanged with Clone is
            // raised before HostPrinterChanged, so handlers of either see the new value already
            // stored.
            private set
            {
                if (_hostPrinter != value)
                {
                    _hostPrinter = value;
                    long id = _hostPrinter?.Id ?? -1;        
                    OnTargetChanged(new LantavoTargetChangedEventArgs(id, LantavoTargetChangeTypes.Clone));
                    OnHostPrinterChanged();
                }
            }
        }

        public IEnumerable<LantavoPrinterInfo> AvailablePrinterInfos
        {
            // Builds the copy while the read lock is held, so the caller enumerates a snapshot
            // that later adds or removes under the write lock do not touch.
            get
            {
                _availablePrintersReaderWriterLock.EnterReadLock();
                try
                {
                    var list = new List<LantavoPrinterInfo>();
                    list.AddRange(_availablePrinterInfos);
                    return list;
                }
                finally
                {
                    _availablePrintersReaderWriterLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Set as the last step of Initialize. Most public members throw InvalidOperationException
        /// while it is false.
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// Set from outside rather than injected. AddTarget, the feeder media adjustment and the
        /// package install call it without a null check, so it must be assigned before those paths
        /// run.
        /// </summary>
        public ILantavoMediaManager MediaManager { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Can succeed only once; a second call after success throws InvalidOperationException.
        /// Each step depends on the ones before it, so the order below must be kept.
        /// </summary>
        public void Initialize()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonAlreadyInitialized, GetType().FullName));
            }

            // The demo copy runs before the existence check, so in offline-with-print mode the
            // check sees the freshly copied directory. A missing printer directory aborts
            // Initialize here.
            CreatePrinterDirectoryForDemoPrinter();
            if (Directory.Exists(_serverSetting.PrinterDirectory))
            {
                _printerDirectory = _serverSetting.PrinterDirectory;
            }
            else
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not a valid path", nameof(_printerDirectory)));
            }

            // The static directory is created and seeded if missing before it is checked.
            // GetAllAvailablePrinters then reads from the stored StaticPrinterDirectory property.
            CreateStaticPrinterDirectory();
            if (Directory.Exists(_serverSetting.StaticPrinterDirectory))
            {
                StaticPrinterDirectory = _serverSetting.StaticPrinterDirectory;
            }
            else
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not a valid path", nameof(StaticPrinterDirectory)));
            }

            // Definitions load before ReadTargets because UpgradePrinter compares installed
            // printers with entries of _availablePrinterInfos. SetupCounter comes after the
            // directories because it builds its file paths from _printerDirectory.
            GetAllAvailablePrinters();
            ReadTargets();
            SetupCounter();

            // Logon and logoff handlers are attached only after the host printer is known. Events
            // raised before this point are not seen by this class.
            _sessionManager.ClientLogOn += SessionManager_ClientLogOn;
            _sessionManager.ClientLogOff += SessionManager_ClientLogOff;

            _providers.TargetProvider = this;

            // Set last, so if any earlier step throws, the guard at the top does not reject a
            // later call of Initialize.
            Initialized = true;
        }

        #endregion

        #region Events

        public event EventHandler<LantavoTargetChangedEventArgs> TargetChanged;

        private void OnTargetChanged(LantavoTargetChangedEventArgs e)
        {
            TargetChanged.Raise(this, e);
        }

        public event EventHandler<LantavoAvailablePrinterChangedEventArgs> AvailablePrinterChanged;

        /// <summary>
        /// The event carries only the definitions that were just loaded, not the whole list.
        /// </summary>
        private void OnAvailablePrinterAdded(IEnumerable<LantavoPrinterInfo> newPrinterInfos)
        {
            AvailablePrinterChanged.Raise(this, new LantavoAvailablePrinterChangedEventArgs(newPrinterInfos));
        }

        public event EventHandler<EventArgs> WakeUpPrinterNeeded;

        private void OnWakeUpPrinterNeeded()
        {
            // Raised by ExecuteHostPrinterAction for a fixed set of functions, before the action
            // is forwarded to the print service manager.
            WakeUpPrinterNeeded.Raise(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> HostPrinterChanged;

        private void OnHostPrinterChanged()
        {
            HostPrinterChanged.Raise(this, EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// It is possible to have different custom resource directories defined for different printers. The single printer
        /// check must iterate over the complete printer definition list and check all directories if they exist. 
        /// </summary>
        /// <param name="newAvailablePrinter">The printer must have at least one custom resource directory.</param>
        /// <returns></returns>
        private static void CheckSubFolders(LantavoPrinterInfo newAvailablePrinter)
        {
            // The four template paths are checked in a fixed order: Bidi, resource, media, media
            // templates. An empty path means nothing was requested and is skipped. The first
            // missing directory is traced with the printer's display name and thrown as
            // DirectoryNotFoundException. AddOrUpdateAvailablePrinter lets that exception escape,
            // so nothing is copied. The paths are already absolute, because ReadAvailablePrinter
            // combined them with the definition's folder.
            if (!string.IsNullOrEmpty(newAvailablePrinter.Template.BidiPath) && !Directory.Exists(newAvailablePrinter.Template.BidiPath))
            {
                LantavoTracer.TraceError("Package does not contain Bidi path {0} requested by {1}", Path.GetFileName(newAvailablePrinter.Template.BidiPath), newAvailablePrinter.PrinterDescription.DisplayName);
                throw new DirectoryNotFoundException("Bidi path not found for.");
            }

            if (!string.IsNullOrEmpty(newAvailablePrinter.Template.ResourcePath) && !Directory.Exists(newAvailablePrinter.Template.ResourcePath))
            {
                LantavoTracer.TraceError("Package does not contain resource path {0} requested by {1}", Path.GetFileName(newAvailablePrinter.Template.ResourcePath), newAvailablePrinter.PrinterDescription.DisplayName);
                throw new DirectoryNotFoundException("Resource path not found for.");
            }

            if (!string.IsNullOrEmpty(newAvailablePrinter.Template.MediaPath) && !Directory.Exists(newAvailablePrinter.Template.MediaPath))
            {
                LantavoTracer.TraceError("Package does not contain media path {0} requested by {1}", Path.GetFileName(newAvailablePrinter.Template.MediaPath), newAvailablePrinter.PrinterDescription.DisplayName);
                throw new DirectoryNotFoundException("Media path not found for.");
            }

            if (!string.IsNullOrEmpty(newAvailablePrinter.Template.MediaTemplatesPath) && !Directory.Exists(newAvailablePrinter.Template.MediaTemplatesPath))
            {
                LantavoTracer.TraceError("Package does not contain media template path {0} requested by {1}", Path.GetFileName(newAvailablePrinter.Template.MediaTemplatesPath), newAvailablePrinter.PrinterDescription.DisplayName);
                throw new DirectoryNotFoundException("Media template path not found for.");
            }
        }

        /// <summary>
        /// Uses a three-step fallback: main file, then backup file, then empty counters. Only
        /// SerializationException is caught, so any other failure while reading, such as an IO
        /// error, escapes from Initialize.
        /// </summary>
        private void SetupCounter()
        {
            _counterFile = Path.Combine(_printerDirectory, _hostPrinterCounterFileName);
            _backupCounterFile = Path.Combine(_printerDirectory, _hostPrinterBackupCounterFileName);
            if (File.Exists(_counterFile))
            {
                try
                {
                    _hostPrinterCounter = LantavoXmlManager.DeserializeFrom<LantavoOpenApiCounters>(_counterFile);
                    LantavoTracer.TraceInfo("Successfully deserialized the counter from {0}. Total counter is {1}.", _counterFile, _hostPrinterCounter.TotalCounter);
                }
                catch (SerializationException e)
                {
                    LantavoTracer.TraceExceptionMessageAndType(e);
                    _hostPrinterCounter = null;
                }
            }
            // Runs when the main file is missing or failed to deserialize, because the catch above
            // leaves the counter null.
            if (_hostPrinterCounter == null && File.Exists(_backupCounterFile))
            {
                try
                {
                    _hostPrinterCounter = LantavoXmlManager.DeserializeFrom<LantavoOpenApiCounters>(_backupCounterFile);
                    LantavoTracer.TraceWarning("Successfully deserialized the backup counter from {0}. Total counter is {1}.", _backupCounterFile, _hostPrinterCounter.TotalCounter);
                }
                catch (SerializationException e)
                {
                    LantavoTracer.TraceExceptionMessageAndType(e);
                    _hostPrinterCounter = null;
                }
            }
            // Starting with fresh counters means the first CheckOpenApiCounter compares the
            // printer's counter against these values rather than against any earlier run.
            if (_hostPrinterCounter == null)
            {
                _hostPrinterCounter = new LantavoOpenApiCounters();
                LantavoTracer.TraceWarning("Both {0} or the backup {1} could not be found or contain no valid values. Starting with empty counters instead.", _counterFile, _backupCounterFile);
            }
        }

        /// <summary>
        /// Only installed printers are written. Other target kinds pass through without effect.
        /// </summary>
        private void SaveTarget(ILantavoTarget target)
        {
            var printer = target as LantavoInstalledPrinter;
            if (printer != null)
            {
                // Example: a printer with Id 42 is written to "42.XML" in the printer directory.
                // The invariant culture keeps the number free of culture formatting, so
                // ReadTargets finds the same name on the next start.
                string targetFile = Path.Combine(_printerDirectory, printer.Id.ToString(CultureInfo.InvariantCulture) + ".XML");
                try
                {
                    LantavoXmlManager.SerializeInto(targetFile, printer);
                    LantavoTracer.TraceInfo("Successfully serialized target {0} to {1}.", printer.DisplayName, targetFile);
                }
                catch (SerializationException e)
                {
                    // A failed save is only traced, and the caller is not told. Exception types
                    // other than SerializationException reach the caller.
                    LantavoTracer.TraceWarning("The target {0} could not be saved to {1}.", printer.DisplayName, targetFile);
                    LantavoTracer.TraceException(e);
                }
            }
        }

        /// <summary>
        /// Chooses the merge mode from the client type. A PrintService flag selects Reset; no
        /// client type, or any of Simulator, Configuration or WebApi, selects InternalWithoutPlus;
        /// every other type selects InternalWithPlus. The first test wins, so
        /// PrintService|Simulator still yields Reset.
        /// </summary>
        private void MergePrinterStateInfos(LantavoInstalledPrinter installedPrinter, LantavoPrinterStateInfo printerStateInfo, LantavoClientTypes? clientType)
        {
            LantavoUpdateMode updateMode;
            if (clientType.HasValue && clientType.Value.HasFlag(LantavoClientTypes.PrintService))
            {
                updateMode = LantavoUpdateMode.Reset;
            }
            else if (!clientType.HasValue || clientType.Value.HasAny(LantavoClientTypes.Simulator | LantavoClientTypes.Configuration | LantavoClientTypes.WebApi))
            {
                updateMode = LantavoUpdateMode.InternalWithoutPlus;
            }
            else
            {
                updateMode = LantavoUpdateMode.InternalWithPlus;
            }

            // Must run before Merge because it compares the printer's current media type with the
            // incoming one. After the merge both would be equal and no feeder would be adjusted.
            AdjustMediaIdForFeedersWithChangedMediaType(installedPrinter, printerStateInfo, updateMode);

            installedPrinter.PrinterStateInfo.Merge(printerStateInfo, updateMode);
            // Every state merge re-evaluates the counter, so a new machine counter from any client
            // immediately sets or clears CounterMismatch.
            CheckOpenApiCounter();
        }

        private void CheckOpenApiCounter()
        {
            if (_hostPrinter == null)
            {
                return;
            }
            // The check is skipped entirely when the printer state has no OpenApi part or that
            // part has no counter.
            var machineCounter = _hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi?.Counter;
            if (machineCounter == null)
            {
                return;
            }
            // There are three outcomes. Example with a stored total of 1000: a reported counter
            // equal in value clears the flag; a reported total of 1150 (difference 150, at most
            // 200) clears the flag and adopts the machine values; a reported total of 1300
            // (difference 300) raises CounterMismatch and keeps the stored values.
            if (_hostPrinterCounter.ValueEquals(machineCounter))
            {
                _hostPrinter.PrinterStateInfo.State.Errors &= ~LantavoPrinterErrors.CounterMismatch;
            }
            else if (Math.Abs(_hostPrinterCounter.TotalCounter - machineCounter.TotalCounter) <= _maximumCounterDelta)
            {
                _hostPrinter.PrinterStateInfo.State.Errors &= ~LantavoPrinterErrors.CounterMismatch;
                // Adopting the machine's values means the next report with the same values takes
                // the equality branch. The main and backup paths are both handed to
                // SecureSerializeInto.
                _hostPrinterCounter.Merge(machineCounter, LantavoUpdateMode.Reset);
                lock (_counterFileLock)
                {
                    try
                    {
                        LantavoXmlManager.SecureSerializeInto(_counterFile, _backupCounterFile, _hostPrinterCounter);
                        LantavoTracer.TraceInfo("Successfully persisted the new counter information (Total: {0}).", _hostPrinterCounter.TotalCounter);
                    }
                    catch (SerializationException serializationException)
                    {
                        LantavoTracer.TraceError("Error while persisting the counter information to {0}. Error: {1}.", _counterFile, serializationException.Message);
                    }
                }
            }
            else
            {
                // The stored counter is left untouched, so the flag stays set on every following
                // merge until the counters come back within the delta or ResetHostPrinterCounter
                // is called.
                _hostPrinter.PrinterStateInfo.State.Errors |= LantavoPrinterErrors.CounterMismatch;
                LantavoTracer.TraceWarning("Raised counter mismatch, because host counter is set to {0}, while machine counter is set to {1}.", _hostPrinterCounter.TotalCounter, machineCounter.TotalCounter);
            }
        }

        /// <summary>
        /// Walks the printer's current feeders and looks up the incoming feeder with the same
        /// Index. The media ID of a current feeder is recomputed from the printer's media subsets
        /// only when three things hold: its media type was last set with the same update mode the
        /// client uses now, the incoming media type differs, and its media ID was set internally
        /// without plus.
        /// </summary>
        private void AdjustMediaIdForFeedersWithChangedMediaType(LantavoInstalledPrinter installedPrinter, LantavoPrinterStateInfo printerStateInfo, LantavoUpdateMode clientUpdateMode)
        {
            foreach (var feeder in installedPrinter.PrinterStateInfo.Feeders)
            {
                // SingleOrDefault throws InvalidOperationException if the incoming state holds two
                // feeders with the same index. A feeder that is missing from the incoming state is
                // only traced.
                var feederNew = printerStateInfo.Feeders.SingleOrDefault(x => x.Index == feeder.Index);
                if (feederNew == null)
                {
                    LantavoTracer.TraceWarning("There is no feeder with the index '{0}'.", feeder.Index);
                }
                else if (feeder.LoadedMedia.MediaTypeBidi.UpdateMode == clientUpdateMode &&
                    !feeder.LoadedMedia.MediaTypeBidi.ValueEquals(feederNew.LoadedMedia.MediaTypeBidi) &&
                    feeder.LoadedMedia.MediaIdBidi.UpdateMode == LantavoUpdateMode.InternalWithoutPlus)
                {
                    feeder.LoadedMedia.AdjustMediaId(MediaManager.GetMediaInfoSubsetsByTargetId(installedPrinter.Id));
                }
            }
        }

        /// <summary>
        /// Rebuilds the host printer from the saved printer files. Each one is deserialized, its
        /// transient state is reset, it is upgraded against the loaded definitions if needed, and
        /// the first one becomes host printer.
        /// </summary>
        private void ReadTargets()
        {
            var targets = new List<ILantavoTarget>();
            foreach (var file in _printerDirectory.EnumerateFiles("XML").ToArray())
            {
                if (File.Exists(file))
                {
                    try
                    {
                        var printer = LantavoXmlManager.DeserializeFrom<LantavoInstalledPrinter>(file);
                        // A printer read from disk starts outside configuration mode, regardless
                        // of the saved value.
                        printer.IsInConfiguration = false;

                        //Since no PrintService is connected yet (step before OnClientLogon), make sure that the
                        //PrintServiceInfo reports the printer as unavailable. If this is not done here, the
                        //printer may stay unavailable in all following state infos.
                        printer.PrinterStateInfo.State.Activities = LantavoPrinterActivities.PrintServiceDown;
                        //Make sure that all other conditions that are only set from the PrintService are cleared.
                        printer.PrinterStateInfo.State.Warnings = 0;
                        printer.PrinterStateInfo.State.Errors = 0;

                        // Only successfully deserialized printers are kept. A
                        // SerializationException is traced and the file is skipped; other
                        // exceptions escape from Initialize.
                        targets.Add(printer);
                    }
                    catch (SerializationException se)
                    {
                        LantavoTracer.TraceExceptionMessageAndType(se, "An error occurred during deserialization of installed printers.");
                        continue;
                    }
                }
            }

            //Upgrade printer 
            foreach (var target in targets.ToList())
            {
                var printer = target as LantavoInstalledPrinter;
                if (printer != null)
                {
                    var upgradedPrinter = UpgradePrinter(printer);
                    if (upgradedPrinter != null)
                    {
                        // Replacing in place keeps the list order, so the host selection below
                        // sees the upgraded object. Saving it means the next start reads the
                        // upgraded version and does not upgrade again.
                        targets[targets.IndexOf(printer)] = upgradedPrinter;
                        SaveTarget(upgradedPrinter);
                    }
                }
            }

            // set all printers as unavailable
            targets.ForEach(target => target.IsAvailable = false);

            var printers = targets.OfType<LantavoInstalledPrinter>().ToList();

            // Only the first printer becomes host printer. The others get their content reset
            // below, but they live only in this local list and are not kept after the method
            // returns.
            if (printers.Count > 1)
            {
                LantavoTracer.TraceError("More than one printer installed! (count={0}) First one will be used.", printers.Count);
            }
            var hostPrinter = printers.FirstOrDefault(x => x != null);

            printers.ForEach(printer =>
            {
                // except host printer reset content
                if (printer != hostPrinter)
                {
                    printer.PrinterStateInfo.ResetContent(LantavoUpdateMode.Reset);
                }
            });

            if (hostPrinter != null)
            {
                LantavoTracer.TraceInfo("Host printer found: '{1}', ID={0}.", hostPrinter.Id, hostPrinter.DisplayName);
                InitializeHostPrinter(hostPrinter);
                hostPrinter.DisplayName = _settingManager.NetworkSetting.HostName;
            }
            else
            {
                LantavoTracer.TraceWarning("Host printer not found.");
            }
        }

        /// <summary>
        /// A null argument never replaces an existing host printer, while a non-null argument
        /// always replaces it. Display name, media slots and secure file shredding are set before
        /// the HostPrinter assignment, so the events raised by the setter see the finished printer.
        /// </summary>
        private void InitializeHostPrinter(LantavoInstalledPrinter newHostPrinter)
        {
            if (HostPrinter == null || newHostPrinter != null)
            {
                if (newHostPrinter != null)
                {
                    //DisplayName shall always be the hostname.
                    newHostPrinter.DisplayName = _settingManager.NetworkSetting.HostName;

                    if (newHostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi != null)
                    {
                        // Media slots and secure file shredding are applied only to printers whose
                        // state has an OpenApi part.
                        LoadMediaSlotsAndAddToPrinter(newHostPrinter);
                        newHostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Setting.SecureFileShredding = _settingManager.ServerSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding;
                        LantavoTracer.TraceInfo("HostManager: Set Secure File Shredding of host printer to {0}", _settingManager.ServerSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding);
                    }
                }
                HostPrinter = newHostPrinter;
            }
        }

        /// <summary>
        /// In offline-with-print mode, this wipes the printer directory on every start and replaces
        /// it with the DemoPrinter folder next to the application, so installed printers and
        /// counters from earlier runs are removed. Only IOException is caught. If the copy fails,
        /// the directory may be missing, and the check in Initialize then throws. In other modes,
        /// the method only warns when a DemoPrinter folder exists.
        /// </summary>
        private void CreatePrinterDirectoryForDemoPrinter()
        {
            string destinationFolder = _serverSetting.PrinterDirectory;
            string sourceFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DemoPrinter");
            var sourceFolderInfo = new DirectoryInfo(sourceFolder);
            if (_serverType.IsOfflineWithPrint())
            {
                if (sourceFolderInfo.Exists)
                {
                    try
                    {
                        LantavoTracer.TraceInfo("Initial copy of demo printer from '{0}' to '{1}'.", sourceFolder, destinationFolder);
                        if (Directory.Exists(destinationFolder))
                        {
                            // Recursive delete, so every file in the printer directory, including
                            // counter and trace files, is removed before the copy.
                            Directory.Delete(destinationFolder, true);
                            LantavoTracer.TraceInfo("Successfully deleted old printer data.");
                        }

                        LantavoNewTools.CheckOrCreateDirectory(destinationFolder);
                        sourceFolderInfo.Copy(destinationFolder, true, true);
                        LantavoTracer.TraceInfo("Successfully copied the demo printer data.");
                    }
                    catch (IOException e)
                    {
                        LantavoTracer.TraceError("Could not copy data over from '{0}' to '{1}': {2}", sourceFolder, destinationFolder, e.MessageAndType());
                    }
                }
                else
                {
                    LantavoTracer.TraceError("The demo printer directory '{0}' does not exist although server type is {1}.", sourceFolder, _serverType);
                }
            }
            else
            {
                if (sourceFolderInfo.Exists)
                {
                    LantavoTracer.TraceWarning("The demo printer directory '{0}' exists although server type is {1} but not {2}.", sourceFolder, _serverType, LantavoServerType.OnlineWithPrint);
                }
            }
        }

        /// <summary>
        /// Seeds the static directory only when it does not exist yet. An existing directory is
        /// never overwritten here, so installed definition packages survive restarts. The directory
        /// is created before the copy, so it exists even when the StaticPrinter source folder is
        /// missing, and the check in Initialize passes.
        /// </summary>
        private void CreateStaticPrinterDirectory()
        {
            string destinationFolder = _serverSetting.StaticPrinterDirectory;
            if (!Directory.Exists(destinationFolder))
            {
                LantavoNewTools.CheckOrCreateDirectory(destinationFolder);

                string sourceFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StaticPrinter");
                try
                {
                    var sourceFolderInfo = new DirectoryInfo(sourceFolder);
                    LantavoTracer.TraceInfo("Initial copy of static printer from '{0}' to '{1}'.", sourceFolder, destinationFolder);
                    if (sourceFolderInfo.Exists)
                    {
                        sourceFolderInfo.Copy(destinationFolder, true, true);
                        LantavoTracer.TraceInfo("Successfully copied the static printer data.");
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("The static printer source path '{0}' does not exist.", sourceFolder);
                    }
                }
                catch (IOException e)
                {
                    LantavoTracer.TraceError("Could not copy data over from '{0}' to '{1}': {2}", sourceFolder, destinationFolder, e.MessageAndType());
                }
            }
        }

        /// <summary>
        /// Builds one serializer for all files, with the OpenApi-specific state type registered as
        /// an extra type so that part of a definition can be deserialized. Only the top-level
        /// subdirectories are scanned; files lying directly in the static directory, such as the
        /// media slot file, are not loaded as definitions.
        /// </summary>
        private void GetAllAvailablePrinters()
        {
            Type[] extraTypes = { typeof(LantavoPrinterStatePrinterSpecificOpenApi) };
            var serializer = new XmlSerializer(typeof(LantavoPrinterInfo), extraTypes);

            _availablePrintersReaderWriterLock.EnterWriteLock();
            try
            {
                // Clearing and reloading under one write lock means readers never see a
                // half-filled list.
                _availablePrinterInfos.Clear();
                foreach (string directory in Directory.GetDirectories(StaticPrinterDirectory, "*.*", SearchOption.TopDirectoryOnly))
                {
                    _availablePrinterInfos.AddRange(LoadAvailablePrinterFromDirectory(directory, serializer));
                }
            }
            finally
            {
                _availablePrintersReaderWriterLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Files that ReadAvailablePrinter rejects come back as null and are dropped. The method is
        /// static and takes the serializer as a parameter, so package installs can reuse it with
        /// the caller's serializer.
        /// </summary>
        private static IEnumerable<LantavoPrinterInfo> LoadAvailablePrinterFromDirectory(string directory, XmlSerializer serializer)
        {
            var availablePrinters = new List<LantavoPrinterInfo>();
            foreach (var file in directory.EnumerateFiles("xml").ToArray())
            {
                var availablePrinter = ReadAvailablePrinter(file, serializer);
                if (availablePrinter != null)
                {
                    availablePrinters.Add(availablePrinter);
                }
            }
            return availablePrinters;
        }

        /// <summary>
        /// Reads one printer definition and turns its template paths into absolute paths, using the
        /// definition file's folder as the base. A rejected or invalid file yields null.
        /// </summary>
        private static LantavoPrinterInfo ReadAvailablePrinter(string file, XmlSerializer serializer)
        {
            LantavoPrinterInfo availablePrinter = null;
            try
            {
                string folder = Path.GetDirectoryName(file);
                // A file without a header, or without a reader module name, passes through the
                // null-conditional chain as empty and is read normally. Only files that name a
                // reader module are refused.
                if (string.IsNullOrEmpty(file.GetXmlHeader()?.ReaderModule?.Name))
                {
                    availablePrinter = LantavoXmlManager.XmlToEntity<LantavoPrinterInfo>(file, serializer);
                }
                else
                {
                    LantavoTracer.TraceError("Reader modules are no longer supported! Not reading file {0}.", file);
                }

                if (availablePrinter != null)
                {
                    //Creates relative paths absolute
                    var template = availablePrinter.Template;
                    if (template != null)
                    {
                        // Example: for ".../Static/Foo/a.xml" with MediaPath "Media", BasePath
                        // becomes ".../Static/Foo" and MediaPath ".../Static/Foo/Media". If a
                        // stored path is already rooted, Path.Combine returns it unchanged.
                        template.BasePath = folder;
                        // MediaPath is combined without an empty check. An empty value yields the
                        // folder itself, and a null value makes Path.Combine throw
                        // ArgumentNullException, which the catch below turns into a rejected
                        // definition.
                        template.MediaPath = Path.Combine(folder, template.MediaPath);
                        if (!string.IsNullOrEmpty(template.BidiPath))
                        {
                            template.BidiPath = Path.Combine(folder, template.BidiPath);
                        }
                        else
                        {
                            // Normalises a null Bidi path to empty, so later checks treat both
                            // cases alike.
                            template.BidiPath = string.Empty;
                        }
                        if (!string.IsNullOrEmpty(template.ResourcePath))
                        {
                            template.ResourcePath = Path.Combine(folder, template.ResourcePath);
                        }
                        if (!string.IsNullOrEmpty(template.MediaTemplatesPath))
                        {
                            template.MediaTemplatesPath = Path.Combine(folder, template.MediaTemplatesPath);
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("Missing Template-object for available printer ({0})", availablePrinter);
                    }

                    // reset the content of the loaded available printer because must not come from the xml
                    availablePrinter.PrinterStateInfo.ResetContent(LantavoUpdateMode.Reset);
                }
            }
            catch (SerializationException)
            {
                LantavoTracer.TraceInfo(LantavoCommonResource.PrinterInfoXmlNotValid, file);
                availablePrinter = null;
            }
            catch (ArgumentNullException)
            {
                LantavoTracer.TraceInfo(LantavoCommonResource.PrinterInfoXmlNotValid, file);
                availablePrinter = null;
            }
            return availablePrinter;
        }

        /// <summary>
        /// Only the host printer can be the target. Its ID must match, because the availability
        /// check reads the target found here.
        /// </summary>
        private void UpdateTargetAvailability(bool available, long targetId, bool notifyOtherClients)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            ILantavoTarget target = null;
            try
            {
                target = HostPrinter?.Id == targetId ? HostPrinter : (ILantavoTarget) null;
            }
            catch (InvalidOperationException e)
            {
                LantavoTracer.TraceExceptionMessageAndType(e, "The target with ID '{0} could not be found.", targetId);
                throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("There is no installed target for the ID '{0}'.", targetId), nameof(targetId));
            }

            // Acts only on an actual change, so repeated calls with the same value raise no event
            // and send no broadcast.
            if (target.IsAvailable != available)
            {
                target.IsAvailable = available;
                // Logoff passes false because it broadcasts InstalledTargets itself right after
                // this call.
                if (notifyOtherClients)
                {
                    _sessionManager.AddChangeInfoToAllClients(LantavoChanges.InstalledPrinter);
                }
                OnTargetChanged(new LantavoTargetChangedEventArgs(targetId, LantavoTargetChangeTypes.Availability));
            }
        }

        /// <summary>
        /// Always assigns a non-null slot set. An invalid file, or a file that fails to
        /// deserialize, falls back to EmptyValidInstance; other exceptions escape to the caller.
        /// </summary>
        private void LoadMediaSlotsAndAddToPrinter(LantavoInstalledPrinter hostPrinter)
        {
            LantavoMediaTypeSlots mediaSlots;
            try
            {
                mediaSlots = LantavoXmlManager.XmlToEntity<LantavoMediaTypeSlots>(Path.Combine(StaticPrinterDirectory, MediaSlotFileName), new XmlSerializer(typeof(LantavoMediaTypeSlots)));
                if (!mediaSlots.IsValid())
                {
                    LantavoTracer.TraceError("Media slot XML is not valid");
                    mediaSlots = null;
                }
            }
            catch (SerializationException se)
            {
                LantavoTracer.TraceExceptionMessageAndType(se);
                mediaSlots = null;
            }
            if (mediaSlots == null)
            {
                mediaSlots = LantavoMediaTypeSlots.EmptyValidInstance();
            }
            hostPrinter.MediaTypeSlots = mediaSlots;
        }

        /// <summary>
        /// Returns null when nothing needs doing: either no definition has the same template ID, or
        /// both versions are equal. Any version difference leads to a rebuild, whether higher or
        /// lower. For example, installed 1.0 against definition 1.1 is rebuilt, and so is installed
        /// 1.1 against definition 1.0.
        /// </summary>
        private LantavoInstalledPrinter UpgradePrinter(LantavoInstalledPrinter source)
        {
            LantavoInstalledPrinter upgradedPrinter = null;

            // Takes the first definition whose template ID matches. Only the template ID is
            // compared, not the model or the vendor.
            LantavoPrinterInfo sourcePrinterInfo = _availablePrinterInfos.FirstOrDefault(x => (x.Template.Id == source.Template.Id));

            if (sourcePrinterInfo != null)
            {
                Version installedVersion = new Version(source.LantavoHeader.XmlFile.Version);
                Version newVersion = new Version(sourcePrinterInfo.LantavoHeader.XmlFile.Version);

                if (!installedVersion.Equals(newVersion))
                {
                    // The new printer is built from the definition and then receives the identity
                    // and user settings of the old one. The kept Id makes SaveTarget overwrite the
                    // same "<Id>.XML" file.
                    upgradedPrinter = sourcePrinterInfo.ToInstalledPrinter();
                    upgradedPrinter.DisplayName = source.DisplayName;
                    upgradedPrinter.Id = source.Id;
                    upgradedPrinter.IsPaused = source.IsPaused;
                    upgradedPrinter.PrintServiceId = source.PrintServiceId;
                    upgradedPrinter.DefaultColorMediaId = source.DefaultColorMediaId;
                    upgradedPrinter.DefaultMonoMediaId = source.DefaultMonoMediaId;
                    upgradedPrinter.Placement.Merge(source.Placement);
                    upgradedPrinter.ExitTrayConfiguration.Merge(source.ExitTrayConfiguration);
                    upgradedPrinter.MediaTypeSlots = source.MediaTypeSlots; // Same structure (even with newer firmware versions)
                    upgradedPrinter.Template.BasePath = source.Template.BasePath;
                    upgradedPrinter.Template.BidiPath = source.Template.BidiPath;
                    upgradedPrinter.Template.ResourcePath = source.Template.ResourcePath;
                    upgradedPrinter.Template.MediaTemplatesPath = source.Template.MediaTemplatesPath;
                    upgradedPrinter.Connections.UpdateFrom(source.Connections);
                    // Merging the old state with InternalWithoutPlus carries over the live state
                    // into the rebuilt printer.
                    upgradedPrinter.PrinterStateInfo.Merge(source.PrinterStateInfo, LantavoUpdateMode.InternalWithoutPlus);

                    LantavoTracer.TraceInfo("Upgraded printer {0} (Template ID {1}) from version {2} to {3}", source.DisplayName, source.Template.Id, installedVersion, newVersion);
                }
                else
                {
                    LantavoTracer.TraceInfo("No installed printer update needed for {0}, both at version {1}", source.DisplayName, installedVersion);
                }
            }
            else
            {
                LantavoTracer.TraceError("Cannot find source for installed printer {0} (Template ID {1})", source.DisplayName, source.Template.Id);
            }
            
            return upgradedPrinter;
        }

        /// <summary>
        /// Assigns a new ID, makes the target the host printer, saves it, assigns a print service,
        /// and broadcasts the change. Returns the assigned ID.
        /// </summary>
        private long AddTarget(ILantavoTarget target)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            // The ID comes from the current clock ticks. If it matches the current host printer's
            // ID or the reserved ID, the loop reads the clock again until a different value comes
            // up.
            long id = DateTime.Now.Ticks;

            while (id == HostPrinter?.Id || id == MagicPrinterIdForScan)
            {
                LantavoTracer.TraceWarning("Duplicate ID '{0}' was generated for new printer. Try generating another one.", id);
                id = DateTime.Now.Ticks;
            }

            var targetPrinter = target as LantavoInstalledPrinter;
            if (targetPrinter != null)
            {
                targetPrinter.Id = id;

                // The first media subset of the template's media group becomes both the default
                // color and the default mono media. If the group has no subset, the template's
                // defaults stay as they are.
                var mediaInfoSubset = MediaManager.GetMediaInfoSubsetsByMediaGroupId(targetPrinter.Template.MediaGroupId).FirstOrDefault();
                if (mediaInfoSubset != null)
                {
                    targetPrinter.DefaultColorMediaId = mediaInfoSubset.Identifier.MediaId;
                    targetPrinter.DefaultMonoMediaId = mediaInfoSubset.Identifier.MediaId;
                }
            }
            else
            {
                LantavoTracer.TraceWarning("{0} is not of type LantavoInstalledPrinter.", target?.DisplayName);
            }

            // The order is: become host printer (which raises the setter's events), save as
            // "<Id>.XML", then assign a print service. The print service manager therefore sees a
            // printer that is already stored.
            if (targetPrinter != null)
            {
                InitializeHostPrinter(targetPrinter);
                SaveTarget(targetPrinter);
                _printServiceManager.AssignPrintServiceToPrinter(targetPrinter);
            }


            // The notification and broadcast run for any non-null target, including targets that
            // are not installed printers and were not stored.
            OnTargetChanged(new LantavoTargetChangedEventArgs(target.Id, LantavoTargetChangeTypes.Add));
            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.InstalledTargets);

            return target.Id;
        }

        /// <summary>
        /// Example: old "2.1" and new "2.0" gives true. Equal versions give false, so reinstalling
        /// the same version counts as an update. The Version constructor throws on strings that are
        /// not valid version numbers.
        /// </summary>
        private static bool IsDowngradeVersion(string oldNumber, string newNumber)
        {
            var version = new Version(newNumber);
            return version.CompareTo(new Version(oldNumber)) < 0;
        }

        /// <summary>
        /// Copies the whole source folder into a subfolder of the static directory, named after the
        /// first file without its extension; for example, files "a.xml" and "b.xml" go to
        /// ".../Static/a". Which file comes first depends on the order in which Directory.GetFiles
        /// returns them.
        /// </summary>
        private string AddOrUpdateAvailablePrinterInstall(string sourceFolder, string firstSourceFile)
        {
            string destinationFolder = Path.Combine(StaticPrinterDirectory, firstSourceFile);

            try
            {
                new DirectoryInfo(sourceFolder).Copy(destinationFolder, true, true);
            }
            catch (Exception e)
            {
                LantavoTracer.TraceError("Exception while copying printer definition files: {0}", e.MessageAndType());
                try
                {
                    Directory.Delete(destinationFolder, true);
                }
                catch
                {
                    //ignored
                }

                destinationFolder = string.Empty;
            }

            return destinationFolder;
        }

        /// <summary>
        /// Finds installed definitions that share a template ID with the package and that the
        /// package does not downgrade. The distinct base paths of those matches decide the outcome:
        /// none means a downgrade or an empty package, one is the folder to update, and more than
        /// one is refused. For example, package 1.2 against installed 1.3 matches nothing.
        /// </summary>
        private string AddOrUpdateAvailablePrinterUpdate(ref bool result, string[] sourceFiles, IEnumerable<LantavoPrinterInfo> newAvailablePrinters)
        {
            string destinationFolder = string.Empty;

            List<LantavoPrinterInfo> existingPrinters = _availablePrinterInfos
            .Where(x => newAvailablePrinters.Any(y => y.Template.Id == x.Template.Id &&
                     !IsDowngradeVersion(x.LantavoHeader.XmlFile.Version, y.LantavoHeader.XmlFile.Version))).ToList();

            var availablePrinterBasePaths = existingPrinters.Select(x => x.Template.BasePath).Distinct();
            string availablePrinterMediaPath = existingPrinters.FirstOrDefault()?.Template?.MediaPath;
            // Assumes at least one new definition. The caller reaches this method only when the
            // list is non-empty, and First throws on an empty sequence.
            long currentMediaGroupId = newAvailablePrinters.First().Template.MediaGroupId;
            switch (availablePrinterBasePaths.Count())
            {
                case 0:
                    LantavoTracer.TraceError("Update package is a downgrade version or is empty.");
                    break;
                case 1:
                    // The result starts as true and is ANDed with each copy outcome, so a single
                    // failed pass makes the whole update report false.
                    destinationFolder = availablePrinterBasePaths.Single();
                    // The update succeeds unless copying one of its media folders fails.
                    result = true;
                    // Runs once per distinct media folder of the package. Each pass merges that
                    // folder's media, collects the folders to copy (which also clears the
                    // destination's media template folders), and copies folders, definition files
                    // and unmerged media again.
                    foreach (var sourceMediaTemplateFolder in newAvailablePrinters.Select(x => x.Template.MediaPath).Where(x=> !string.IsNullOrEmpty(x)).Distinct())
                    {
                        var notMergedMedia = MergeMediaForPrinterPackageInstall(currentMediaGroupId, sourceMediaTemplateFolder);
                        var foldersToProcess = GetFoldersToCopyForPrinterPackageInstall(newAvailablePrinters, destinationFolder);
                        var isSuccess = CopyFilesForInstallingPrinterPackage(sourceFiles, destinationFolder, availablePrinterMediaPath, notMergedMedia, foldersToProcess);
                        LantavoTracer.TraceInfo("Updated printer definitions for {0} {1}", string.Join(", ", newAvailablePrinters.Select(x => x.PrinterDescription.DisplayName)), isSuccess ? "successfully" : "unsuccessfully");
                        result = result && isSuccess;
                    }
                    break;
                default:
                    LantavoTracer.TraceError("Update package contains too many printer definition.");
                    break;
            }

            return destinationFolder;
        }

        /// <summary>
        /// Hands every media file of the folder to MediaManager for merging into the given media
        /// group. Files rejected with ArgumentException are returned, so they can be copied as
        /// plain files into the installed media path.
        /// </summary>
        private IEnumerable<string> MergeMediaForPrinterPackageInstall(long mediaGroupId, string newMediaFolder)
        {
            List<string> notMerged = new List<string>();
            foreach (var sourceMediaFile in newMediaFolder.EnumerateFiles(".xml").ToArray())
            {
                try
                {
                    MediaManager.MergeMedia(sourceMediaFile, mediaGroupId);
                }
                catch (ArgumentException)
                {
                    //zip content has not a complete media group id.
                    notMerged.Add(sourceMediaFile);
                }
            }

            return notMerged;
        }

        /// <summary>
        /// Collects the distinct, non-empty Bidi, resource and media template source folders of the
        /// new definitions. It also clears the matching destination media template folders as a
        /// side effect.
        /// </summary>
        private static IEnumerable<string> GetFoldersToCopyForPrinterPackageInstall(IEnumerable<LantavoPrinterInfo> newAvailablePrinters, string destinationFolder)
        {
            List<string> folders = new List<string>();
            
            //Bidirectional communication folder
            folders.AddRange(newAvailablePrinters.Select(x => x.Template.BidiPath).Where(x => !string.IsNullOrEmpty(x)).Distinct());
                                
            //Resource folder
            folders.AddRange(newAvailablePrinters.Select(x => x.Template.ResourcePath).Where(x => !string.IsNullOrEmpty(x)).Distinct());

            //Media template folder, as they hold templates and actual media files
            List<string> mediaTemplateFolders = newAvailablePrinters.Select(x => x.Template.MediaTemplatesPath).Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();
            folders.AddRange(mediaTemplateFolders);
            // Clearing before the copy means media template files that are not in the new package
            // do not remain in the destination.
            ClearMediaTemplateFolders(mediaTemplateFolders, destinationFolder);

            return folders;
        }

        /// <summary>
        /// Deletes only the files directly inside each matching destination folder; subfolders are
        /// kept. Names that have an extension are treated as unexpected and skipped. Any exception,
        /// such as a missing destination folder, stops the remaining folders and is only traced.
        /// </summary>
        private static void ClearMediaTemplateFolders(IEnumerable<string> mediaTemplatesFolders, string destinationFolder)
        {

            try
            {
                foreach (var folder in mediaTemplatesFolders)
                {
                    if (string.IsNullOrEmpty(Path.GetExtension(folder)))
                    {
                        string destinationPath = Path.Combine(destinationFolder, Path.GetFileName(folder));
                        var destinationInfo = new DirectoryInfo(destinationPath);
                        
                        LantavoTracer.TraceInfo("Delete files in \"{0}\".", destinationPath);
                        
                        foreach (var media in destinationInfo.GetFiles())
                        {
                            media.Delete();
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("Unexpected folder \"{0}\"!", folder);
                    }
                }
            }
            catch (Exception e)
            {
                LantavoTracer.TraceError("Exception while clearing media-templates-folder: {0}", e.MessageAndType());
            }
        }

        /// <summary>
        /// Works in three phases: copy the source folders, copy definition files that are not older
        /// than the installed ones, then copy unmerged media files. Returns false only when an
        /// exception escapes one of the phases. The single media file copies handle their own
        /// errors.
        /// </summary>
        private static bool CopyFilesForInstallingPrinterPackage(string[] sourceFiles, string destinationFolder, string targetMediaPath, IEnumerable<string> mediaToCopy, IEnumerable<string> foldersToCopy)
        {            
            bool isSuccess = false;

            try
            {
                DirectoryInfo sourceFolder = null;
                string destinationPath = null;

                foreach (var folder in foldersToCopy)
                {
                    // A folder is placed under the destination by its last path segment. A name
                    // with an extension is treated as unexpected and skipped.
                    if (string.IsNullOrEmpty(Path.GetExtension(folder)))
                    {
                        destinationPath = Path.Combine(destinationFolder, Path.GetFileName(folder));
                        sourceFolder = new DirectoryInfo(folder);

                        LantavoTracer.TraceInfo("Copy files from \"{0}\" to \"{1}\".", sourceFolder, destinationPath);
                        
                        sourceFolder.Copy(destinationPath, true, true);
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("Unexpected folder \"{0}\"!", folder);
                    }
                }


                LantavoHeader newHeader = null;
                string oldFilePath = null;
                LantavoHeader oldHeader = null;

                foreach (var file in sourceFiles)
                {
                    // The decision for each file is as follows: with no installed file of the same
                    // name, it is copied; if the new header cannot be read, it is skipped; if only
                    // the old header cannot be read, it is copied; otherwise it is copied only
                    // when the new version is strictly higher.
                    bool available = true;

                    newHeader = file.GetXmlHeader();
                    oldFilePath = Path.Combine(destinationFolder, Path.GetFileName(file));
                         
                    //Even if the version number is not format compliant, the file is copied. Only if the version is actually
                    //too low / old (CompareTo > 0) the update is skipped.
                    if (File.Exists(oldFilePath))
                    {
                        oldHeader = oldFilePath.GetXmlHeader();
                        if (newHeader == null)
                        {
                            LantavoTracer.TraceError("Could not read header from {0} to be installed", file);
                            available = false;
                        }
                        else if (oldHeader == null)
                        {
                            LantavoTracer.TraceError("Could not read header from {0} already installed.", file);
                            available = true;
                        }
                        else if (!(available = new Version(newHeader.XmlFile.Version).CompareTo(new Version(oldHeader.XmlFile.Version)) > 0))
                        {      
                            LantavoTracer.TraceInfo("Skipping update of printer definition file {0}, local version {1} is newer or same as {2}", Path.GetFileName(file), oldHeader.XmlFile.Version, newHeader.XmlFile.Version);
                        }
                    }

                    if (available)
                    {
                        File.Copy(file, oldFilePath, true);
                        LantavoTracer.TraceInfo("Updated printer definition file {0}", Path.GetFileName(file));
                    }
                }

                // merge
                foreach (var sourceFile in mediaToCopy)
                {
                    try
                    {
                        // The copy does not overwrite. A file that already exists raises
                        // IOException, which is traced while the remaining files continue.
                        File.Copy(sourceFile, Path.Combine(targetMediaPath, Path.GetFileName(sourceFile)));
                    }
                    catch (IOException e)
                    {
                        if (!string.IsNullOrEmpty(targetMediaPath))
                        {
                            LantavoTracer.TraceException(e, "Could not copy {0} to {1}.", sourceFile, Path.Combine(targetMediaPath, Path.GetFileName(sourceFile)));
                        }
                        else
                        {
                            LantavoTracer.TraceException(e, "Could not copy {0}. Possible cause is the copy target path, as it could not be resolved for tracing, too.", sourceFile);
                        }
                    }
                }

                // Reached only if no exception left the folder or definition phases.
                isSuccess = true;
            }
            catch (Exception e)
            {
                LantavoTracer.TraceError("Exception while copying printer definition files: {0}", e.MessageAndType());
            }

            return isSuccess;
        }

        /// <summary>
        /// Acts only on print service clients. The host printer is offered to the logging-on
        /// service in two cases: it is already assigned to that service, or it is unassigned or its
        /// assigned service is no longer among the active ones, in which case the new service
        /// claims it.
        /// </summary>
        private void SessionManager_ClientLogOn(object sender, LantavoClientLogOnOffEventArgs e)
        {
            try
            {
                if (e != null && e.ClientType.HasFlag(LantavoClientTypes.PrintService))
                {
                    var printers = new List<LantavoInstalledPrinter>();
                    if (HostPrinter != null && HostPrinter.PrintServiceId == e.ClientId)
                    {
                        printers.Add(HostPrinter);
                    }

                    if (HostPrinter != null)
                    {
                        // Example: a printer assigned to service A, where A is no longer active,
                        // is reassigned to the new service B. If A is still active, B does not get
                        // it.
                        if (HostPrinter.PrintServiceId.Equals(Guid.Empty)
                            || !HostPrinter.PrintServiceId.Equals(e.ClientId) && _printServiceManager.GetActivePrintServiceInfos().All(x => !HostPrinter.PrintServiceId.Equals(x.ClientId)))
                        {
                            HostPrinter.PrintServiceId = e.ClientId;
                            printers.Add(HostPrinter);
                        }
                    }

                    foreach (var printer in printers)
                    {
                        _callbackManager.Execute(e.ClientId, service => service.OnServiceAddPrinter(new LantavoPrinterChangedEventArgs(printer.DeepClone<LantavoInstalledPrinter>())));

                        // Marks the printer available and broadcasts the change to all clients.
                        UpdateTargetAvailability(true, printer.Id, true);
                    }
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// When the print service that owns the host printer logs off, the printer's state content
        /// is reset, a state change is announced, the printer is marked unavailable, and the change
        /// is broadcast. PrintServiceId is kept, so the same service claims the printer again on
        /// its next logon.
        /// </summary>
        private void SessionManager_ClientLogOff(object sender, LantavoClientLogOnOffEventArgs e)
        {
            try
            {
                if (e.ClientType.HasFlag(LantavoClientTypes.PrintService))
                {
                    var printers = new List<LantavoInstalledPrinter>();
                    if (HostPrinter != null && HostPrinter.PrintServiceId == e.ClientId)
                    {
                        printers.Add(HostPrinter);
                    }

                    foreach (var printer in printers)
                    {
                        printer.PrinterStateInfo.ResetContent(LantavoUpdateMode.Reset);
                        OnTargetChanged(new LantavoTargetChangedEventArgs(printer.Id, LantavoTargetChangeTypes.PrinterStateInfo));
                        UpdateTargetAvailability(false, printer.Id, false);
                        _sessionManager.AddChangeInfoToAllClients(LantavoChanges.InstalledTargets);
                        LantavoTracer.TraceInfo("The printer '{1}' with ID '{0}' was set unavailable because its print service client was disconnected.", printer.Id, printer.DisplayName);
                    }
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Copies the SecureFileShredding setting into the host printer's OpenApi settings whenever
        /// it changes. Other property names, a missing host printer, and printers without an
        /// OpenApi part are ignored.
        /// </summary>
        private void HistoryQueueSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(_serverSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding) &&
                    HostPrinter != null &&
                    HostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi != null)
                {
                    HostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Setting.SecureFileShredding = _settingManager.ServerSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding;
                    LantavoTracer.TraceInfo("HostManager: Set Secure File Shredding of host printer to {0}", _settingManager.ServerSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding);
                    _sessionManager.AddChangeInfoToAllClients(LantavoChanges.InstalledTargets);
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        #endregion

        #region ILantavoTargetProvider Members

        /// <summary>
        /// Needs a host printer, since HostPrinter is dereferenced directly. The name is compared
        /// ordinally, and the printer is saved only when the name actually changed.
        /// </summary>
        public void UpdatePrinterDescriptionDisplayName(string newName)
        {
            if (string.CompareOrdinal(HostPrinter.PrinterDescription.DisplayName, newName) != 0)
            {
                HostPrinter.PrinterDescription.DisplayName = newName;
                SaveTarget(HostPrinter);
            }
        }

        /// <summary>
        /// Returns null in two cases, each with an error trace: the ID does not belong to the host
        /// printer, or no print service is assigned (Guid.Empty).
        /// </summary>
        public Guid? GetPrintServiceForPrinter(long printerId)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            if (HostPrinter == null || HostPrinter.Id != printerId)
            {
                LantavoTracer.TraceError("There is no installed printer for the ID '{0}'.", printerId);
                return null;
            }

            if (HostPrinter.PrintServiceId == Guid.Empty)
            {
                LantavoTracer.TraceError("There is no PrintService assigned to the printer with the ID '{0}'.", printerId);
                return null;
            }

            return HostPrinter.PrintServiceId;
        }

        /// <summary>
        /// The assigned service is returned only if the ping succeeds. An InvalidOperationException
        /// from Ping is traced and yields null; other exceptions reach the caller.
        /// </summary>
        public Guid? GetAvailablePrintServiceForPrinter(long printerId)
        {
            var printService = GetPrintServiceForPrinter(printerId);
            Guid? availablePrintService = null;

            if (printService != null)
            {
                try
                {
                    _callbackManager.Ping(printService.Value);
                    availablePrintService = printService;
                }
                catch (InvalidOperationException)
                {
                    LantavoTracer.TraceError("The PrintService assigned to the printer with the ID '{0}' could not be pinged. [Client-ID '{1}']", printerId, printService.Value);
                }
            }

            return availablePrintService;
        }

        /// <summary>
        /// Merges a state report into the host printer, lowers the maximum image length if the
        /// printer reports a smaller printable height, broadcasts, and raises TargetChanged with
        /// the detected changes.
        /// </summary>
        public void UpdatePrinterStateInfo(LantavoPrinterStateInfo printerStateInfo, long printerId, LantavoClientTypes? clientType)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            if (printerStateInfo == null)
            {
                throw new ArgumentNullException(nameof(printerStateInfo));
            }

            LantavoInstalledPrinter printer = null;
            if (HostPrinter?.Id == printerId)
            {
                printer = HostPrinter;
            }

            if (printer == null)
            {
                throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("There is no installed printer for the ID '{0}'.", printerId), nameof(printerId));
            }

            // Changes are computed before the merge. Afterwards the printer's state would already
            // equal the incoming one.
            var changes = printer.PrinterStateInfo.ChangesBetweenPrinterStates(printerStateInfo);
            LantavoTracer.TraceInfo("Merge printer state info for {0} (Errors: {1}, Changes: {2}).", printer.DisplayName, printerStateInfo.State.Errors, changes);
            MergePrinterStateInfos(printer, printerStateInfo, clientType);

            // Also check if the auto-detected printer has a limited max image length
            var maxPrintableHeight = (double)printer.MaximumSize.Y;
            foreach (var feeder in printer.PrinterStateInfo.Feeders.Where(x => (x.Installed.Installed) && (x.Type == LantavoFeederType.Sheetfeeder) && (x.MaximumSize.Y > 0)))
            {
                maxPrintableHeight = Math.Min(maxPrintableHeight, feeder.MaximumSize.Y);
            }

            if (_serverSetting.SystemSetting.HostPrinterSetting.MaximumImageLength > maxPrintableHeight)
            {
                _serverSetting.SystemSetting.HostPrinterSetting.MaximumImageLength = maxPrintableHeight;
                _sessionManager.AddChangeInfoToAllClients(LantavoChanges.MaxImageHeight);
            }

            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.InstalledTargets);
            OnTargetChanged(new LantavoTargetChangedEventArgs(printerId, LantavoTargetChangeTypes.PrinterStateInfo | changes));

            // Only updates without a client type are pushed on to the print service, so a report
            // that came from a client is not sent back to the print service.
            if (clientType == null)
            {
                _printServiceManager.UpdatePrinterAtPrintService(printer);
            }
        }


        /// <summary>
        /// Replaces the host printer with the given object while keeping the live state. Then it
        /// updates or reassigns the print service and announces the change. A target that is not an
        /// installed printer, or a missing host printer, returns without any effect.
        /// </summary>
        public void UpdateTarget(ILantavoTarget target)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            if (HostPrinter?.Id != target.Id)
            {
                throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("The target with the Id '{0}' is not found within the targets.", target.Id), nameof(target));
            }
            
            var changes = LantavoTargetChangeTypes.None;
            LantavoInstalledPrinter newPrinter;
            LantavoInstalledPrinter oldPrinter;
            lock (_hostPrinterLock)
            {
                var printer = HostPrinter;
                if (!(target is LantavoInstalledPrinter newIPrinter))
                {
                    return;
                }

                oldPrinter = printer;
                if (oldPrinter == null)
                {
                    return;
                }

                newPrinter = newIPrinter ;

                changes |= oldPrinter.ChangesBetweenPrinters(newPrinter);
                LantavoTracer.TraceInfo("Merge printer info for {0} (Changes: {1}).", oldPrinter.DisplayName, changes);
                // The old state object is kept and merged with the new printer's state, then
                // attached to the new printer. Holders of the state object therefore keep seeing
                // current values, and the state data sent with the update is merged in rather than
                // taken as is.
                var newPrinterStateInfo = oldPrinter.PrinterStateInfo;
                newPrinterStateInfo.Merge(newPrinter.PrinterStateInfo, LantavoUpdateMode.InternalWithoutPlus);
                newPrinter.PrinterStateInfo = newPrinterStateInfo;
                _hostPrinter = newPrinter;

                SaveTarget(newPrinter);
            }

            // Runs outside the lock. When the print service ID changed, the old printer is removed
            // from its service before the new one is assigned. Failures are only traced.
            try
            {
                if (oldPrinter.PrintServiceId == newPrinter.PrintServiceId)
                {
                    _printServiceManager.UpdatePrinterAtPrintService(newPrinter);
                }
                else
                {
                    _printServiceManager.RemovePrintServiceFromPrinter(oldPrinter);
                    _printServiceManager.AssignPrintServiceToPrinter(newPrinter);
                }
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e);
            }

            OnTargetChanged(new LantavoTargetChangedEventArgs(target.Id, LantavoTargetChangeTypes.PrinterStateInfo | changes));
            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.InstalledTargets);
        }

        /// <summary>
        /// Returns the host printer when the ID matches; any other ID yields null.
        /// </summary>
        public ILantavoTarget GetTarget(long targetId)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            ILantavoTarget target = null;

            if (HostPrinter?.Id == targetId)
            {
                target = HostPrinter;
            }

            return target;
        }

        /// <summary>
        /// Installs or updates a printer definition package from a folder. All top-level XML files
        /// are read and checked for their subfolders. If any template ID is already known, the
        /// package is an update; otherwise it is a new install. Afterwards the destination folder
        /// is reloaded into the definitions. If the host printer's template was updated, the host
        /// printer is upgraded. Returns whether the copy succeeded.
        /// </summary>
        public bool AddOrUpdateAvailablePrinter(string sourceFolder, XmlSerializer serializer)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            if (string.IsNullOrEmpty(sourceFolder))
            {
                throw new ArgumentNullException(nameof(sourceFolder));
            }

            if (!Directory.Exists(sourceFolder))
            {
                throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("Folder {0} not found", sourceFolder));
            }

            LantavoTracer.TraceInfo("Start add or update static printer from {0}", sourceFolder);
            bool result = false;
            bool needMediaGroupUpdate = false;
            string[] files = Directory.GetFiles(sourceFolder, "*.xml"); //only xmls are considered. firstly it does not make sense to add a zip within a zip (export/import), secondly they dont have a version.
            var newAvailablePrinters = new List<LantavoPrinterInfo>();
            LantavoPrinterInfo newAvailablePrinter = null;
            foreach (var file in files)
            {
                newAvailablePrinter = ReadAvailablePrinter(file, serializer);
                if (newAvailablePrinter != null)
                {
                    newAvailablePrinters.Add(newAvailablePrinter);
                    // The check throws on the first missing subfolder, which ends the whole call
                    // before anything is copied.
                    CheckSubFolders(newAvailablePrinter); // Throws exception if checks fail
                }
            }


            string destinationFolder = string.Empty;
            if (newAvailablePrinters.Count == 0)
            {
                LantavoTracer.TraceInfo("Source folder {0} did not contain any printer definitions", sourceFolder);
            }
            else if (newAvailablePrinters.Any(x => _availablePrinterInfos.Select(y => y.Template.Id).Contains(x.Template.Id)))
            {
                // update
                destinationFolder = AddOrUpdateAvailablePrinterUpdate(ref result, files, newAvailablePrinters);
                if (result)
                {
                    //Check if we trigger a media group up
                   needMediaGroupUpdate = newAvailablePrinters.Any(x => x.Template.Id == HostPrinter?.Template.Id);

                    //remove existing
                    _availablePrinterInfos.RemoveAll(x => newAvailablePrinters.Any(y => y.Template.Id == x.Template.Id));
                    // The base path comparison ignores case, because both sides are upper-cased
                    // with the invariant culture.
                    _availablePrinterInfos.RemoveAll(x => x.Template.BasePath.ToUpperInvariant() == destinationFolder.ToUpperInvariant());
                }
            }
            else if (newAvailablePrinters.Count != 0)
            {
                //install
                destinationFolder = AddOrUpdateAvailablePrinterInstall(sourceFolder, Path.GetFileNameWithoutExtension(files.First()));
                result = !string.IsNullOrEmpty(destinationFolder);
                LantavoTracer.TraceInfo("Added printer definitions for {0} {1}", string.Join(", ", newAvailablePrinters.Select(x => x.PrinterDescription.DisplayName)), result ? "successfully" : "unsuccessfully");
            }

            // The reload depends on a destination folder having come back, not on result. An
            // update whose copy reported failure still reloads its folder.
            if (!string.IsNullOrEmpty(destinationFolder))
            {
                IEnumerable<LantavoPrinterInfo> availablePrinters = null;
                try
                {
                    _availablePrintersReaderWriterLock.EnterWriteLock();

                    availablePrinters = LoadAvailablePrinterFromDirectory(destinationFolder, serializer);
                    _availablePrinterInfos.AddRange(availablePrinters);
                }
                finally
                {
                    _availablePrintersReaderWriterLock.ExitWriteLock();
                }
                LantavoTracer.TraceInfo("Reloaded static printer definitions from {0}", destinationFolder);
                _sessionManager.AddChangeInfoToAllClients(LantavoChanges.AvailablePrinterLastUpdate);
                OnAvailablePrinterAdded(availablePrinters);

                // The upgrade runs against the freshly reloaded definitions. The host printer is
                // replaced through the field, so only TargetChanged is raised, not
                // HostPrinterChanged.
                if (needMediaGroupUpdate)
                {
                    LantavoInstalledPrinter printer = HostPrinter;
                    var upgradedPrinter = UpgradePrinter(printer);
                    if (upgradedPrinter != null)
                    {
                        _hostPrinter = upgradedPrinter;
                        SaveTarget(upgradedPrinter);
                        OnTargetChanged(new LantavoTargetChangedEventArgs(printer.Id, LantavoTargetChangeTypes.PrinterStateInfo));
                        LantavoTracer.TraceInfo("Updated affected installed printers {0}.", HostPrinter.DisplayName);
                        _sessionManager.AddChangeInfoToAllClients(LantavoChanges.InstalledTargets);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Forwards an OpenApi function to the print service that serves the host printer. Throws
        /// when the object is disposed or there is no host printer.
        /// </summary>
        public void ExecuteHostPrinterAction(LantavoOpenApiExecuteFunction openApiExecuteFunction, int additionalParameter)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (HostPrinter == null)
            {
                throw new InvalidOperationException(LantavoCommonResource.NoHostprinter);
            }

            // For these functions WakeUpPrinterNeeded is raised first, so its handlers run before
            // the action is forwarded. All other functions are forwarded directly.
            switch (openApiExecuteFunction)
            {
                case LantavoOpenApiExecuteFunction.ResetDevice:
                case LantavoOpenApiExecuteFunction.EnterConfiguration:
                case LantavoOpenApiExecuteFunction.QuitConfiguration:
                case LantavoOpenApiExecuteFunction.SetSecureBit:
                case LantavoOpenApiExecuteFunction.ResetSecureBit:
                case LantavoOpenApiExecuteFunction.CutExitPaper:
                case LantavoOpenApiExecuteFunction.ResetPrinter:
                    OnWakeUpPrinterNeeded();
                    break;
            }

            _printServiceManager.ExecuteHostPrinterAction(HostPrinter, openApiExecuteFunction, additionalParameter);
        }

        /// <summary>
        /// Writes a trace file with both counters, then either adopts the printer's counter locally
        /// or asks the print service to apply the stored counter to the printer.
        /// </summary>
        public void ResetHostPrinterCounter(LantavoHostPrinterCounterReset resetMethod)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (HostPrinter == null)
            {
                throw new InvalidOperationException(LantavoCommonResource.NoHostprinter);
            }

            LantavoOpenApiCounters machineCounter;
            try
            {
                // A missing OpenApi state part shows up as NullReferenceException. It is rethrown
                // as InvalidOperationException with the original exception kept as inner
                // exception.
                machineCounter = _hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Counter;
            }
            catch (NullReferenceException e)
            {
                throw new InvalidOperationException("No open api counter is assigned to host printer due to an invalid LantavoPrinterStatePrinterSpecificOpenApi property.", e);
            }

            try
            {
                LantavoCounterResetTrace trace = new LantavoCounterResetTrace
                {
                    Timestamp = DateTime.Now,
                    Action = resetMethod,
                    ControllerValues=_hostPrinterCounter,
                    PrinterValues=machineCounter
                };
                // The file is named after the timestamp ticks as 16 uppercase hex digits; for
                // example, ticks 255 give "00000000000000FF.ctr". Any failure is only traced, and
                // the reset continues.
                LantavoXmlManager.SerializeInto(Path.Combine(_printerDirectory, trace.Timestamp.Ticks.ToString("X16",CultureInfo.InvariantCulture) + ".ctr"), trace);
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e);
            }

            switch (resetMethod)
            {
                // Adopts the machine's counter values, clears CounterMismatch, stores the counter,
                // and broadcasts the change.
                case LantavoHostPrinterCounterReset.OverwriteWithZero:
                    _hostPrinter.PrinterStateInfo.State.Errors &= ~LantavoPrinterErrors.CounterMismatch;
                    _hostPrinterCounter.Merge(machineCounter, LantavoUpdateMode.Reset);
                    lock (_counterFileLock)
                    {
                        try
                        {
                            // Only the main counter file is written here, unlike the paired main
                            // and backup write in CheckOpenApiCounter.
                            LantavoXmlManager.SerializeInto(_counterFile, _hostPrinterCounter);
                            LantavoTracer.TraceInfo("Successfully reset counters to printer (New counter value: {0}).", _hostPrinterCounter.TotalCounter);
                        }
                        catch (SerializationException se)
                        {
                            LantavoTracer.TraceException(se);
                        }
                    }
                    OnTargetChanged(new LantavoTargetChangedEventArgs(_hostPrinter.Id, LantavoTargetChangeTypes.Counter | LantavoTargetChangeTypes.PrinterStateInfo));
                    _sessionManager.AddChangeInfoToAllClients(LantavoChanges.InstalledTargets);
                    break;
                case LantavoHostPrinterCounterReset.ReadFromPrinter:
                    // Here nothing changes locally; the stored counter is handed to the print
                    // service together with the host printer.
                    _printServiceManager.ExecuteHostPrinterResetCounter(HostPrinter, _hostPrinterCounter);
                    break;
                default:
                    // Any other reset value throws ArgumentException after the trace file has
                    // already been written.
                    throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("Invalid reset action {0}", resetMethod));
            }
        }

        /// <summary>
        /// Installs a host printer automatically when none exists. The identified model is used, or
        /// the configured fallback when no model was detected. The new printer is matched against
        /// the loaded definitions, given a print service and an active connection, and passed to
        /// AddTarget.
        /// </summary>
        public void InitializeHostPrinter(string identifiedPrinter, LantavoSessionInfo info)
        {
            if (HostPrinter != null)
            {
                LantavoTracer.TraceWarning("A host printer already exists for '{0}'. Therefore the system will not automatically install the host printer.", HostPrinter.PrinterDescription.Model);
                return;
            }

            if (string.IsNullOrEmpty(identifiedPrinter) && !string.IsNullOrEmpty(_settingManager.ServerSetting.AutoDetectionFallback))
            {
                identifiedPrinter = _settingManager.ServerSetting.AutoDetectionFallback;
                LantavoTracer.TraceInfo("The host printer is not set and could also no being detected. Hence, the fallback printer '{0}' will be set.", identifiedPrinter);
            }

            if (!string.IsNullOrEmpty(identifiedPrinter))
            {
                LantavoTracer.TraceWarning("The system has no valid host printer. {0} will be set as host printer.", identifiedPrinter);

                // A definition matches when its vendor equals the fixed string and its
                // ';'-separated model list contains the identifier; for example, Model "A;B"
                // matches "B". SingleOrDefault throws if two definitions match.
                LantavoPrinterInfo identifiedInfo = AvailablePrinterInfos.SingleOrDefault(x => x.PrinterDescription.Vendor == "DORRELOR" && x.PrinterDescription.Model.Split(';').Contains(identifiedPrinter));
                if (identifiedInfo != null)
                {
                    var autoIdentifiedPrinter = identifiedInfo.ToInstalledPrinter();
                    autoIdentifiedPrinter.IsAvailable = false; // We want to dicsover the state first and report it to the PrintService. The UI will be informed automatically after the service logon.

                    if (info != null && info.ClientType.HasFlag(LantavoClientTypes.PrintService))
                    {
                        // The printer is bound to the calling client only when that client is a
                        // print service. Otherwise the ID stays as the definition set it, and a
                        // later print service logon can claim the printer.
                        autoIdentifiedPrinter.PrintServiceId = info.ClientId;
                    }

                    // When the definition has no active connection, the first OpenApi connection
                    // is activated if there is one, otherwise the first folder connection. With
                    // neither, the printer is added without a connection.
                    if (autoIdentifiedPrinter.ActiveConnection == null)
                    {
                        if (autoIdentifiedPrinter?.Connections?.OpenApi != null && autoIdentifiedPrinter.Connections.OpenApi.Any())
                        {
                            autoIdentifiedPrinter.Connections.OpenApi.First().Active = true;
                        }
                        else if (autoIdentifiedPrinter?.Connections?.Folder != null && autoIdentifiedPrinter.Connections.Folder.Any())
                        {
                            autoIdentifiedPrinter.Connections.Folder.First().Active = true;
                        }
                        else
                        {
                            LantavoTracer.TraceError("There are no connections available for the new host printer!");
                        }
                    }

                    LantavoTracer.TraceInfo("The new host printer {0} ({1}) was set up with connection {2}.", autoIdentifiedPrinter.DisplayName, autoIdentifiedPrinter.PrinterDescription.Model, autoIdentifiedPrinter.ActiveConnection?.ToString() ?? "'null'");
                    AddTarget(autoIdentifiedPrinter);
                }
                else
                {
                    LantavoTracer.TraceInfo("A host printer for model \"{0}\" could not be created.", identifiedPrinter);
                }
            }
            else
            {
                LantavoTracer.TraceError("We have no hostprinter, could not identify the machine running on and no fallback printer is specified. Hence we cannot set a new host printer.");
            }

        }

        #endregion

        #region IDispose

        /// <summary>
        /// Runs its body only once. It disposes the reader-writer lock and detaches the session
        /// handlers; after that, the _disposed checks make most public members throw.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _availablePrintersReaderWriterLock?.Dispose();

                    if (_sessionManager != null)
                    {
                        _sessionManager.ClientLogOn -= SessionManager_ClientLogOn;
                        _sessionManager.ClientLogOff -= SessionManager_ClientLogOff;
                    }
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
