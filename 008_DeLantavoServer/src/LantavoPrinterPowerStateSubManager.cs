/*
 * Tracks the host printer's power state, pushes each change to all connected clients and lets
 * callers request a switch. Initialize subscribes to the target manager's TargetChanged event and
 * to the host printer's State and BidiState change events, and each of these leads to
 * CalculatePrinterPowerState. The private setter raises PropertyChanged only when the value
 * differs, and the class's own handler then calls InformClients. SetPrinterPowerState never
 * assigns the property: it only asks the printer to sleep or wake through the target manager, and
 * the property changes only when a later state event causes a recalculation. Dispose detaches all
 * handlers.
 */
using System;
using System.ComponentModel;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Handles the PrinterPower state.
    /// </summary>
    public sealed class LantavoPrinterPowerStateSubManager: IDisposable, INotifyPropertyChanged
    {
        #region fields

        private readonly ILantavoTargetManager _targetManager;
        private readonly ILantavoCallbackManager<ILantavoServiceCallback> _callbackManager;
        /// <summary>
        /// Printer whose state objects currently carry this class's handlers; RegisterHostPrinter
        /// swaps it, so at most one printer is subscribed at a time.
        /// </summary>
        private LantavoInstalledPrinter _hostPrinter;
        /// <summary>
        /// Set by Initialize; until then SetPrinterPowerState only writes an error trace.
        /// </summary>
        private bool _initialized;
        
        /// <summary>
        /// Held by Initialize, SetPrinterPowerState and the getter; the setter takes no lock of its
        /// own and is called both under the lock and from event handlers.
        /// </summary>
        private readonly object _lock = new object();
        
        /// <summary>
        /// Holds the enum's default value until Initialize computes the first real state.
        /// </summary>
        private LantavoPrinterPowerState _printerPowerState;
        /// <summary>
        /// The printer power state property name
        /// </summary>
        public const string PrinterPowerStatePropertyName = "PrinterPowerState";

        #endregion



        #region properties

        /// <summary>
        /// Gets the printer power state.
        /// </summary>
        /// <value>
        /// The printer power state.
        /// </value>
        public LantavoPrinterPowerState PrinterPowerState
        {
            get
            {
                lock (_lock)
                {
                    return _printerPowerState;
                }
                
            }
            // Comparing before assigning means repeated recalculations with the same result write
            // no trace and raise no event.
            private set
            {
                if (value != _printerPowerState)
                {
                    LantavoTracer.TraceInfo(string.Format("Printer power state changes from {0} to {1}", _printerPowerState, value));
                    
                    _printerPowerState = value;
                    // This reaches This_PropertyChanged, which forwards the new value to clients,
                    // as well as any outside subscriber.
                    OnPropertyChanged(PrinterPowerStatePropertyName);
                }
            }
        }
        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoPrinterPowerStateSubManager" /> class.
        /// </summary>
        /// <param name="targetManager">The target manager.</param>
        /// <param name="callbackManager">The callback manager.</param>
        /// <exception cref="ArgumentNullException">
        /// targetManager
        /// or
        /// callbackManager
        /// </exception>
        public LantavoPrinterPowerStateSubManager(ILantavoTargetManager targetManager, ILantavoCallbackManager<ILantavoServiceCallback> callbackManager)
        {
            _targetManager = targetManager ?? throw new ArgumentNullException("targetManager");
            _callbackManager = callbackManager ?? throw new ArgumentNullException("callbackManager");
            
            // Subscribing to its own event routes every state change to InformClients without the
            // setter having to know about clients.
            PropertyChanged += This_PropertyChanged;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
        {
            lock (_lock)
            {
                _initialized = true;

                _targetManager.TargetChanged += TargetManager_TargetChanged;
                // Hooks the current host printer's state events; a null host printer subscribes
                // nothing, and the calculation below then yields Unknown.
                RegisterHostPrinter(_targetManager.HostPrinter);
            
                // Assigning through the property raises PropertyChanged, and so informs clients,
                // only if the result differs from the initial default.
                PrinterPowerState = CalculatePrinterPowerState();
            }
        }

        /// <summary>
        /// Sets the new printer PowerState of the host printer.
        /// </summary>
        /// <param name="newPrinterPowerState">The new one.</param>
        public void SetPrinterPowerState(LantavoPrinterPowerState newPrinterPowerState)
        {
            // success turns false only for a refused transition or a failed printer call; it
            // decides just which trace message is written.
            var success = true; 
        
            lock (_lock)
            {
                if (_initialized)
                {
                    // Read through the getter while the lock is already held; C# locks are
                    // re-entrant on the same thread, so this does not deadlock.
                    var powerState = PrinterPowerState;

                    // WarmSleep is refused while the printer is in ColdSleep; the method returns
                    // at once and the printer is not called.
                    if (newPrinterPowerState == LantavoPrinterPowerState.WarmSleep && powerState == LantavoPrinterPowerState.ColdSleep)
                    {
                        success = false;
                        LantavoTracer.TraceWarning(string.Format("Power state cannot be switched from {0} to {1}.", powerState, newPrinterPowerState));
                        return;
                    }
                    
                    // A request for the current state sends nothing and writes only a debug trace.
                    if (newPrinterPowerState != powerState)
                    {
                        // The printer is only called if it exists, IsAvailable is true and
                        // HasFlag(ErrorStates) is false; HasFlag is true only when every bit of
                        // that flag value is set.
                        if (_targetManager.HostPrinter != null && _targetManager.HostPrinter.IsAvailable == true && _targetManager.HostPrinter.PrinterStateInfo.State.Activities.HasFlag(LantavoPrinterActivities.ErrorStates) == false)
                        {
                            // Ready maps to CancelSleep, WarmSleep to WarmSleep and ColdSleep to
                            // ColdSleep; any other value, such as Unknown, matches no case, sends
                            // nothing and leaves success true.
                            switch (newPrinterPowerState)
                            {
                                case LantavoPrinterPowerState.Ready:
                                    LantavoTracer.TraceInfo("Call CancelSleep");
                                    success = ExecuteHostPrinterAction(LantavoOpenApiExecuteFunction.CancelSleep);
                                    break;
            
                                case LantavoPrinterPowerState.WarmSleep:
                                    LantavoTracer.TraceInfo("Call WarmSleep");
                                    success = ExecuteHostPrinterAction(LantavoOpenApiExecuteFunction.WarmSleep);
                                    break;
            
                                case LantavoPrinterPowerState.ColdSleep:
                                    LantavoTracer.TraceInfo("Call ColdSleep");
                                    success = ExecuteHostPrinterAction(LantavoOpenApiExecuteFunction.ColdSleep);
                                    break;
                            }
                        }
                        else
                        {
                            // In this branch no action is sent; both cases set the requested value
                            // to Unknown and differ only in the trace level.
                            if (_targetManager.HostPrinter == null)
                            {
                                LantavoTracer.TraceWarning(string.Format("HostPrinter is null. New power state will be set to {0}.", LantavoPrinterPowerState.Unknown));
                                newPrinterPowerState = LantavoPrinterPowerState.Unknown;
                            }
                            else
                            {
                                LantavoTracer.TraceInfo(string.Format("HostPrinter is not available. New power state will be set to {0}.", LantavoPrinterPowerState.Unknown));
                                newPrinterPowerState = LantavoPrinterPowerState.Unknown;
                            }
                        }
                        
                        // This reports only whether the action was started; PrinterPowerState is
                        // left as it is until a state event triggers a recalculation.
                        if (success)
                        {
                            LantavoTracer.TraceInfo($"Power state switch from {powerState} to {newPrinterPowerState} successfully initiated.");
                        }
                        else
                        {
                            LantavoTracer.TraceWarning($"Power State switch from {powerState} to {newPrinterPowerState} cannot be initiated.");
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceDebug($"Power State cannot be switched from {powerState} to {newPrinterPowerState}, because both values are identical.");
                    }
                }
                else
                {
                    // Before Initialize, requests are dropped apart from this error trace.
                    LantavoTracer.TraceError("PrinterPowerStateSubManager is not properly initialized.");
                }
            }
        }
        
        #endregion

        #region private methods

        /// <summary>
        /// Exceptions from notifying clients are traced and swallowed here, so the setter that
        /// raised the event does not throw because of a client.
        /// </summary>
        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == PrinterPowerStatePropertyName)
                {
                    InformClients();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);          
            }
        }

        /// <summary>
        /// Only Load changes are handled: the handlers move to whatever HostPrinter the target
        /// manager now returns, and the state is recomputed; other change types are ignored.
        /// </summary>
        private void TargetManager_TargetChanged(object sender, LantavoTargetChangedEventArgs e)
        {
            try
            {
                switch (e.ChangeType)
                {
                    case LantavoTargetChangeTypes.Load:
                        RegisterHostPrinter(_targetManager.HostPrinter);
                        PrinterPowerState = CalculatePrinterPowerState();
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Recalculates only when the printer's Activities property changes; other property names
        /// are ignored.
        /// </summary>
        private void State_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(LantavoPrinterStateBidi.Activities))
                {
                    PrinterPowerState = CalculatePrinterPowerState();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Recalculates when the bidi State changes, which is how a NoResponse state turns into
        /// ColdSleep.
        /// </summary>
        private void BidiState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(LantavoBidiStateInfo.State))
                {
                    PrinterPowerState = CalculatePrinterPowerState();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void InformClients()
        {
            try
            {
                // Every client id is tried: clients failing TryPing are skipped with an error
                // trace, and an InvalidOperationException from one client is caught inside the
                // loop so the rest are still informed.
                var ids = _callbackManager.GetClientIds(LantavoClientTypes.All);
                if (ids.Any() == true)
                {
                    LantavoTracer.TraceInfo("inform clients");
      
                    foreach (var id in ids)
                    {
                        try
                        {
                            if (_callbackManager.TryPing(id) == true)
                            {
                                // The lambda reads PrinterPowerState, taking the lock, when the
                                // callback runs, so a client gets the value current at that
                                // moment.
                                _callbackManager.Execute(id, service => { service.ServiceCallbackPrinterPowerStateChanged(PrinterPowerState); });
                            }
                            else
                            {
                                LantavoTracer.TraceError($"client not reachable {id}");
                                continue;
                            }
                        }
                        catch (InvalidOperationException ex)
                        {
                            LantavoTracer.TraceExceptionMessageAndType(ex, "callbackManager.Execute() failed");
                        }
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                // An InvalidOperationException from GetClientIds ends the notification for every
                // client and is only traced.
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
        }
        
        /// <summary>
        /// Turns the target manager's call into a bool: ObjectDisposedException and
        /// InvalidOperationException give false, and any other exception reaches the caller.
        /// </summary>
        private bool ExecuteHostPrinterAction(LantavoOpenApiExecuteFunction function)
        {
            var result = false;

            try
            {
                _targetManager.ExecuteHostPrinterAction(function);
                result = true;
            }
            catch (ObjectDisposedException ex)
            {
                LantavoTracer.TraceException(ex);
            }
            catch (InvalidOperationException ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return result;
        }
        
        /// <summary>
        /// Checks run in this order: no registered printer or no state info gives Unknown, bidi
        /// NoResponse or the ItNotResponding activity gives ColdSleep, the WarmSleepStates flag
        /// gives WarmSleep, and anything else gives Ready. For example, a printer with both
        /// ItNotResponding and WarmSleepStates set counts as ColdSleep, because that test comes
        /// first.
        /// </summary>
        private LantavoPrinterPowerState CalculatePrinterPowerState()
        {
            var result = LantavoPrinterPowerState.Unknown;

            var stateInfo = _hostPrinter?.PrinterStateInfo;
            if (stateInfo != null)
            {
                if (stateInfo.BidiState.State == LantavoBidiState.NoResponse)
                {
                    result = LantavoPrinterPowerState.ColdSleep;
                }
                else if (stateInfo.State.Activities.HasFlag(LantavoPrinterActivities.ItNotResponding))
                {
                    result = LantavoPrinterPowerState.ColdSleep;
                }
                else if (stateInfo.State.Activities.HasFlag(LantavoPrinterActivities.WarmSleepStates))
                {
                    result = LantavoPrinterPowerState.WarmSleep;
                }
                else
                {
                    result = LantavoPrinterPowerState.Ready;
                }
            }
            return result;
        }
        
        /// <summary>
        /// Unsubscribing from the previous printer first keeps it from still triggering
        /// recalculations; passing null only unsubscribes.
        /// </summary>
        private void RegisterHostPrinter(LantavoInstalledPrinter hostPrinter)
        {
            if (_hostPrinter != null)
            {
                _hostPrinter.PrinterStateInfo.BidiState.PropertyChanged -= BidiState_PropertyChanged;
                _hostPrinter.PrinterStateInfo.State.PropertyChanged -= State_PropertyChanged;
            }
            
            _hostPrinter = hostPrinter;
            
            if (_hostPrinter != null)
            {
                _hostPrinter.PrinterStateInfo.BidiState.PropertyChanged += BidiState_PropertyChanged;
                _hostPrinter.PrinterStateInfo.State.PropertyChanged += State_PropertyChanged;
            }
        }
        #endregion
        
        #region Events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
           PropertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion


        #region IDisposable Members

        private bool _disposed;

        /// <summary>
        /// Runs its body once; a second call finds _disposed set and does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_targetManager != null)
                    {
                        _targetManager.TargetChanged -= TargetManager_TargetChanged;
                    }

                    // Passing null detaches both handlers from the current host printer.
                    RegisterHostPrinter(null);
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
