using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Persistence;
using Ninject;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace De.Lantavo.Server.Logic
{
  /// <summary>Job manager implementation (this class cannot be inherited from).</summary>
  public sealed partial class LantavoJobManager : ILantavoJobManager, IDisposable
  {
    #region Constants

    /// <summary>Capacity of the queues dedicated to commit data into the database.</summary>
    private const Int32 _ReceivedItemsBoundedCapacity = 100;
    /// <summary>
    /// The default ID of users that do log in anonymous or are members of one of the guest groups.
    /// </summary>
    private const String _JobOwnerGuest = "-";
    /// <summary>Job types to be kept in RAM for recall to printer.</summary>
    private const LantavoJobTypes _JobTypesForRecall = LantavoJobTypes.Copy | LantavoJobTypes.PrintTray | LantavoJobTypes.PrintMedia | LantavoJobTypes.ScannerTrayCopy;
    /// <summary>Intervall of the job manager initialization thread in milliseconds.</summary>
    private const UInt32 _Intervall = 10000;
    #endregion
    #region Fields
    /// <summary>Session manager servicing this job manager.</summary>
    private readonly ILantavoSessionManager _sessionManager;        // do not dispose

    /// <summary>Stamp preset manager servicing this job manager.</summary>
    private readonly ILantavoStampPresetManager _stampPresetManager;// do not dispose

    /// <summary>Media manager servicing this job manager.</summary>
    private readonly ILantavoMediaManager _mediaManager;            // do not dispose

    /// <summary>Target manager servicing this job manager.</summary>
    private readonly ILantavoTargetManager _targetManager;          // do not dispose

    /// <summary>Callback manager servicing this job manager.</summary>
    private readonly ILantavoCallbackManager<ILantavoServiceCallback> _callbackManager; // do not dispose

    /// <summary>Job template manager servicing this job manager.</summary>
    private readonly ILantavoTemplateManager _templateManager;      // do not dispose

    /// <summary>User accounting manager servicing this job manager.</summary>
    private readonly ILantavoUserAccountingManager _userAccountingManager;      // do not dispose

    /// <summary>Immutel server settings.</summary>
    private readonly LantavoServerSetting _serverSetting;

    /// <summary>Type of this server.</summary>
    private readonly LantavoServerType _serverType;

    /// <summary>Root directory for path related actions for server of type <see cref="LantavoServerType.Offline"/>.</summary>
    private readonly DirectoryInfo _jobTicketImportDirectory;

    /// <summary>All currently pending jobs regardless their origin.</summary>
    /// <seealso cref="LantavoJobItemSubset"/>
    /// <seealso cref="LantavoPendingJobPriority"/>
    /// <seealso cref="LantavoJobPriority"/>
    /// <seealso cref="LantavoJobAcceptWaitingReasons"/>
    /// <seealso cref="LantavoAccountingStatuses"/>
    /// <seealso cref="LantavoProcessingStatuses"/>
    private readonly LantavoCategorizedPrioritizedCollection<LantavoJobItemSubset, LantavoPendingJobPriority, Int64> _pendingJobs;
    /// <summary>Lock for <see cref="_pendingJobs"/>.</summary>
    private readonly Object _syncPendingJobs = new Object();

    /// <summary>
    /// History queue sorted by date and time of sheet printing (that is at best the same as the sheet storing) in
    /// ascending order.
    /// </summary>
    /// <seealso cref="LantavoHistoryQueueItem"/>
    private readonly List<LantavoHistoryQueueItem> _jobHistoryQueue;
    /// <summary>Lock for <see cref="_jobHistoryQueue"/>.</summary>
    private readonly Object _syncJobHistoryQueue = new Object();

    /// <summary>Storage queue sorted by last stored time in ascending order.</summary>
    /// <seealso cref="LantavoJobItemSubset.DateTime">LantavoJobItemSubset.DateTime</seealso>
    private readonly List<LantavoJobItemSubset> _storedQueue;
    /// <summary>Lock for <see cref="_storedQueue"/>.</summary>
    private readonly Object _syncStoredQueue = new Object();

    /// <summary>Last printed jobs of a selected type to recall from client.</summary>
    /// <seealso cref="LantavoJobTypes"/>
    private readonly Dictionary<LantavoJobTypes, LantavoJobItemSubset> _jobsForRecall;
    /// <summary>Lock for <see cref="_jobsForRecall"/>.</summary>
    private readonly Object _syncJobsForRecall = new Object();

    /// <summary>Concurrent dictionary of jobs currently open and waiting for click on complete button by client context by submit client identifier.</summary>
    private readonly ConcurrentDictionary<Int64, Guid> _openingClientIdByJobId;
    // The concurrent dictionary is thread-safe so no additional lock is needed.

    /// <summary>Server to client database synchronization lock for job database access.</summary>
    private readonly Object _syncDatabaseAccess = new Object();

    /// <summary>
    /// Background worker <see cref="_initializationThread"/> trying to
    /// initialize the job manager after a failed first attempt.
    /// </summary>
    private BackgroundWorker _initializationThread;

    /// <summary>Timer used with initialization thread.</summary>
    private Timer _initializationThreadTimer;

    /// <summary>Current step number that is the one of the code currently executed.</summary>
    private Int32 _currentInitializationStepNumber;

    /// <summary>Next step number to be executed.</summary>
    /// <remarks>If <see cref="_nextInitializationStepNumber"/> is equal or less then <see cref="_currentInitializationStepNumber"/> the code is being executed.</remarks>
    private Int32 _nextInitializationStepNumber;

    /// <summary>All sessions for flushing.</summary>
    private readonly List<LantavoSessionInfo> _registeredSessionInfos;

    /// <summary>Job ticket import timer.</summary>
    private readonly LantavoTimer _jobTicketImportTimer;

    /// <summary>Providers of storages for thumbnails and raw media items.</summary>
    private readonly ILantavoProviders _providers;

    /// <summary>The last stored file infos for direct usage later.</summary>
    private LantavoFileDetail _lastStoredFileDetail;

    /// <summary>Backing field of <see cref="Initialized"/>.</summary>
    private Boolean _initialized;

    /// <summary>Backing field of <see cref="PendingJobsQueueStatus"/>.</summary>
    private LantavoPendingJobsQueueStatus _pendingJobsQueueStatus;

    /// <summary>Cached copy of the pending jobs.</summary>
    private ICollection<LantavoJobItemSubset> _clonedPendingJobs;
    /// <summary>Lock for <see cref="_clonedPendingJobs"/>.</summary>
    private readonly Object _syncClonedPendingJobs = new Object();

    /// <summary>Cached copy of all finished jobs.</summary>
    private List<LantavoJobItemSubset> _clonedAllFinishedJobs;
    /// <summary>Lock for <see cref="_clonedAllFinishedJobs"/>.</summary>
    private readonly Object _syncClonedAllFinishedJobs = new Object();

    /// <summary>Cached copy of the stored jobs.</summary>
    private ICollection<LantavoJobItemSubset> _clonedStoredJobs;
    /// <summary>Lock for <see cref="_clonedStoredJobs"/>.</summary>
    private readonly Object _syncClonedStoredJobs = new Object();

    /// <summary>True if this object has been disposed.</summary>
    private Boolean _disposed;

    #region JobObject status update

    /// <summary>
    /// The queue is bounded at _ReceivedItemsBoundedCapacity batches, so a producer blocks when the
    /// consumer falls behind.
    /// </summary>
    private readonly BlockingCollection<IEnumerable<Tuple<Int64, Tuple<LantavoProcessingStatuses, DateTime?>>>> _updateJobObjectStatusReceivedItems =
      new BlockingCollection<IEnumerable<Tuple<Int64, Tuple<LantavoProcessingStatuses, DateTime?>>>>(_ReceivedItemsBoundedCapacity);
    private readonly Thread _updateJobObjectStatusReadingConsumerThread;

    #endregion
    #endregion

    #region Properties
    /// <summary>Gets whether the job manager has been initialized successfully.</summary>
    public Boolean Initialized
    {
      get { return _initialized; }
      private set
      {
        // Clients are informed only on an actual change, so setting the same value again does not
        // notify anyone.
        if (_initialized != value)
        {
          _initialized = value;
          InformServerStatusChange();
        }
      }
    }

    /// <summary>Gets or sets the status of the pending jobs queue.</summary>
    public LantavoPendingJobsQueueStatus PendingJobsQueueStatus
    {
      get { return _pendingJobsQueueStatus; }
      set
      {
        // The handlers run only on an actual change, and this property's own handler runs before
        // the host printer is notified.
        if (_pendingJobsQueueStatus != value)
        {
          _pendingJobsQueueStatus = value;
          HandlePendingJobsQueueStatusChanged();
          NotifyHostPrinterQueueStatusChanged();
        }
      }
    }

    /// <summary>Gets a copy of the pending jobs.</summary>
    public ICollection<LantavoJobItemSubset> ClonedPendingJobs
    {
      get
      {
        // The lock on the source is taken before the lock on the cache, so the snapshot cannot be
        // taken while the queue is being changed. All three clone properties take their locks in
        // this order, source first.
        lock (_syncPendingJobs)
        {
          lock (_syncClonedPendingJobs)
          {
            // The snapshot is built lazily and reused until the field is set back to null. Callers
            // share the same list instance.
            if (_clonedPendingJobs == null)
              _clonedPendingJobs = _pendingJobs.ToList();
          }
          return _clonedPendingJobs;
        }
      }
    }

    /// <summary>Gets a copy of all finished jobs, latest first.</summary>
    public ICollection<LantavoJobItemSubset> ClonedAllFinishedJobs
    {
      get
      {
        lock (_syncJobHistoryQueue)
        {
          lock (_syncClonedAllFinishedJobs)
          {
            if (_clonedAllFinishedJobs == null)
            {
              _clonedAllFinishedJobs = _jobHistoryQueue.Select(x => x.JobItemSubset).ToList();
              // The history queue is kept in ascending print time, so reversing it puts the latest
              // job first.
              _clonedAllFinishedJobs.Reverse();
            }
          }
          return _clonedAllFinishedJobs;
        }
      }
    }

    /// <summary>Gets a copy of the stored jobs unless secure file shredding is active.</summary>
    public ICollection<LantavoJobItemSubset> ClonedStoredJobs
    {
      get
      {
        lock (_syncStoredQueue)
        {
          lock (_syncClonedStoredJobs)
          {
            // While secure file shredding is on, no snapshot is built. The result then stays null
            // unless an earlier snapshot is still cached.
            if (_clonedStoredJobs == null && !_serverSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding)
              _clonedStoredJobs = _storedQueue.ToList();
          }
          return _clonedStoredJobs;
        }
      }
    }

    /// <summary>Gets whether the pending queue has been initialized.</summary>
    public Boolean IsPendingQueueInitialized { get; private set; }

    /// <summary>Gets whether the stored queue has been initialized.</summary>
    public Boolean IsStoredQueueInitialized { get; private set; }

    /// <summary>Gets whether the history queue has been initialized.</summary>
    public Boolean IsHistoryQueueInitialized { get; private set; }
    #endregion

    #region Construction

    #region Constructor Injection only
    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoJobManager" /> class.
    /// </summary>
    /// <param name="sessionManager">The session manager making use of this job manager.</param>
    /// <param name="settingManager">The setting manager implicitly managed by the session manager making use of this job manager.</param>
    /// <param name="stampPresetManager">The stamp preset manager making use of this job manager.</param>
    /// <param name="templateManager">The template manager making use of this job manager.</param>
    /// <param name="callbackManager">The service instance manager making use of this job manager.</param>
    /// <param name="userAccountingManager">The user accounting manager making use of this job manager.</param>
    /// <param name="mediaManager">The media manager making use of this job manager.</param>
    /// <param name="targetManager">The target manager making use of this job manager.</param>
    /// <param name="providers">Providers of storages for thumbnails and raw media items.</param>
    [Inject]
    public LantavoJobManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager, ILantavoStampPresetManager stampPresetManager,
      ILantavoTemplateManager templateManager, ILantavoCallbackManager<ILantavoServiceCallback> callbackManager, ILantavoUserAccountingManager userAccountingManager,
      ILantavoMediaManager mediaManager, ILantavoTargetManager targetManager, ILantavoProviders providers)
    {
      if (settingManager == null)
        throw new ArgumentNullException("settingManager");

      _serverSetting = settingManager.ServerSetting;
      _serverType = settingManager.ServerType;

      // Only an online server needs the media and target managers. An offline server accepts null
      // for both.
      if (!_serverType.IsOffline())
      {
        if (mediaManager == null)
          throw new ArgumentNullException("mediaManager");
        if (targetManager == null)
          throw new ArgumentNullException("targetManager");
      }

      _sessionManager = sessionManager ?? throw new ArgumentNullException("sessionManager");
      _stampPresetManager = stampPresetManager ?? throw new ArgumentNullException("stampPresetManager");
      _templateManager = templateManager ?? throw new ArgumentNullException("templateManager");
      _callbackManager = callbackManager ?? throw new ArgumentNullException("callbackManager");
      _userAccountingManager = userAccountingManager ?? throw new ArgumentNullException("userAccountingManager");
      _providers = providers ?? throw new ArgumentNullException("providers");

      _mediaManager = mediaManager; // offline server does not use this.
      _targetManager = targetManager; // offline server does not use this.

      // Job ticket import runs only when an import directory is configured. When it is not, the
      // timer and the directory stay null.
      if (!String.IsNullOrEmpty(_serverSetting.JobTicketImportDirectory))
      {
        _jobTicketImportDirectory = new DirectoryInfo(_serverSetting.JobTicketImportDirectory);
        _jobTicketImportTimer = new LantavoTimer(string.Format(CultureInfo.InvariantCulture, "JobTicketImportTimer{0}", GetHashCode()),
          (Int32)_Intervall, (Int32)_Intervall, false, JobTicketImportTimerDoWorkAsync);
        _jobTicketImportTimer.Start();
      }
      else
      {
        _jobTicketImportDirectory = null;
        _jobTicketImportTimer = null;
      }

      // Jobs are grouped by the printer they are meant for and ordered by their JobPriority value.
      _pendingJobs = new LantavoCategorizedPrioritizedCollection<LantavoJobItemSubset, LantavoPendingJobPriority, Int64>(
        (i, x, p, c) => IsJobForPrinter(x, c), delegate(LantavoJobItemSubset x) { return x.JobPriority; },
        delegate(LantavoPendingJobPriority p, LantavoPendingJobPriority q) { return p.CompareTo(q); });

      _jobHistoryQueue = new List<LantavoHistoryQueueItem>();
      _jobsForRecall = new Dictionary<LantavoJobTypes, LantavoJobItemSubset>();
      _storedQueue = new List<LantavoJobItemSubset>();

      _openingClientIdByJobId = new ConcurrentDictionary<Int64, Guid>();

      _registeredSessionInfos = new List<LantavoSessionInfo>();

      // These handlers keep this instance reachable from the session manager, the settings and the
      // accounting manager until they are unsubscribed.
      _sessionManager.ClientLogOff += SessionManager_ClientLogOff;
      _sessionManager.ClientLogOn += SessionManager_ClientLogOn;
      _serverSetting.SystemSetting.HistoryQueueSetting.PropertyChanged += HistoryQueueSetting_PropertyChanged;
      _userAccountingManager.SettingChanged += UserAccountingManager_SettingChanged;

      // The consumer is a background thread, so it does not keep the process alive at shutdown.
      _updateJobObjectStatusReadingConsumerThread = new Thread(ReadingConsumerThreadAction);
      _updateJobObjectStatusReadingConsumerThread.Name = GetType().Name + ".ReadingConsumerThread";
      _updateJobObjectStatusReadingConsumerThread.IsBackground = true;
      _updateJobObjectStatusReadingConsumerThread.Start();
    }
    #endregion
    #endregion

    #region Initialization

    #region Initialize
    /// <summary>Initialize the job manager to prepare task asfter construction.</summary>
    /// <remarks>
    /// If not all initialization steps were completed successfully, a second attempt to initialize will be performed
    /// after some time automatically.
    /// </remarks>
    /// <exception cref="ObjectDisposedException">Object has been disposed and cannot be used anymore.</exception>
    /// <exception cref="InvalidOperationException"><see cref="ILantavoSingleton.Initialized" /> is already true.</exception>
    public void Initialize()
    {
      if (_disposed)
        throw new ObjectDisposedException(GetType().FullName);
      if (Initialized)
        throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonAlreadyInitialized, GetType().FullName));

      LantavoJobStorage.Providers = _providers;

      // When the first attempt fails, a background worker and a timer are set up to retry every
      // _Intervall milliseconds. Both are created only once, so calling again does not start a
      // second retry loop.
      if (!InitializeJobManager())
      {
        if (_initializationThread == null)
        {
          BackgroundWorker initializationThread = null;
          // Ownership moves to the field only after the worker is fully set up. If setup throws,
          // the local reference is still set and the worker is disposed in finally.
          try
          {
            initializationThread = new BackgroundWorker();
            initializationThread.WorkerReportsProgress = false;
            initializationThread.WorkerSupportsCancellation = true;
            initializationThread.RunWorkerCompleted += InitializationThread_RunWorkerCompleted;
            initializationThread.DoWork += InitializationThread_DoWork;
            _initializationThread = initializationThread;
            initializationThread = null;
          }
          finally
          {
            if (initializationThread != null)
              initializationThread.Dispose();
          }
        }

        // The timer only starts the worker. The worker does the actual retry, so the timer
        // callback never runs two initializations at once.
        if (_initializationThreadTimer == null)
          _initializationThreadTimer = new Timer(InitializationThreadTimer_OnTimedEvent, null, _Intervall, _Intervall);
      }

      // This writes the backing field directly, so the pause state from the dynamic settings is
      // applied without raising the status change handlers and notifications of the property
      // setter.
      if (_serverSetting.ServerSettingDynamic.IsJobManagerPaused)
        _pendingJobsQueueStatus |= LantavoPendingJobsQueueStatus.ManuallyPaused;
      else
        _pendingJobsQueueStatus &= ~LantavoPendingJobsQueueStatus.ManuallyPaused;
    }

    /// <summary>Initializes all things related that this job manager uses.</summary>
    /// <returns>True in case of success otherwise false.</returns>
    private Boolean InitializeJobManager()
    {
      Boolean done = true;
      String text = "Initializing JobManager";

      LantavoTracer.TraceInfo("{0}.", text);

      LantavoDatabaseManagement.Initialize(_serverType);

      InitializationStepsPreparation();

      // The steps are combined with &= and not &&, so every step is still visited and traced even
      // after one has failed. InitializationStep itself makes sure that nothing after a failed
      // step runs.
      done &= InitializationStep("Initializing AccountingDatabase", InitializeAccountingDatabase);
      if (_serverType.IsOffline())
      {
        done &= InitializationStep("Initializing IdGenerator", InitializeIdGeneratorZeroAndDeepCloneHelpers);
      }
      else
      {
        // Step order matters. The job database step sets the connection string and seeds the ID
        // generator from the last used ID, which the cleaning and queue loading steps need.
        done &= InitializationStep("Initializing JobDatabase", InitializeJobDatabase);
        done &= InitializationStep("Cleaning JobDatabase", CleanJobDatabase);
        // The three queue steps only start their tasks, so the whole pass can report success
        // before the queues are filled. The IsXxxQueueInitialized flags and the
        // XxxQueueInitialized events show when each queue is actually ready.
        done &= InitializationStep("Trigger initializing PendingJobItemsQueue", InitializePendingJobItemsQueue);
        done &= InitializationStep("Trigger initializing HistoryJobItemsQueue", InitializeHistoryJobItemsQueue);
        done &= InitializationStep("Trigger initializing StoredJobItemsQueue", InitializeStoredJobItemsQueue);
      }
      if (done)
        LantavoTracer.TraceInfo("{0} succeeded.", text);
      else
        LantavoTracer.TraceInfo("{0} failed.", text);

      // This goes through the property setter, which informs all clients only when the value
      // actually changes.
      Initialized = done;

      // Offline servers without print never start the stored or history loading tasks, so their
      // initialized events are raised here instead. This happens on every pass, the failing ones
      // included.
      if (_serverType.IsOfflineWithoutPrint())
      {
        OnStoredQueueInitialized();
        OnHistoryQueueInitialized();
      }

      return Initialized;
    }

    /// <summary>
    /// Prepare work for <see cref="InitializationStep(string, Action)"/> used by
    /// <see cref="InitializeJobManager">InitializeJobManager</see>.
    /// </summary>
    private void InitializationStepsPreparation()
    {
      // setup global step number preparation variables.
      _nextInitializationStepNumber = Math.Max(_nextInitializationStepNumber, 1);
      // The next step number is kept across passes so that steps already done are skipped.
      // Math.Max turns the initial zero into 1, which makes the first pass start at step 1.
      _currentInitializationStepNumber = 0;
    }

    /// <summary>
    /// Initialization step. Evaluates <see cref="_nextInitializationStepNumber"/> and calls
    /// <paramref name="action"/> if step is necessary.
    /// </summary>
    /// <param name="stepText">Text to use for tracing.</param>
    /// <param name="action">Method to call if step is necessary.</param>
    /// <returns>True if step was already done or <paramref name="action"/> has succeeded otherwise false.</returns>
    /// <seealso cref="LantavoNewToolsPortable.ExecuteCallbackWithSurroundTracing(string, bool, Func{bool})"/>
    /// <exception cref="ArgumentNullException">if <paramref name="action"/> is null.</exception>
    private Boolean InitializationStep(String stepText, Action action)
    {
      // Each call advances a step counter that restarts at zero for every InitializeJobManager
      // pass. Steps numbered below _nextInitializationStepNumber succeeded on an earlier pass and
      // are skipped, so a retry resumes at the first step that failed.
      _currentInitializationStepNumber++;
      if (_currentInitializationStepNumber < _nextInitializationStepNumber)
      {
        LantavoTracer.TraceInfo("{0} already done.", stepText);
        return true;
      }
      // Every step after the failing one reports false without running, because later steps depend
      // on the earlier ones. For example, with _nextInitializationStepNumber at 3, steps 1 and 2
      // are skipped, step 3 runs and steps 4 to 6 are postponed.
      if (_currentInitializationStepNumber > _nextInitializationStepNumber)
      {
        LantavoTracer.TraceInfo("{0} postponed.", stepText);
        return false;
      }
      // The counter advances only after action returns without an exception, so a step that throws
      // is run again on the next pass.
      return LantavoNewToolsPortable.ExecuteCallbackWithSurroundTracing(stepText, true,
        delegate()
        {
          action.Invoke();
          _nextInitializationStepNumber++;
          return true;
        });
    }

    /// <summary>Initializes the ID generator and the deep clone helpers.</summary>
    private static void InitializeIdGeneratorZeroAndDeepCloneHelpers()
    {
      // Offline servers have no job database, so IDs start from zero.
      LantavoJobManager.InitializeIdGeneratorAndDeepCloneHelpers(0);
    }

    /// <summary>Initializes the ID generator and the deep clone helpers.</summary>
    /// <param name="lastUsedId">Last used ID for jobs (Int64-part) from database tables or zero.</param>
    private static void InitializeIdGeneratorAndDeepCloneHelpers(Int64 lastUsedId)
    {
      Int64 lastUsedJobId = lastUsedId;
      // The sheet ID generator is seeded from the low 32 bits of the job ID. The cast wraps
      // around, and Math.Abs keeps the result non-negative. For example, 4294967301 (2^32 + 5)
      // gives 5. A truncated value of Int32.MinValue has no positive counterpart and maps to Int32.MaxValue.
      Int32 lastUsedSheetId = (Int32)lastUsedId == Int32.MinValue ? Int32.MaxValue : Math.Abs((Int32)lastUsedId);

      // A false result means the generator was seeded before. This is traced and not treated as a
      // failure, so a retried step does not fail again because of it.
      if (LantavoIdGenerator.InitializeNonTemporary(lastUsedJobId, lastUsedSheetId))
        LantavoTracer.TraceInfo("ID generator has been initialized successfully with Int64 {0} and Int32 {1}.", lastUsedJobId, lastUsedSheetId);
      else
        LantavoTracer.TraceThisCannotHappen("{0}.{1} had been initialized before.", typeof(LantavoIdGenerator).Name, "InitializeNonTemporary");
    }

    /// <summary>
    /// Initializes the accounting database using the job managers database context.
    /// </summary>
    /// <seealso cref="LantavoAccountingContext.SetConnectionString"/>
    private void InitializeAccountingDatabase()
    {
      lock (_syncDatabaseAccess)
      {
        LantavoAccountingContext.SetConnectionString(_serverSetting.AccountingDatabaseName, _serverSetting.DatabaseDirectory);
        LantavoDatabaseManagement.InitializeAccountingDatabase(_serverSetting.AccountingDatabaseName, _serverSetting.DatabaseDirectory);
      }
    }

    /// <summary>Initializes the job database using the job managers database context.</summary>
    /// <seealso cref="LantavoDatabaseManagement.InitializeJobDatabase"/>
    /// <seealso cref="LantavoJobDefinitionContext.SetConnectionString"/>
    private void InitializeJobDatabase()
    {
      lock (_syncDatabaseAccess)
      {
        LantavoJobDefinitionContext.SetConnectionString(_serverSetting.JobDatabaseName, _serverSetting.DatabaseDirectory);
        LantavoDatabaseManagement.InitializeJobDatabase(_serverSetting.JobDatabaseName, _serverSetting.DatabaseDirectory, out long lastUsedId);
        InitializeIdGeneratorAndDeepCloneHelpers(lastUsedId);
      }
    }

    /// <summary>Does while job manager initialization necessary cleaning of the job database.</summary>
    private void CleanJobDatabase()
    {
      lock (_syncDatabaseAccess)
      {
        // An offline server has no target manager, so a null host printer ID is passed on.
        LantavoDatabaseManagement.CleanJobDatabase(_targetManager?.HostPrinter?.Id);

        if (_serverSetting.ServerSettingDynamic.CleanPendingQueueAtStartup)
        {
          LantavoTracer.TraceInfo("CleanPendingQueueAtStartup is true.");
          var canceledJobs = LantavoDatabaseManagement.CleanPendingJobs();
          // The flag is cleared as soon as the cleanup has run, so the pending queue is emptied at
          // only one startup. If CleanPendingJobs throws, the flag stays set and the cleanup is
          // tried again on the next pass.
          _serverSetting.ServerSettingDynamic.CleanPendingQueueAtStartup = false;
          if (canceledJobs == null)
          {
            LantavoTracer.TraceInfo("CleanPendingJobs cleared no pending jobs because the database is not initialized.");
          }
          else
          {
            LantavoTracer.TraceInfo("CleanPendingJobs cleared {0} pending jobs.", canceledJobs.Count);
          }
        }
      }
    }

    /// <summary>
    /// Starts the initialization of the job manager's pending job items queue in a separate task.
    /// </summary>
    /// <seealso cref="IsPendingQueueInitialized"/>
    /// <seealso cref="LantavoDatabaseManagement.FetchJobItemsForPendingQueue">LantavoDatabaseManagement.FetchJobItemsForPendingQueue</seealso>
    /// <seealso cref="LantavoJobItemHelperStatic.ConsolidateJobObjects(LantavoJobItem)"/>
    /// <seealso cref="InitializePendingJobs(IEnumerable{LantavoJobItem})">InitializePendingJobs</seealso>
    private void InitializePendingJobItemsQueue()
    {
      // The database fetch runs on a task so that initialization is not blocked. Access to the
      // database is still serialized with the other initialization steps through
      // _syncDatabaseAccess.
      Task.Run(delegate()
      {
        LantavoTracer.TraceInfo("Task to fetch the pending job items started.");
        LantavoNewTools.ConsoleWriteLine("Task to fetch the pending job items started.");

        // fetch the job items from database
        Collection<LantavoJobItem> jobItems;
        lock (_syncDatabaseAccess)
        {
          jobItems = LantavoDatabaseManagement.FetchJobItemsForPendingQueue();
        }

        Int32 count = jobItems.Count;
        // Job objects are consolidated before the items enter the queue, so the categorizer and
        // the priority comparer see their final state.
        foreach (var jobItem in jobItems)
          jobItem.ConsolidateJobObjects();

        // Rebuild the pending job queue.
        // All items will be added to the item queue one by one.
        InitializePendingJobs(jobItems);
        // The flag is set only after the queue has been rebuilt, so a reader that sees true also
        // sees the filled queue.
        IsPendingQueueInitialized = true;

        // now this tasks is complete
        OnPendingQueueInitialized();
        LantavoNewTools.ConsoleWriteLine("Task to fetch the pending job items finished. Count={0} Fetched={1}", _pendingJobs.Count, count);
        LantavoTracer.TraceInfo("Task to fetch the pending job items finished. Count={0} Fetched={1}", _pendingJobs.Count, count);
      }).WaitNot("InitializePendingJobItemsQueue");
    }

    /// <summary>
    /// Starts the initialization of the job manager's history queue in a separate task.
    /// </summary>
    /// <seealso cref="IsHistoryQueueInitialized"/>
    /// <seealso cref="LantavoDatabaseManagement.FetchJobItemsForHistoryQueue">LantavoDatabaseManagement.FetchJobItemsForHistoryQueue</seealso>
    /// <seealso cref="InitializeJobHistoryQueue(IEnumerable{LantavoJobItem})">InitializeJobHistoryQueue</seealso>
    private void InitializeHistoryJobItemsQueue()
    {
      // The history items are fetched on a task, in the same way as the pending queue, and access
      // to the database is serialized through _syncDatabaseAccess.
      Task.Run(delegate()
      {
        LantavoTracer.TraceInfo("Task to fetch the history job items started.");
        LantavoNewTools.ConsoleWriteLine("Task to fetch the history job items started.");

        // fetch the job items from database
        Collection<LantavoJobItem> jobItems;
        lock (_syncDatabaseAccess)
        {
          jobItems = LantavoDatabaseManagement.FetchJobItemsForHistoryQueue();
        }

        Int32 count = jobItems.Count;

        // Rebuild the job history queue.
        // All items will be added to the item queue one by one.
        InitializeJobHistoryQueue(jobItems);
        IsHistoryQueueInitialized = true;

        // now this tasks is complete
        OnHistoryQueueInitialized();
        LantavoNewTools.ConsoleWriteLine("Task to fetch the history job items finished. Count={0} Fetched={1}", _jobHistoryQueue.Count, count);
        LantavoTracer.TraceInfo("Task to fetch the history job items finished. Count={0} Fetched={1}", _jobHistoryQueue.Count, count);
      }).WaitNot("InitializeHistoryJobItemsQueue");
    }

    /// <summary>
    /// Starts the initialization of the job manager's storage queue in a separate task.
    /// </summary>
    /// <seealso cref="IsStoredQueueInitialized"/>
    /// <seealso cref="LantavoDatabaseManagement.FetchJobItemsForStoredQueue">LantavoDatabaseManagement.FetchJobItemsForStoredQueue</seealso>
    /// <seealso cref="InitializeStoredQueue(IEnumerable{LantavoJobItem})">InitializeStoredQueue</seealso>
    private void InitializeStoredJobItemsQueue()
    {
      // The stored items are fetched on a task, in the same way as the pending queue, and access
      // to the database is serialized through _syncDatabaseAccess.
      Task.Run(delegate()
      {
        LantavoTracer.TraceInfo("Task to fetch the stored job items started.");
        LantavoNewTools.ConsoleWriteLine("Task to fetch the stored job items started.");

        // fetch the job items from database
        Collection<LantavoJobItem> jobItems;
        lock (_syncDatabaseAccess)
        {
          jobItems = LantavoDatabaseManagement.FetchJobItemsForStoredQueue();
        }

        Int32 count = jobItems.Count;

        // Rebuild the storage queue.
        // All items will be added to the item queue one by one.
        InitializeStoredQueue(jobItems);
        IsStoredQueueInitialized = true;

        // now this tasks is complete
        OnStoredQueueInitialized();
        LantavoNewTools.ConsoleWriteLine("Task to fetch the stored job items finished. Count={0} Fetched={1}", _storedQueue.Count, count);
        LantavoTracer.TraceInfo("Task to fetch the stored job items finished. Count={0} Fetched={1}", _storedQueue.Count, count);
      }).WaitNot("InitializeStoredJobItemsQueue");
    }

    #region Threading
    /// <summary>Event method for timer elapse run time.</summary>
    /// <remarks>Can only be unregistered using <see cref="_initializationThreadTimer" />.</remarks>
    /// <param name="stateinfo">State object and in this case no longer used.</param>
    /// <exception cref="Exception">Unspecific possible exception of <see cref="BackgroundWorker.RunWorkerAsync()" /> .</exception>
    private void InitializationThreadTimer_OnTimedEvent(Object stateinfo)
    {
      // IsBusy is checked because RunWorkerAsync throws while the worker is still running, for
      // example when one pass takes longer than the interval.
      if (_initializationThread != null && !_initializationThread.CancellationPending && !_initializationThread.IsBusy)
        _initializationThread.RunWorkerAsync();
    }

    /// <summary>
    /// Event method for running thread that retries the initialization of the job manager.
    /// </summary>
    /// <param name="sender">Sender object.</param>
    /// <param name="e">Argument object.</param>
    /// <remarks>This method is registered to its thread using <see cref="_initializationThread" />.</remarks>
    private void InitializationThread_DoWork(Object sender, DoWorkEventArgs e)
    {
      // Setting Cancel on success or on a cancellation request is what makes the completed handler
      // stop the timer.
      if (_initializationThread.CancellationPending || InitializeJobManager())
        e.Cancel = true;
    }

    /// <summary>
    /// Event method for terminating thread that retries the initialization of the job manager.
    /// </summary>
    /// <param name="sender">Sender object.</param>
    /// <param name="e">Argument object.</param>
    /// <remarks>This method is registered to its thread using <see cref="_initializationThread" />.</remarks>
    private void InitializationThread_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
    {
      if (e.Error != null)
        LantavoTracer.TraceException(LantavoCommonResource.ThreadEndedWithException, "LantavoJobManager InitializationThread", e.Error.MessageAndType());
      // The retry timer is disposed once initialization has succeeded or a cancellation was
      // requested. Otherwise it keeps firing.
      if (Initialized || e.Cancelled || (_initializationThread != null && _initializationThread.CancellationPending))
        _initializationThreadTimer.Dispose();
    }
    #endregion
    #endregion
    #endregion

    #region Methods

    #region (private)

    #region Event calling
    /// <summary>Informs all clients that the job manager's initialization state changed.</summary>
    private void InformServerStatusChange()
    {
      _sessionManager.AddChangeInfoToAllClients(LantavoChanges.ServerStatusJobManagerInitializationIncremented);
    }

    /// <summary>Raises the <see cref="PendingJobsCollectionChanged" /> event.</summary>
    /// <seealso cref="LantavoCategorizedPrioritizedCollection.ReportCollectionChanged">LantavoCategorizedPrioritizedCollection.ReportCollectionChanged</seealso>
    /// <param name="e">Change event arguments.</param>
    private void OnPendingJobsCollectionChanged(NotifyCollectionChangedEventArgs e) { LantavoNewToolsPortable.Raise(PendingJobsCollectionChanged, this, e); }
    /// <summary>Raised when the pending jobs collection changed.</summary>
    public event EventHandler<NotifyCollectionChangedEventArgs> PendingJobsCollectionChanged;

    /// <summary>Raises the <see cref="PendingJobsQueueStatusChanged" /> event.</summary>
    private void OnPendingJobsQueueStatusChanged() { LantavoNewToolsPortable.Raise(PendingJobsQueueStatusChanged, this, EventArgs.Empty); }
    /// <summary>Raised when the pending jobs queue status changed.</summary>
    public event EventHandler<EventArgs> PendingJobsQueueStatusChanged;

    /// <summary>Raises the <see cref="PendingJobsChanged" /> event if the job manager is initialized.</summary>
    private void OnPendingJobsChanged()
    {
      // Before initialization has finished, this event is suppressed and only a warning is traced.
      if (Initialized)
        LantavoNewToolsPortable.Raise(PendingJobsChanged, this, new EventArgs());
      else
        LantavoTracer.TraceWarning("Try to fire {0}-event but {1}-manager is not yet initialized", "PendingJobsChanged", GetType().Name);
    }
    /// <summary>Raised when the pending jobs changed.</summary>
    public event EventHandler<EventArgs> PendingJobsChanged;

    /// <summary>Raises the <see cref="PendingJobsWaitingReasonsChanged" /> event.</summary>
    private void OnPendingJobsWaitingReasonsChanged() { LantavoNewToolsPortable.Raise(PendingJobsWaitingReasonsChanged, this, EventArgs.Empty); }
    /// <summary>Raised when the waiting reasons of pending jobs changed.</summary>
    public event EventHandler<EventArgs> PendingJobsWaitingReasonsChanged;

    /// <summary>Raises the <see cref="JobItemsDeleted" /> event.</summary>
    private void OnJobItemsDeleted(IEnumerable<LantavoJobItemSubset> jobItemSubsets)
    {
      LantavoNewToolsPortable.Raise(JobItemsDeleted, this, new LantavoJobItemSubsetsEventArgs(jobItemSubsets));
    }
    /// <summary>Raised when job items have been deleted.</summary>
    public event EventHandler<LantavoJobItemSubsetsEventArgs> JobItemsDeleted;

    /// <summary>Raises the <see cref="HistoryQueueInitialized" /> event.</summary>
    private void OnHistoryQueueInitialized()
    {
      LantavoNewToolsPortable.Raise(HistoryQueueInitialized, this, new EventArgs());
    }
    /// <summary>Raised when the history queue has been initialized.</summary>
    public event EventHandler<EventArgs> HistoryQueueInitialized;

    /// <summary>Raises the <see cref="PendingQueueInitialized" /> event.</summary>
    private void OnPendingQueueInitialized()
    {
      LantavoNewToolsPortable.Raise(PendingQueueInitialized, this, new EventArgs());
    }
    /// <summary>Raised when the pending queue has been initialized.</summary>
    public event EventHandler<EventArgs> PendingQueueInitialized;

    /// <summary>Raises the <see cref="StoredQueueInitialized" /> event.</summary>
    private void OnStoredQueueInitialized()
    {
      LantavoNewToolsPortable.Raise(StoredQueueInitialized, this, new EventArgs());
    }
    /// <summary>Raised when the stored queue has been initialized.</summary>
    public event EventHandler<EventArgs> StoredQueueInitialized;
    #endregion

    #region Queueing Collecting all methods that handle the pending queue, history queue and computing this stuff.

    #region The pending job item queue management

    #region Managing queue and its item

    #region Helper methods
    /// <summary>Raises the <see cref="QueryJobItemsDelete" /> event.</summary>
    private void OnQueryJobItemsDelete(Int64 targetId, IEnumerable<Int64> jobItemIds, LantavoProcessingStatuses newStatus)
    {
      LantavoNewToolsPortable.Raise(QueryJobItemsDelete, this, new LantavoQueryJobItemsDeleteEventArgs(targetId, jobItemIds, newStatus));
    }
    /// <summary>Raises the <see cref="QueryJobItemsDelete" /> event.</summary>
    private void OnQueryJobItemsDelete(Int64 targetId, Int64 jobItemId, LantavoProcessingStatuses newStatus)
    {
      LantavoNewToolsPortable.Raise(QueryJobItemsDelete, this, new LantavoQueryJobItemsDeleteEventArgs(targetId, jobItemId, newStatus));
    }
    /// <summary>Raised when the deletion of jobs from a target is queried.</summary>
    public event EventHandler<LantavoQueryJobItemsDeleteEventArgs> QueryJobItemsDelete;
    #endregion
    #endregion
    #endregion
    #endregion
    #endregion
    #region (public)

    #region Jobs and jobs' operations
    #region Methods

    /// <summary>
    /// Construct a new job item and send it with a callback to the requesting client.
    /// </summary>
    /// <param name="clientId">ID of client that will receive the callback.</param>
    /// <param name="customId">
    /// Custom ID used as correlation ID to recognize the callback when it is handled by the client.
    /// </param>
    /// <param name="templateOptions">Matrix of template requirements.</param>
    /// <param name="clientType">Type of client that requests the job.</param>
    /// <exception cref="ObjectDisposedException">Object has been disposed and cannot be used anymore.</exception>
    /// <exception cref="InvalidOperationException"><see cref="ILantavoSingleton.Initialized" /> is false.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="templateOptions"/> is null.</exception>
    public void ConstructNewJobItem(Guid clientId, Guid customId, LantavoTemplateRequestOption templateOptions, LantavoClientTypes clientType)
    {
      if (_disposed)
        throw new ObjectDisposedException(GetType().FullName);
      if (!Initialized)
        throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
      if (templateOptions == null)
        throw new ArgumentNullException("templateOptions");

      // The job is built and returned through a client callback on a task, not returned to the
      // caller. Argument and state checks happen first, so they still throw synchronously.
      Task.Run(delegate()
      {
        // the new job with the specified template
        var jobItem = LantavoJobItemHelperStatic.CreateJobItemStructure();
        // If the creator type is unset, or does not include the requesting client type, it is set
        // to the requesting client type. A mismatch is also traced.
        if (jobItem.JobCreatorType == LantavoClientTypes.None)
        {
          jobItem.JobCreatorType = clientType;
        }
        else 
        if (!jobItem.JobCreatorType.HasAny(clientType))
        {
          LantavoTracer.TraceWarning("Client of type {0} has incorrectly submitted a job of type {1} ", clientType, jobItem.JobCreatorType);
          jobItem.JobCreatorType = clientType;
        }

        // Obtain or create template
        LantavoJobTemplate template;
        switch (templateOptions.RequestedTemplateType)
        {
          case LantavoTemplateType.StandardTemplate:
            template = _templateManager.GetDefaultTemplate(templateOptions.JobType);
            break;
          // An unknown template ID falls back to the default template for the job type.
          case LantavoTemplateType.TemplateFromIdOrStandardTemplate:
            template = _templateManager.GetTemplate(templateOptions.TemplateId);
            if (template == null)
              template = _templateManager.GetDefaultTemplate(templateOptions.JobType);
            break;
          case LantavoTemplateType.LatestTemplateOrStandardTemplate:
            try
            {
              template = _templateManager.GetLastJobTemplate(clientId, templateOptions.JobType);
            }
            catch (ArgumentException)
            {
              template = null;
            }
            if (template == null)
              template = _templateManager.GetDefaultTemplate(templateOptions.JobType);
            break;
          // An unknown request type leaves the template null, and the client receives
          // TemplateNotFound.
          default:
            template = null;
            break;
        }

        if (template != null)
        {
          LantavoJobItem templateJob = null;
          // A working template replaces the one that was found. Its job item is also sent back to
          // the client, and its ID is the one reported in the callback.
          if (templateOptions.CreateWorkingTemplate)
          {
            template = _templateManager.ConstructWorkingTemplate(template.Id);
            templateJob = template.JobItem;
          }

          jobItem.FillJobItemFromJobTemplate(template.JobItem);
          // The requested job type is set after the template has been applied, so it wins over any
          // job type copied from the template.
          jobItem.JobType = templateOptions.JobType;

          // Send callback to service (session) for job item structure
          _callbackManager.Execute(clientId,
            delegate(ILantavoServiceCallback service)
            {
              service.ServiceCallbackHandleJobItemResult(
                LantavoJobItemResult.Success, customId, jobItem, template.Id, templateJob);
            });
        }
        else
        {
          _callbackManager.Execute(clientId, delegate(ILantavoServiceCallback service)
          {
            service.ServiceCallbackHandleJobItemResult(
              LantavoJobItemResult.TemplateNotFound, customId, null, Guid.Empty, null);
          });
          // The format indexes put customId last in the message, even though it is the first
          // argument.
          LantavoTracer.TraceError("No template available for the given job type '{1}' or the given template id '{2}' (customID '{0}').",
            customId, templateOptions.JobType, templateOptions.TemplateId);

        }
      }).WaitNot("LantavoJobManager.ConstructNewJobItem");
    }
    #endregion
    #endregion
    #endregion
    #endregion
  }
}
