/*
 * Drives the host printer's power state from several sources: a schedule-based up/down timer, an
 * idle timer with per-state limits, job and target-manager events, operator log on/off, and
 * Windows power and time events. Every state request goes through DoSetPowerState, which maps the
 * idle timer's names to the printer's own, hands the request to the power state sub manager and
 * arms a 10 s check that re-sends it until the printer reports that state. Entering cold sleep
 * arms a 30 s delay, after which the controller may be suspended. Shared fields are guarded by
 * _lockTimer, and Initialize must be called once after construction before the public request
 * methods will run.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using Microsoft.Win32;
using Ninject;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Implements power save logic for the printer
    /// </summary>
    public sealed class LantavoPowerSaveManager : ILantavoPowerSaveManager
    {
        /// <summary>
        /// Retry interval for printers that do not reach the wanted power consumption state
        /// </summary>
        private const Int32 POWER_CHANGE_RETRY_INTERVAL = 10000;

        /// <summary>
        /// Duration the power save manager waits before issuing a suspend command
        /// </summary>
        private const Int32 SLEEPING_TIME_BEFORE_SUSPEND = 1000;

        /// <summary>
        /// Delay before suspend command is issued after a "cold state" has been detected
        /// </summary>
        private const Int32 SUSPEND_DELAY = 30000; // 30s

        /// <summary>
        /// Delay to wake up printer if more time is needed after a detected scan job
        /// </summary>
        private const Int32 WAKEUP_PRINTER_DELAY = 100; // 100ms

        /// <summary>
        /// The activities indicating not idle
        /// </summary>
        private const LantavoPrinterActivities PRINTER_ACTIVITIES_INDICATING_NOT_IDLE = LantavoPrinterActivities.Printing
                                                                                  | LantavoPrinterActivities.Warming
                                                                                  | LantavoPrinterActivities.Testing;

        /// <summary>
        /// Instance of setting manager interface
        /// </summary>
        private readonly ILantavoSettingManager _settingManager;

        /// <summary>
        /// Instance of callback manager interface
        /// </summary>
        private readonly ILantavoCallbackManager<ILantavoServiceCallback> _callbackManager;

        /// <summary>
        /// Instance of job manager interface
        /// </summary>
        private readonly ILantavoJobManager _jobManager;
        /// <summary>
        /// Used to count logged-on remote clients and as the source of the log on and log off
        /// events that feed _anyRemoteClientsAreLoggedOn.
        /// </summary>
        private readonly ILantavoSessionManager _sessionManager;

        /// <summary>
        /// Instance of target manager interface
        /// </summary>
        private readonly ILantavoTargetManager _targetManager;

        /// <summary>
        /// Instance of the lantavo printer class
        /// </summary>
        private LantavoInstalledPrinter _hostPrinter;


        /// <summary>
        /// Contains the error states of the printer
        /// </summary>
        private LantavoPrinterErrors _hostPrinterErrors;

        /// <summary>
        /// Instance of the configured power save setting
        /// </summary>
        private readonly LantavoPowerSaveSetting _powerSaveSetting;

        /// <summary>
        /// Instance of power up down timer
        /// </summary>
        private readonly LantavoPowerUpDownTimer _powerUpDownTimer;

        /// <summary>
        /// Instance of power idle timer
        /// </summary>
        private readonly LantavoPowerIdleTimer _powerIdleTimer;

        /// <summary>
        /// Member for the state of the up down timer
        /// </summary>
        private Boolean _upDownTimerActive;

        /// <summary>
        /// Member for the state of the idle timer
        /// </summary>
        private Boolean _idleTimerActive;

        /// <summary>
        /// Recomputed from the session manager on each relevant log on and on every log off, and
        /// stays false until the first such event. While it is true, TrySuspendStateTimerCallback
        /// never suspends the controller.
        /// </summary>
        private Boolean _anyRemoteClientsAreLoggedOn;

        /// <summary>
        /// Member to hold the power save sub power state manager object
        /// </summary>
        private readonly LantavoPrinterPowerStateSubManager _printerPowerStateSubManager;

        /// <summary>
        /// Timer to delay suspend until a certain duration has passed
        /// </summary>
        private readonly Timer _timerToDelaySuspend;

        /// <summary>
        /// Timer to wake up printer if scan jobs arrive
        /// </summary>
        private readonly Timer _timerToWakeUpPrinter;

        /// <summary>
        /// The intended power state
        /// </summary>
        private LantavoPrinterPowerState _intendedPowerState;

        /// <summary>
        /// Timer to test if the printer has reached its state
        /// </summary>
        private readonly Timer _powerStateChangeTimer;

        /// <summary>
        /// Timer lock object
        /// </summary>
        private readonly Object _lockTimer = new Object();

        /// <summary>
        /// Monitor to prevent parallel helper calls
        /// </summary>
        private readonly Object _timeChangedHelperMonitor = new Object();

        /// <summary>
        /// Indicates if instance is disposed
        /// </summary>
        private Boolean _disposed = false;

        /// <returns>
        /// Current state of the power state property.
        /// </returns>
        public LantavoPrinterPowerState PrinterPowerState
        {
            get
            {
                // Takes the same lock as every state change in this class, so a caller never reads
                // the sub manager's state while a change is in progress.
                lock (_lockTimer)
                {
                    return _printerPowerStateSubManager.PrinterPowerState;
                }
            }
        }

        /// <summary>
        /// Set once by Initialize and never cleared, so after Dispose the public methods fail on
        /// the disposed check instead of the initialization check.
        /// </summary>
        public Boolean Initialized { get; private set; }

        #region Ctor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="settingManager">Instance of setting manager</param>
        /// <param name="callbackManager">Instance of callback manager</param>
        /// <param name="targetManager">Instance of target manager</param>
        /// <param name="jobManager">Instance of job manager</param>
        /// <param name="sessionManager">Instance of session manager</param>
        [Inject]
        public LantavoPowerSaveManager(ILantavoSettingManager settingManager,
                                ILantavoCallbackManager<ILantavoServiceCallback> callbackManager,
                                ILantavoTargetManager targetManager,
                                ILantavoJobManager jobManager,
                                ILantavoSessionManager sessionManager)
        {
            // store settingManager instance
            _settingManager = settingManager ?? throw new ArgumentNullException(nameof(settingManager));

            // store callbackManager instance
            _callbackManager = callbackManager ?? throw new ArgumentNullException(nameof(callbackManager));

            // store jobManager instance
            _jobManager = jobManager ?? throw new ArgumentNullException(nameof(jobManager));

            // store sessionManager instance
            _sessionManager = sessionManager ?? throw new ArgumentNullException(nameof(sessionManager));

            // store targetManager instance
            _targetManager = targetManager ?? throw new ArgumentNullException(nameof(targetManager));

            // subscribe to event
            _targetManager.TargetChanged += TargetManager_TargetChanged;

            // subscribe wake up printer event
            _targetManager.WakeUpPrinterNeeded += TargetManager_WakeUpPrinterNeeded;

            // Built from the same target and callback managers this class received. It reports
            // PrinterPowerState, carries out SetPrinterPowerState, and is initialized in
            // Initialize and disposed in Dispose.
            _printerPowerStateSubManager = new LantavoPrinterPowerStateSubManager(targetManager, callbackManager);

            // register for printer update events
            RegisterPrinter(_targetManager.HostPrinter);

            // store power save setting
            _powerSaveSetting = _settingManager.ServerSetting.SystemSetting.PowerSaveSetting;

            // Create instance of power up down timer
            _powerUpDownTimer = new LantavoPowerUpDownTimer(_powerSaveSetting.PowerSaveUpDownSetting, SLEEPING_TIME_BEFORE_SUSPEND);

            // Per-state limits for the idle timer: 5 minutes for Warm and 30 minutes for
            // ColdSleep.
            var idleMaximums = new Dictionary<LantavoPrinterPowerState, TimeSpan>
            {
                { LantavoPrinterPowerState.Warm, new TimeSpan(0, 5, 0) },
                { LantavoPrinterPowerState.ColdSleep, new TimeSpan(0, 30, 0) },
            };
            // GetLatestClientActivityDateTime is passed as a delegate, so the idle timer can ask
            // for the newest client or printer activity whenever it needs it.
            _powerIdleTimer = new LantavoPowerIdleTimer(
                _powerSaveSetting, idleMaximums,
                GetLatestClientActivityDateTime);

            // Create instance of delay suspend timer
            _timerToDelaySuspend = new Timer(TrySuspendStateTimerCallback, null, Timeout.Infinite, Timeout.Infinite);

            // All three System.Threading timers are created with Timeout.Infinite for both due
            // time and period, so none fires until Change arms it as a one-shot.
            _powerStateChangeTimer = new Timer(CheckPowerStateChangeDoneCallback, null, Timeout.Infinite, Timeout.Infinite);

            // Create instance of wake up printer timer
            _timerToWakeUpPrinter = new Timer(WakeUpPrinterCallback, null, Timeout.Infinite, Timeout.Infinite);

            //Register propertyChanged event handler to detect changes of setting
            _powerSaveSetting.PropertyChanged += PowerSaveSetting_PropertyChanged;     

            // Subscribe to UpDownTimerElapsedEvents
            _powerUpDownTimer.UpDownTimerElapsedEvent += PowerUpDownTimer_UpDownTimerElapsedEvent;

            // Subscribe to IdleTimerElapsedEvents
            _powerIdleTimer.IdleTimerElapsedEvent += PowerIdleTimer_IdleTimerElapsedEvent;

            // Subscribe to Job Engine event
            _jobManager.PendingJobsCollectionChanged += JobManager_PendingJobsCollectionChanged;

            // Subscribe to Job Engine event
            _jobManager.PendingJobsChanged += JobManager_PendingJobsChanged;

            // subscribe to operator client events
            _sessionManager.ClientLogOn += SessionManager_ClientLogOn;
            // Log off is handled without the client-type filter that log on uses, and it also arms
            // the suspend delay.
            _sessionManager.ClientLogOff += SessionManager_ClientLogOff;

            // subscribe to local windows power management service
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

            // subscribe to local windows time change service
            SystemEvents.TimeChanged += SystemEvents_TimeChanged;

            // subscribe to server time change service
            _settingManager.ServerTimeChanged += SettingManager_ServerTimeChanged;
        }
        #endregion

        #region initialize

        /// <summary>
        /// Need to call the Initialize function before using any other functionality
        /// </summary>
        public void Initialize()
        {
            // A second call throws, so the sub manager and the timers are never initialized twice.
            if (Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonAlreadyInitialized, GetType().FullName));
            }

            // Initialized is checked before _disposed here, while the other public methods check
            // them the other way round.
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            lock (_lockTimer)
            {
                Initialized = true;

                // The sub manager is initialized under the lock before the timers start, so a
                // timer event cannot act on a sub manager that is not ready.
                _printerPowerStateSubManager.Initialize();

                // Both cached timer flags start false, so this call only restarts the timers whose
                // type flag is currently set; disabled timers are not touched. A non-delayed
                // restart is used because there is no settings change in progress.
                UpdateTimer(delayed: false);
            }
        }
        #endregion

        #region interface functions

        /// <summary>
        /// Resets the start value of the idle timer
        /// </summary>
        [Obsolete("Not used anywhere")]
        public void PowerSaveTimerReset()
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            lock (_lockTimer)
            {
                // Restarts the idle timer from the state the printer currently reports, not from
                // any intended state.
                _powerIdleTimer.RestartIdleTimer(_printerPowerStateSubManager.PrinterPowerState);
            }
        }

        /// <summary>
        /// InformPowerModeChanged
        /// </summary>
        public void InformPowerModeChanged(LantavoPowerMode mode)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            lock (_lockTimer)
            {
                // Only Suspend keeps its meaning; every other LantavoPowerMode value is treated as
                // Resume and handled the same way as the matching Windows power event.
                if (mode == LantavoPowerMode.Suspend)
                {
                    HandlePowerModeChangedInternal(PowerModes.Suspend);
                }
                else
                {
                    HandlePowerModeChangedInternal(PowerModes.Resume);
                }
            }
        }

        /// <summary>
        /// Request a power mode change
        /// </summary>
        /// <param name="printerPowerState">The printer power state to switch to</param>
        public void ChangePrinterPowerStateRequest(LantavoPrinterPowerState printerPowerState)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // The request is traced before the lock is taken, so the trace is written even while
            // another thread holds the lock.
            LantavoTracer.TraceInfo($"Requesting power state change to {printerPowerState}");

            lock (_lockTimer)
            {
                // The printer state is requested first, then the idle timer restarts from the
                // requested value as passed in (for example Idle), not from the mapped value
                // (Ready) that DoSetPowerState sends to the printer.
                DoSetPowerState(printerPowerState);

                _powerIdleTimer.RestartIdleTimer(printerPowerState);
            }
        }

        /// <summary>
        /// Sets the last detected user activity
        /// </summary>
        /// <param name="lastActivityDateTime">The current user activity</param>
        public void SetLastActivityDateTime(DateTime lastActivityDateTime)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            lock (_lockTimer)
            {
                // The date is handed to the idle timer without a range check.
                _powerIdleTimer.UpdateIdleTimer(lastActivityDateTime);
            }
        }

        #endregion

        #region private functions

        /// <summary>
        /// Sends one power state request and schedules its check. The same path is used by public
        /// requests, timer events, error recovery and wake-ups, so every request gets the retry
        /// behaviour.
        /// </summary>
        private void DoSetPowerState(LantavoPrinterPowerState intendedPowerState)
        {
            // The idle timer's Idle and Warm are what the printer reports as Ready and WarmSleep.
            intendedPowerState = intendedPowerState == LantavoPrinterPowerState.Idle ? LantavoPrinterPowerState.Ready : intendedPowerState == LantavoPrinterPowerState.Warm ? LantavoPrinterPowerState.WarmSleep : intendedPowerState;
            // The mapped value is stored, so the later check compares it against what the printer
            // reports. For example, a request for Idle is stored as Ready and is compared with
            // Ready.
            _intendedPowerState = intendedPowerState;

            _printerPowerStateSubManager.SetPrinterPowerState(intendedPowerState);

            // Re-arming the one-shot replaces any earlier due time, so only the most recent
            // request is checked, 10 000 ms after it was made.
            _ = _powerStateChangeTimer.Change(POWER_CHANGE_RETRY_INTERVAL, -1);
        }

        /// <summary>
        /// Compares the printer's previous and current error flags, and brings the printer out of
        /// warm sleep once its errors clear.
        /// </summary>
        private void CheckPrinterState()
        {
            // This stays NoError when there is no host printer, no state info or state, or the
            // state is not a LantavoPrinterStateBidi.
            var hostPrinterErrors = LantavoPrinterErrors.NoError;
            // If the printer, its state info or the state is null, or the state is not
            // LantavoPrinterStateBidi, the printer counts as NoError.
            if (_hostPrinter?.PrinterStateInfo?.State is LantavoPrinterStateBidi currentState)
            {
                hostPrinterErrors = currentState.Errors;
            }

            LantavoTracer.TraceInfo($"Errors: {_hostPrinterErrors} -> {hostPrinterErrors}");

            // Acts only on a transition. If the printer reports WarmSleep, the stored errors were
            // not NoError and the current errors are NoError, Idle is requested (sent as Ready).
            // Errors that stay clear, or a printer in any other state, cause no request.
            if (_printerPowerStateSubManager.PrinterPowerState == LantavoPrinterPowerState.WarmSleep
                && _hostPrinterErrors != LantavoPrinterErrors.NoError
                && hostPrinterErrors == LantavoPrinterErrors.NoError)
            {
                // Leave warm state
                LantavoTracer.TraceInfo("Warm -> Idle");
                DoSetPowerState(LantavoPrinterPowerState.Idle);
                _powerIdleTimer.RestartIdleTimer(LantavoPrinterPowerState.Idle);
            }

            // The current errors become the baseline for the next comparison on every call,
            // whether or not a transition happened.
            _hostPrinterErrors = hostPrinterErrors;
        }

        /// <summary>
        /// Unregister old printer and register new printer for update events
        /// </summary>
        /// <param name="printer"></param>
        private void RegisterPrinter(LantavoInstalledPrinter printer)
        {
            // Returns without doing anything when the same printer instance is passed again, so
            // repeated target events do not resubscribe or re-check errors.
            if (printer != _hostPrinter)
            {
                // Register from old printer
                if (_hostPrinter != null)
                {
                    LantavoTracer.TraceInfo("Unregister: " + _hostPrinter.DisplayName);
                    // Removes the handler from the old printer's state object, so its Errors and
                    // Activities changes stop reaching this class.
                    _hostPrinter.PrinterStateInfo.State.PropertyChanged -= PrinterStateInfo_State_PropertyChanged;
                }

                // Register to new printer
                _hostPrinter = printer;

                if (_hostPrinter != null)
                {
                    LantavoTracer.TraceInfo("Register: " + _hostPrinter.DisplayName);
                    // Only this printer's state object is observed. The handler reads
                    // _hostPrinter, which this method has just updated.
                    _hostPrinter.PrinterStateInfo.State.PropertyChanged += PrinterStateInfo_State_PropertyChanged;
                }

                // Sets the error baseline for the new printer. With a null printer the baseline
                // becomes NoError.
                CheckPrinterState();
            }
        }

        private void CheckIfAnyRemoteClientsAreLoggedOn()
        {
            var clients = _sessionManager.GetClientsByType(LantavoClientTypes.Remote);
            // Any nonzero count of remote clients blocks suspend. Simple print clients are
            // filtered out only on log on, in SessionManager_ClientLogOn.
            _anyRemoteClientsAreLoggedOn = clients.Count != 0;
        }

        /// <summary>
        /// Arms or re-arms the one-shot suspend delay. Each call in the 30 s window pushes the
        /// deadline out again, so several triggers in a row lead to a single check 30 s after the
        /// last one.
        /// </summary>
        private void TrySuspendState()
        {
            //Update the SuspendTimer
            if (_timerToDelaySuspend.Change(SUSPEND_DELAY, -1))
            {
                LantavoTracer.TraceInfo("Updated the delay suspend timer. The system will start suspend in 30sec.");
            }
            else
            {
                LantavoTracer.TraceError("Could not update the timer to delay suspend.");
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the 30 s delay expires. It takes _lockTimer, then the
        /// up/down timer's lock, then the idle timer's lock. Code that takes more than one of these
        /// locks should use the same order.
        /// </summary>
        private void TrySuspendStateTimerCallback(Object state)
        {
            // Either timer can set this. Both are checked and traced independently, so both traces
            // can appear in one run.
            var suspendStateRescheduled = false;

            lock (_lockTimer)
            {
                lock (_powerUpDownTimer.Lock)
                {
                    lock (_powerIdleTimer.Lock)
                    {
                        // The idle path requests suspend only when all four checks pass: the cold
                        // sleep idle timer type is enabled, its ColdSleep event is active, the
                        // idle timer's own tracked state is ColdSleep, and suspend is enabled for
                        // that timer.
                        if (_powerSaveSetting.PowerSaveTimerTypes.HasFlag(LantavoPowerSaveTimerTypes.ColdSleepIdleTimer)) // Cold sleep idle timer enabled?
                        {
                            if (_powerSaveSetting.PowerSaveIdleEvents[LantavoPrinterPowerState.ColdSleep].Active) // Cold sleep timer active?
                            {
                                if (_powerIdleTimer.ActualPrinterPowerState == LantavoPrinterPowerState.ColdSleep) // Printer reported to be in cold sleep?
                                {
                                    if (_powerSaveSetting.PowerSaveColdSleepIdleTimerSuspendStateEnabled) // Cold sleep idle timer suspend state enabled?
                                    {
                                        LantavoTracer.TraceInfo("Idle timer: Request suspend state.");
                                        suspendStateRescheduled = true;
                                    }
                                    else
                                    {
                                        LantavoTracer.TraceInfo("Idle timer: Suspending controller is switched off.");
                                    }
                                }
                                else
                                {
                                    LantavoTracer.TraceInfo("Idle timer: Not in ColdSleep-state.");
                                }
                            }
                            else
                            {
                                LantavoTracer.TraceInfo("Idle timer: Cold sleep idle timer is switched off.");
                            }
                        }

                        if (_powerSaveSetting.PowerSaveTimerTypes.HasFlag(LantavoPowerSaveTimerTypes.UpDownTimer)) // Up down timer enabled?
                        {
                            // This is true when at least one configured up/down event is active.
                            // An empty event collection counts as switched off.
                            if (_powerSaveSetting.PowerSaveUpDownSetting.PowerSaveUpDownEvents.Any(x => x.Value.Active)) // Up down timer active at least for one entry?
                            {
                                // This is the up/down timer's own view of the schedule, which can
                                // differ from what the printer reports.
                                if (_powerUpDownTimer.ActualUpDownState == LantavoUpDownState.Down) // Printer reported to be in down state?
                                {
                                    LantavoTracer.TraceInfo("UpDown timer: Request suspend state.");
                                    suspendStateRescheduled = true;
                                }
                                else
                                {
                                    LantavoTracer.TraceInfo("UpDown timer: Not in Down-state.");
                                }
                            }
                            else
                            {
                                LantavoTracer.TraceInfo("UpDown timer: Timer is switched off.");
                            }
                        }

                        // A request from either timer is still gated twice: no remote clients may
                        // be logged on, and the sub manager, not the idle timer, must report that
                        // the printer is in ColdSleep.
                        if (suspendStateRescheduled)
                        {
                            if (!_anyRemoteClientsAreLoggedOn)
                            {
                                if (_printerPowerStateSubManager.PrinterPowerState == LantavoPrinterPowerState.ColdSleep)
                                {
                                    LantavoTracer.TraceInfo("Suspending controller due to cold sleep request...");

                                    // Waits 1000 ms while still holding all three locks, so every
                                    // other event handler in this class blocks for that time.
                                    Thread.Sleep(SLEEPING_TIME_BEFORE_SUSPEND);

                                    // The resume trace below is written only after this call
                                    // returns.
                                    LantavoPowerSaveTimer.SetSuspendState();

                                    LantavoTracer.TraceInfo("...Resumed controller.");
                                }
                                else
                                {
                                    LantavoTracer.TraceWarning("Not suspending the controller because the H/W is not in cold sleep mode.");
                                }
                            }
                            else
                            {
                                LantavoTracer.TraceWarning("Not suspending the controller because remote clients are still logged on.");
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceInfo("Not suspending the controller because idle or up/down timer doesn't request suspend state.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs 10 s after the last DoSetPowerState. If the printer has not reached the stored
        /// target, the request is sent again, which re-arms this timer. Retries repeat every 10 s
        /// until the states match. Example: target Ready, reported WarmSleep, so the request is
        /// re-sent; target Ready, reported Ready, so the target is cleared.
        /// </summary>
        private void CheckPowerStateChangeDoneCallback(Object state)
        {
            lock (_lockTimer)
            {
                var printerPowerState = _printerPowerStateSubManager.PrinterPowerState;

                // None means no request is pending, so a callback with no target only clears the
                // field again.
                if (_intendedPowerState != LantavoPrinterPowerState.None
                    && _intendedPowerState != printerPowerState)
                {
                    LantavoTracer.TraceInfo(
                        $"Printer did not reach power state {_intendedPowerState} after {POWER_CHANGE_RETRY_INTERVAL} ms, still at {printerPowerState}. Trying again.");

                    DoSetPowerState(_intendedPowerState);
                }
                else
                {
                    // Clearing the target means that a later spurious callback does not retry an
                    // old request.
                    _intendedPowerState = LantavoPrinterPowerState.None;
                }
            }
        }

        private void WakeUpPrinterCallback(Object state)
        {
            lock (_lockTimer)
            {
                // Runs on a thread-pool thread 100 ms after pending jobs were found, and takes the
                // shared lock because WakeUpPrinter changes the intended state and restarts the
                // idle timer.
                WakeUpPrinter();
            }
        }

        /// <summary>
        /// Restarts the up/down timer only when its enable flag differs from the cached value, so
        /// repeated settings events with no real change are ignored. Example: the flag is turned
        /// off while the cache is true, so the cache becomes false and the timer is restarted with
        /// false.
        /// </summary>
        private void UpdateUpDownTimer(Boolean delayed)
        {
            var upDownTimerEnabled = _powerSaveSetting.PowerSaveTimerTypes.HasFlag(LantavoPowerSaveTimerTypes.UpDownTimer);

            if (upDownTimerEnabled != _upDownTimerActive)
            {
                _upDownTimerActive = upDownTimerEnabled;

                // The delayed variant is used when a settings change is still taking effect. The
                // immediate variant is used at initialization.
                if (delayed)
                {
                    _powerUpDownTimer.RestartEventTimerDelayed(_upDownTimerActive);
                }
                else
                {
                    _powerUpDownTimer.RestartEventTimer(_upDownTimerActive);
                }
            }
        }

        /// <summary>
        /// Works the same way as UpdateUpDownTimer, for the cold sleep idle timer type and its own
        /// cached flag.
        /// </summary>
        private void UpdateIdleTimer(Boolean delayed)
        {
            var idleTimerEnabled = _powerSaveSetting.PowerSaveTimerTypes.HasFlag(LantavoPowerSaveTimerTypes.ColdSleepIdleTimer);

            if (idleTimerEnabled != _idleTimerActive)
            {
                _idleTimerActive = idleTimerEnabled;

                if (delayed)
                {
                    _powerIdleTimer.RestartIdleTimerDelayed(_idleTimerActive);
                }
                else
                {
                    _powerIdleTimer.RestartIdleTimer(_idleTimerActive);
                }
            }
        }

        /// <summary>
        /// The up/down timer is always updated before the idle timer, with the same delayed choice
        /// for both.
        /// </summary>
        private void UpdateTimer(Boolean delayed)
        {
            UpdateUpDownTimer(delayed);
            UpdateIdleTimer(delayed);
        }

        /// <summary>
        /// Returns the newest activity time, in local time, from all clients that answer a ping. It
        /// returns DateTime.Now if the printer is busy, and DateTime.MinValue if no client reports
        /// a time and the printer is not busy.
        /// </summary>
        private DateTime GetLatestClientActivityDateTime()
        {
            var latestTime = DateTime.MinValue;

            try
            {
                // Clients of every type are asked, not only remote ones.
                foreach (var clientId in _callbackManager.GetClientIds(LantavoClientTypes.All))
                {
                    try
                    {
                        // A client that fails the ping is skipped without a callback. An
                        // InvalidOperationException from one client is traced, and the loop moves
                        // on to the next client.
                        if (_callbackManager.TryPing(clientId))
                        {
                            var lastActivityUniversalDateTime = _callbackManager.Execute(clientId, service => service.ServiceCallbackRequestLastActivityDateTime());
                            // A value of DateTime.MinValue means that client has no activity. It
                            // is ignored so the conversion and comparison below only see real
                            // times.
                            if (lastActivityUniversalDateTime > DateTime.MinValue)
                            {
                                // ToLocalTime treats an Unspecified kind as UTC and leaves a Local
                                // kind unchanged. Example: two clients at 10:00 and 10:05 UTC give
                                // the 10:05 value, converted to local time.
                                var lastActivityLocalDateTime = lastActivityUniversalDateTime.ToLocalTime();
                                LantavoTracer.TraceInfo($" lastActivityUniversalDateTime {lastActivityUniversalDateTime}");
                                LantavoTracer.TraceInfo($" lastActivityLocalDateTime {lastActivityLocalDateTime}");

                                if (lastActivityLocalDateTime > latestTime)
                                {
                                    latestTime = lastActivityLocalDateTime;
                                }
                            }
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        LantavoTracer.TraceExceptionMessageAndType(ex);
                    }
                }

                if (_hostPrinter != null)
                {
                    // Printing, warming or testing counts as activity at this moment, which
                    // overrides any older client time.
                    if (_hostPrinter.PrinterStateInfo.State.Activities.HasAny(PRINTER_ACTIVITIES_INDICATING_NOT_IDLE))
                    {
                        latestTime = DateTime.Now;
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }

            return latestTime;
        }

        /// <summary>
        /// Only Resume has an effect: it requests Idle and restarts both timers using their
        /// overloads without arguments. Suspend, StatusChange and unknown modes are ignored.
        /// Callers hold _lockTimer.
        /// </summary>
        private void HandlePowerModeChangedInternal(PowerModes mode)
        {
            switch (mode)
            {
                case PowerModes.Suspend:
                    break;
                case PowerModes.Resume:
                    DoSetPowerState(LantavoPrinterPowerState.Idle);
                    _powerUpDownTimer.RestartEventTimer();
                    _powerIdleTimer.RestartIdleTimer();
                    break;
                case PowerModes.StatusChange:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Restarts both timers after a clock change. Monitor.TryEnter does not wait, so if another
        /// time change is already being handled, this call is dropped rather than queued. For
        /// example, a system and a server time change arriving together lead to one restart.
        /// </summary>
        private void TimeChangedHelper()
        {
            var acquiredMonitor = false;

            try
            {
                acquiredMonitor = Monitor.TryEnter(_timeChangedHelperMonitor);
                if (acquiredMonitor)
                {
                    LantavoTracer.TraceInfo("Acquired");

                    // The shared lock is taken inside the helper's monitor, so the two locks are
                    // always acquired in this order.
                    lock (_lockTimer)
                    {
                        _powerUpDownTimer.RestartEventTimer();
                        _powerIdleTimer.RestartIdleTimer();
                    }
                }
                else
                {
                    LantavoTracer.TraceInfo("Not acquired");
                }
            }
            finally
            {
                if (acquiredMonitor)
                {
                    Monitor.Exit(_timeChangedHelperMonitor);
                }
            }
        }

        /// <summary>
        /// Requests Idle (sent as Ready) and restarts the idle timer from Idle, so the printer gets
        /// a full idle period before the timer can send it back to sleep.
        /// </summary>
        private void WakeUpPrinter()
        {
            LantavoTracer.TraceInfo("Cancel sleep");

            DoSetPowerState(LantavoPrinterPowerState.Idle);

            _powerIdleTimer.RestartIdleTimer(LantavoPrinterPowerState.Idle);
        }

        #endregion

        #region events

        private void TargetManager_WakeUpPrinterNeeded(object sender, EventArgs e)
        {
            try
            {
                // Goes through the public method, so before Initialize or after Dispose it throws,
                // and the exception is only traced.
                ChangePrinterPowerStateRequest(LantavoPrinterPowerState.Idle);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Target manager TargetChanged event handler
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        private void TargetManager_TargetChanged(object sender, LantavoTargetChangedEventArgs e)
        {
            try
            {
                lock (_lockTimer)
                {
                    // Job, organizational unit or host printer name changes re-check which printer
                    // is the host. RegisterPrinter does nothing if the instance is the same.
                    if (e.ChangeType.HasAny(LantavoTargetChangeTypes.Job
                                             | LantavoTargetChangeTypes.OrganizationalUnit
                                             | LantavoTargetChangeTypes.HostPrinterName))
                    {
                        LantavoTracer.TraceInfo($"Retrieved a target changed event of type {e.ChangeType}, hence registering the host printer.");

                        RegisterPrinter(_targetManager.HostPrinter);
                    }
                    else if (e.ChangeType.HasFlag(LantavoTargetChangeTypes.JobPercentageComplete))
                    {
                        // Progress only counts as activity while the printer reports printing,
                        // warming or testing. This needs a bidirectional state, and null printer,
                        // state info or state are skipped.
                        if (_hostPrinter?.PrinterStateInfo?.State is LantavoPrinterStateBidi printerState
                            && printerState.Activities.HasAny(PRINTER_ACTIVITIES_INDICATING_NOT_IDLE))
                        {
                            LantavoTracer.TraceInfo($"Activities: {printerState.Activities}");

                            _powerIdleTimer.SetLastActivityDateTimeToNow();
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceInfo($"Retrieved a target changed event of type {e.ChangeType}, but it was irrelevant.");
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Event call to update the printer errors
        /// </summary>
        private void PrinterStateInfo_State_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                lock (_lockTimer)
                {
                    // Only these two property names are handled; other state properties are
                    // ignored.
                    switch (e.PropertyName)
                    {
                        case nameof(LantavoPrinterStateBidi.Errors):
                            CheckPrinterState();
                            break;
                        case nameof(LantavoPrinterStateBidi.Activities):
                            // Unlike CheckPrinterState, this path reads the state without a type
                            // or null check.
                            if (_hostPrinter.PrinterStateInfo.State.Activities.HasAny(PRINTER_ACTIVITIES_INDICATING_NOT_IDLE))
                            {
                                _powerIdleTimer.SetLastActivityDateTimeToNow();
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void SessionManager_ClientLogOn(Object sender, LantavoClientLogOnOffEventArgs e)
        {
            try
            {
                // Simple print clients are skipped at log on, so they never cause a recount.
                if (!e.ClientType.HasFlag(LantavoClientTypes.SimplePrintClient))
                {
                    lock (_lockTimer)
                    {
                        CheckIfAnyRemoteClientsAreLoggedOn();
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void SessionManager_ClientLogOff(Object sender, LantavoClientLogOnOffEventArgs e)
        {
            try
            {
                lock (_lockTimer)
                {
                    CheckIfAnyRemoteClientsAreLoggedOn();
                    // Each log off arms the suspend delay after the recount, so the suspend check
                    // runs 30 s after the last log off, however many clients remain.
                    TrySuspendState();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void PowerSaveSetting_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            try
            {
                lock (_lockTimer)
                {
                    switch (e.PropertyName)
                    {
                        // The enable flags may change before the timers' own settings are in
                        // place, so the restart uses the delayed variants. Only a real flag change
                        // restarts a timer.
                        case nameof(LantavoPowerSaveSetting.PowerSaveTimerTypes):
                            // Timers are maybe enabled or disabled at the ACTUAL time.
                            // This must be configured to be active, hence don't do it straight afterwards - but with a little delay.
                            UpdateTimer(delayed: true);
                            break;

                        // No action in special timer time properties, as in basis state event these properties are not update - as there are too many events to rise
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void SettingManager_ServerTimeChanged(object sender, EventArgs e)
        {
            try
            {
                // Server time changes and Windows time changes share one helper, so both use the
                // same non-blocking guard.
                TimeChangedHelper();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Execute time changed for SWC
        /// </summary>
        private void SystemEvents_TimeChanged(Object sender, EventArgs e)
        {
            try
            {
                TimeChangedHelper();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Execute power management settings for SWC
        /// </summary>
        private void SystemEvents_PowerModeChanged(Object sender, PowerModeChangedEventArgs e)
        {
            try
            {
                lock (_lockTimer)
                {
                    // The Windows power event is handled under the same lock as the manual
                    // InformPowerModeChanged path.
                    HandlePowerModeChangedInternal(e.Mode);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void PowerUpDownTimer_UpDownTimerElapsedEvent(Object sender, LantavoPowerUpDownTimerElapsedEventArgs e)
        {
            try
            {
                lock (_lockTimer)
                {
                    // Resume requests Idle and restarts the up/down timer. StatusChange means the
                    // schedule has gone down: it requests ColdSleep and arms the 30 s suspend
                    // check. Other modes are ignored.
                    switch (e.PowerMode)
                    {
                        case PowerModes.Resume:
                            DoSetPowerState(LantavoPrinterPowerState.Idle);
                            _powerUpDownTimer.RestartEventTimer();
                            break;
                        case PowerModes.StatusChange:
                            DoSetPowerState(LantavoPrinterPowerState.ColdSleep);
                            TrySuspendState();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void PowerIdleTimer_IdleTimerElapsedEvent(Object sender, LantavoPowerIdleTimerElapsedEventArgs e)
        {
            try
            {
                lock (_lockTimer)
                {
                    // Each elapsed state is requested as-is, and DoSetPowerState maps Idle to
                    // Ready and Warm to WarmSleep. Only ColdSleep also arms the suspend check. The
                    // idle timer is not restarted here, unlike in ChangePrinterPowerStateRequest.
                    // Other states are ignored.
                    switch (e.PrinterPowerState)
                    {
                        case LantavoPrinterPowerState.Idle:
                            DoSetPowerState(LantavoPrinterPowerState.Idle);
                            break;

                        case LantavoPrinterPowerState.Warm:
                            DoSetPowerState(LantavoPrinterPowerState.Warm);
                            break;

                        case LantavoPrinterPowerState.ColdSleep:
                            DoSetPowerState(LantavoPrinterPowerState.ColdSleep);
                            TrySuspendState();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobManager_PendingJobsCollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Any change to the pending-jobs collection (add, remove or reset) counts as
                // activity. No _lockTimer is taken on this path.
                _powerIdleTimer.SetLastActivityDateTimeToNow();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Wakes up the printer if active jobs are pending for it
        /// </summary>
        private void JobManager_PendingJobsChanged(object sender, EventArgs e)
        {
            try
            {
                // The result is three-valued. Null gives neither a trace nor a wake-up, false is
                // only traced, and true schedules a wake-up.
                var activeForPrinter = _jobManager.AreAnyActiveJobsForPrinterAvailable(_hostPrinter);
                if (activeForPrinter != null)
                {
                    LantavoTracer.TraceInfo("ActiveAreas for printer {0}", activeForPrinter.Value ? "found" : "not found");
                }

                // If there is an active job, we need to wake up the printer
                if (activeForPrinter == true)
                {
                    // The one-shot wake-up is re-armed at 100 ms, so a burst of job events leads
                    // to one wake-up about 100 ms after the last event.
                    _timerToWakeUpPrinter.Change(WAKEUP_PRINTER_DELAY, -1);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion


        #region dispose
        /// <summary>
        /// Only the first call does anything. It unsubscribes from the system, setting, session,
        /// job and power timer events, and disposes the sub manager, both power timers and the
        /// three one-shot timers.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // SystemEvents events are static, so their handlers are removed first to stop
                    // Windows power and time events from reaching a disposed instance.
                    SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
                    SystemEvents.TimeChanged -= SystemEvents_TimeChanged;

                    if (_settingManager != null)
                    {
                        _settingManager.ServerTimeChanged -= SettingManager_ServerTimeChanged;
                    }

                    _printerPowerStateSubManager?.Dispose();

                    if (_sessionManager != null)
                    {
                        _sessionManager.ClientLogOn -= SessionManager_ClientLogOn;
                        _sessionManager.ClientLogOff -= SessionManager_ClientLogOff;
                    }

                    if (_powerSaveSetting != null)
                    {
                        _powerSaveSetting.PropertyChanged -= PowerSaveSetting_PropertyChanged;
                    }

                    if (_jobManager != null)
                    {
                        _jobManager.PendingJobsCollectionChanged -= JobManager_PendingJobsCollectionChanged;
                        _jobManager.PendingJobsChanged -= JobManager_PendingJobsChanged;
                    }

                    if (_powerUpDownTimer != null)
                    {
                        _powerUpDownTimer.UpDownTimerElapsedEvent -= PowerUpDownTimer_UpDownTimerElapsedEvent;
                        _powerUpDownTimer.Dispose();
                    }

                    if (_powerIdleTimer != null)
                    {
                        _powerIdleTimer.IdleTimerElapsedEvent -= PowerIdleTimer_IdleTimerElapsedEvent;
                        _powerIdleTimer.Dispose();
                    }

                    _timerToDelaySuspend?.Dispose();

                    _powerStateChangeTimer?.Dispose();

                    _timerToWakeUpPrinter?.Dispose();
                }
                // The flag is set even when disposing is false, so the public methods then throw
                // ObjectDisposedException.
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);

            // Calls the disposing path once and tells the garbage collector that no finalization
            // is needed.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
