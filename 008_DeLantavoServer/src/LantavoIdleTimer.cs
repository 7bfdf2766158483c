/*
 * Moves a printer through power-save states as idle time builds up since the last recorded
 * activity. Settings changes pass through a one-second single-shot debounce timer, after which the
 * idle timer is restarted from Hibernated. ChangeToNextPowerStateInternal reads the settings to
 * choose the next state and its idle threshold. StartIdleTimerInternal then either arms the
 * single-shot idle timer for the remaining time or, once the threshold has passed, switches state,
 * raises IdleTimerElapsedEvent and chains on to the next state. All mutable state is guarded by
 * the public Lock, and every Internal method runs only while its caller holds it.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Timers;
using Timer = System.Timers.Timer;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Immutable payload of IdleTimerElapsedEvent, built by SetActualPowerState on each real state
    /// change; SignalTime is the reset time after a reset and the evaluation time when an idle
    /// threshold passes.
    /// </summary>
    public class LantavoPowerIdleTimerElapsedEventArgs : EventArgs
    {
        /// <summary>
        /// Printer's power state.
        /// </summary>
        public LantavoPrinterPowerState PrinterPowerState { get; }
        /// <summary>
        /// Time and date when the IdleTime elapsed event was fired.
        /// </summary>
        public DateTime SignalTime { get; }

        /// <summary>
        /// Creates new instance of LantavoPowerIdleTimerElapsedEventArgs.
        /// </summary>
        /// <param name="printerPowerState">Printer's power state.</param>
        /// <param name="signalTime">Time and date when the IdleTime elapsed event was fired.</param>
        public LantavoPowerIdleTimerElapsedEventArgs(LantavoPrinterPowerState printerPowerState, DateTime signalTime)
        {
            PrinterPowerState = printerPowerState;
            SignalTime = signalTime;
        }
    }

    /// <summary>
    /// Both timers are single-shot (AutoReset false), so each schedule must be armed explicitly by
    /// StartIdleTimerInternal or RestartIdleTimerDelayed.
    /// </summary>
    public sealed class LantavoPowerIdleTimer : IDisposable
    {
        /// <summary>
        /// Lock for thread saving behaviour.
        /// </summary>
        public object Lock { get; } = new object();

        /// <summary>
        /// Holds a reference to the power save settings.
        /// </summary>
        private readonly LantavoPowerSaveSetting _powerSaveSetting;

        /// <summary>
        /// Lower bound per state for a configured idle time; a state whose IdleTime is below it is
        /// skipped when choosing the next state, and states missing from the dictionary use five
        /// minutes.
        /// </summary>
        private readonly Dictionary<LantavoPrinterPowerState, TimeSpan> _minimumTimeSpanDict;

        /// <summary>
        /// Source of activity times known outside this class, queried each time the idle timer
        /// fires and called before Lock is taken.
        /// </summary>
        private readonly Func<DateTime> _getLatestActivityDateTime;

        /// <summary>
        /// Start of the current idle period; every threshold is measured from this time, not from
        /// the previous state switch.
        /// </summary>
        private DateTime _lastActivityDateTime;

        /// <summary>
        /// The setter only moves the time forward: with 10:00:05 stored, assigning 10:00:03 is
        /// ignored, so a stale report cannot make the printer look idle for longer than it is.
        /// </summary>
        public DateTime LastActivityDateTime
        {
            get { lock (Lock) return _lastActivityDateTime; }
            set
            {
                lock (Lock)
                {
                    if (_lastActivityDateTime < value)
                    {
                        _lastActivityDateTime = value;
                    }
                }
            }
        }

        /// <summary>
        /// When false, restarts only reset to the requested state and leave the idle timer stopped;
        /// set by the bool overloads of RestartIdleTimer and RestartIdleTimerDelayed.
        /// </summary>
        private bool _activate;

        /// <summary>
        /// True only while _idleTimer is armed; SetLastActivityDateTimeToNow uses it to decide
        /// whether to reschedule at once.
        /// </summary>
        private bool _timerRunning;

        private LantavoPrinterPowerState _actualPrinterPowerState;

        public LantavoPrinterPowerState ActualPrinterPowerState
        {
            get
            {
                lock (Lock)
                {
                    return _actualPrinterPowerState;
                }
            }
            // The getter locks but this setter does not, so it is assigned only from methods that
            // already hold Lock; it traces each real change.
            private set
            {
                if (_actualPrinterPowerState != value)
                {
                    LantavoTracer.TraceInfo($"ActualPrinterPowerState: {_actualPrinterPowerState} -> {value}");
                    _actualPrinterPowerState = value;
                }
            }
        }

        /// <summary>
        /// State to switch to when _actualIdleTimeSpan is reached; Unknown means no switch is
        /// pending.
        /// </summary>
        private LantavoPrinterPowerState _actualNextPrinterPowerState;

        /// <summary>
        /// Idle threshold, counted from _lastActivityDateTime, at which
        /// _actualNextPrinterPowerState takes effect; it is zero after a reset.
        /// </summary>
        private TimeSpan _actualIdleTimeSpan;

        readonly Timer _idleTimer = new Timer();

        /// <summary>
        /// Debounce for settings changes: 1000 ms and restarted on every change, so a burst of
        /// changes within one second leads to a single restart.
        /// </summary>
        readonly Timer _settingsChangedTimer = new Timer(1000);

        public LantavoPowerIdleTimer(LantavoPowerSaveSetting powerSaveSetting, Dictionary<LantavoPrinterPowerState, TimeSpan> minimumTimeSpanDict, Func<DateTime> getLatestActivityDateTime)
        {
            _powerSaveSetting = powerSaveSetting ?? throw new ArgumentNullException(nameof(powerSaveSetting));
            _minimumTimeSpanDict = minimumTimeSpanDict ?? throw new ArgumentNullException(nameof(minimumTimeSpanDict));
            _getLatestActivityDateTime = getLatestActivityDateTime ?? throw new ArgumentNullException(nameof(getLatestActivityDateTime));

            _settingsChangedTimer.AutoReset = false;
            _idleTimer.AutoReset = false;

            // Every settings change goes through RestartIdleTimerDelayed.
            _powerSaveSetting.PowerSaveIdleChanged += PowerSaveSetting_PowerSaveIdleChanged;
            _powerSaveSetting.PropertyChanged += PowerSaveSetting_PropertyChanged;

            _idleTimer.Elapsed += IdleTimer_Elapsed;
            _settingsChangedTimer.Elapsed += SettingsChangedTimer_Elapsed;
        }

        /// <summary>
        /// Raised from SetActualPowerState only when the actual state changes, while Lock is held.
        /// </summary>
        public event EventHandler<LantavoPowerIdleTimerElapsedEventArgs> IdleTimerElapsedEvent;
        private void OnIdleTimerElapsedEvent(LantavoPowerIdleTimerElapsedEventArgs e) => LantavoNewToolsPortable.Raise(IdleTimerElapsedEvent, this, e);

        #region Publics

        /// <summary>
        /// Stops the idle timer and restarts from Hibernated using the current _activate flag: the
        /// timer is started when active, otherwise the state is only reset.
        /// </summary>
        public void RestartIdleTimer()
        {
            lock (Lock)
            {
                RestartIdleTimerInternal(LantavoPrinterPowerState.Hibernated);
            }
        }

        /// <summary>
        /// Stores activate first, so later settings-driven restarts also use the new value.
        /// </summary>
        public void RestartIdleTimer(bool activate)
        {
            lock (Lock)
            {
                _activate = activate;
                RestartIdleTimerInternal(LantavoPrinterPowerState.Hibernated);
            }
        }

        /// <summary>
        /// Same as the parameterless overload, but restarts from the given state instead of
        /// Hibernated.
        /// </summary>
        public void RestartIdleTimer(LantavoPrinterPowerState printerPowerState)
        {
            lock (Lock)
            {
                RestartIdleTimerInternal(printerPowerState);
            }
        }

        /// <summary>
        /// Stops both timers and, when active, arms the one-second debounce; when inactive, the
        /// idle timer stays stopped and the power state is left unchanged.
        /// </summary>
        public void RestartIdleTimerDelayed()
        {
            lock (Lock)
            {
                _settingsChangedTimer.Stop();
                StopIdleTimerInternal();
                if (_activate)
                {
                    _settingsChangedTimer.Start();
                }
            }
        }

        /// <summary>
        /// Passing false stops both timers without resetting the power state, because the debounce
        /// that would reset it is not started.
        /// </summary>
        public void RestartIdleTimerDelayed(bool activate)
        {
            lock (Lock)
            {
                _settingsChangedTimer.Stop();
                _activate = activate;
                StopIdleTimerInternal();
                if (_activate)
                {
                    _settingsChangedTimer.Start();
                }
            }
        }

        /// <summary>
        /// Writes the field directly rather than through the forward-only LastActivityDateTime
        /// setter.
        /// </summary>
        public void SetLastActivityDateTimeToNow()
        {
            lock (Lock)
            {
                _lastActivityDateTime = DateTime.Now;

                // While the timer is armed nothing more happens here, because IdleTimer_Elapsed
                // reads the new time when it fires and re-arms for the remainder; otherwise the
                // schedule is recomputed with zero elapsed time for the pending state.
                if (!_timerRunning)
                {
                    // update immediately
                    UpdateIdleTimerInternal(_lastActivityDateTime, _lastActivityDateTime);
                }
            }
        }

        /// <summary>
        /// Records an external activity time, kept only if it is later than the stored one, and
        /// re-evaluates it against the current clock.
        /// </summary>
        public void UpdateIdleTimer(DateTime dateTime)
        {
            lock (Lock)
            {
                UpdateIdleTimerInternal(dateTime);
            }
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Runs one second after the last settings change; _activate is read again here because
        /// RestartIdleTimer(bool) may have cleared it in the meantime.
        /// </summary>
        private void SettingsChangedTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                lock (Lock)
                {
                    if (_activate)
                    {
                        // start the timer
                        StartIdleTimerInternal(LantavoPrinterPowerState.Hibernated);
                    }
                    else
                    {
                        // reset the timer
                        ResetIdleTimerInternal(LantavoPrinterPowerState.Hibernated);
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Exceptions are traced and swallowed, so a failure never propagates out of the timer
        /// callback.
        /// </summary>
        private void IdleTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                LantavoTracer.TraceInfo("IdleTimer elapsed");

                var dateTime = _getLatestActivityDateTime();

                lock (Lock)
                {
                    // The later activity time wins. Example: with a 10-minute threshold armed from
                    // 9:00 and firing at 9:10, an external activity at 9:06 gives 4 minutes
                    // elapsed, so the timer is re-armed for 6 minutes instead of switching state.
                    UpdateIdleTimerInternal(_lastActivityDateTime > dateTime ? _lastActivityDateTime : dateTime);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Exceptions are traced and swallowed, so a failing restart cannot propagate into the
        /// settings object that raised the event.
        /// </summary>
        private void PowerSaveSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // check if active state was changed
                // timer update needed
                RestartIdleTimerDelayed();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void PowerSaveSetting_PowerSaveIdleChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // check if idle time or power state changed 
                // timer update needed
                RestartIdleTimerDelayed();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion

        #region Privates

        /// <summary>
        /// Raising only on a real change avoids a second event when a restart asks for the state
        /// that is already in effect.
        /// </summary>
        private void SetActualPowerState(LantavoPrinterPowerState newPowerState, DateTime lastActivityDateTime)
        {
            if (ActualPrinterPowerState != newPowerState)
            {
                LantavoTracer.TraceInfo($"Setting ActualPowerState from {ActualPrinterPowerState} to {newPowerState}.");

                ActualPrinterPowerState = newPowerState;
                OnIdleTimerElapsedEvent(new LantavoPowerIdleTimerElapsedEventArgs(newPowerState, lastActivityDateTime));
            }
        }

        /// <summary>
        /// Returns true when the requested state differs from the current one or when a threshold
        /// had already passed; the public overloads discard this result.
        /// </summary>
        private bool RestartIdleTimerInternal(LantavoPrinterPowerState printerPowerState)
        {
            StopIdleTimerInternal();

            bool returnValue;

            if (_activate)
            {
                // start the timer
                returnValue = StartIdleTimerInternal(printerPowerState);
            }
            else
            {
                // reset the timer
                returnValue = ResetIdleTimerInternal(printerPowerState);

            }

            return returnValue;
        }

        /// <summary>
        /// Resets to the given state with idle time starting now, then looks for a next state; when
        /// one is found, the timer is armed for that state's full threshold because no time has
        /// elapsed yet.
        /// </summary>
        private bool StartIdleTimerInternal(LantavoPrinterPowerState printerPowerState)
        {
            var returnValue = ActualPrinterPowerState != printerPowerState;

            ResetIdleTimerInternal(printerPowerState);

            // first change the next power
            if (ChangeToNextPowerStateInternal())
            {
                // second start the timer
                returnValue = returnValue | StartIdleTimerInternal(_lastActivityDateTime, _lastActivityDateTime);
            }

            return returnValue;
        }

        /// <remarks>
        /// Reset = set start to hibernate and set idle time to 0
        /// </remarks>
        private bool ResetIdleTimerInternal(LantavoPrinterPowerState printerPowerState)
        {
            // Captures whether the state will change before SetActualPowerState overwrites it.
            var returnValue = ActualPrinterPowerState != printerPowerState;

            _lastActivityDateTime = DateTime.Now;
            _actualIdleTimeSpan = new TimeSpan(0);

            SetActualPowerState(printerPowerState, _lastActivityDateTime);
            // Cleared after the state is set, so no switch is pending until
            // ChangeToNextPowerStateInternal chooses one.
            _actualNextPrinterPowerState = LantavoPrinterPowerState.Unknown;

            return returnValue;
        }

        /// <summary>
        /// The given time replaces the stored one only if it is later; elapsed idle time is then
        /// measured from the stored value to now.
        /// </summary>
        private void UpdateIdleTimerInternal(DateTime lastActionDateTime)
        {
            var dateTimeNow = DateTime.Now;

            LantavoTracer.TraceInfo($" dateTime-signaled: {lastActionDateTime} ({lastActionDateTime.Kind})");
            LantavoTracer.TraceInfo($" dateTime-now:      {dateTimeNow} ({dateTimeNow.Kind})");

            LastActivityDateTime = lastActionDateTime;

            UpdateIdleTimerInternal(_lastActivityDateTime, dateTimeNow);
        }

        /// <summary>
        /// Returns false when the timer was re-armed and true when a threshold had passed; when
        /// inactive, it only stops the timer and returns false.
        /// </summary>
        private bool UpdateIdleTimerInternal(DateTime lastActionDateTime, DateTime nowDateTime)
        {
            var returnValue = false;

            // first stop the timer
            StopIdleTimerInternal();

            if (_activate)
            {
                // second start the timer
                returnValue = StartIdleTimerInternal(lastActionDateTime, nowDateTime);
            }

            return returnValue;
        }

        private void StopIdleTimerInternal()
        {
            // stop the timer if the time has to be synchronized
            _idleTimer.Stop();
            _timerRunning = false;
        }

        /// <summary>
        /// Always call with lock.
        /// </summary>
        private bool ChangeToNextPowerStateInternal()
        {
            // Enum values are visited in ascending order of their underlying values. Within each
            // pass the block for the actual state runs last, so that state itself is never a
            // candidate, only the states after it.
            var returnValue = false;
            var passedActual = false;

            // Candidates are collected here and committed only if one is found, yet the
            // actual-state block still rewrites _actualIdleTimeSpan even when none is found.
            var newActualIdleTimeSpan = _actualIdleTimeSpan;
            var newActualNextPrinterPowerState = _actualNextPrinterPowerState;

            foreach (LantavoPrinterPowerState printerPowerState in Enum.GetValues(typeof(LantavoPrinterPowerState)))
            {
                // next work
                if (returnValue) 
                {
                    // After a first candidate, a later state replaces it when its idle time is no
                    // larger, so the smallest threshold wins and ties go to the later state.
                    // Example: with the actual state at 10 min and a first candidate at 30 min, a
                    // later state at 20 min replaces it, but one at 8 min does not, because it
                    // must exceed 10 min.
                    if (_powerSaveSetting.PowerSaveIdleEvents.TryGetValue(printerPowerState, out var entry))
                    {
                        var editEntry = entry;
                        if (editEntry.Active)
                        {
                            var compareTimeSpan = _minimumTimeSpanDict.TryGetValue(printerPowerState, out var minTime) ? minTime : new TimeSpan(0, 5, 0);
                            var differenceTimeSpan = editEntry.IdleTime - _actualIdleTimeSpan;

                            // idle time is >= compareTimeSpan && <= newActualIdleTimeSpan && differenceTimeSpan is positive => next power state must be set
                            if (editEntry.IdleTime >= compareTimeSpan && editEntry.IdleTime <= newActualIdleTimeSpan && differenceTimeSpan > new TimeSpan(0))
                            {
                                newActualIdleTimeSpan = editEntry.IdleTime;
                                newActualNextPrinterPowerState = printerPowerState;
                            }
                        }
                    }
                }

                // last work
                if (!returnValue && passedActual)
                {
                    // The first active state after the actual one whose idle time reaches its
                    // minimum (five minutes by default) and exceeds the actual state's idle time;
                    // this sets returnValue, so this block never runs again.
                    if (_powerSaveSetting.PowerSaveIdleEvents.TryGetValue(printerPowerState, out var entry))
                    {
                        var editEntry = entry;
                        if (editEntry.Active)
                        {
                            var compareTimeSpan = _minimumTimeSpanDict.TryGetValue(printerPowerState, out var minTime) ? minTime : new TimeSpan(0, 5, 0);
                            var differenceTimeSpan = editEntry.IdleTime - _actualIdleTimeSpan;

                            // idle time is >= compareTimeSpan && differenceTimeSpan is positive => next power state must be set
                            if (editEntry.IdleTime >= compareTimeSpan && differenceTimeSpan > new TimeSpan(0))
                            {
                                newActualIdleTimeSpan = editEntry.IdleTime;
                                newActualNextPrinterPowerState = printerPowerState;

                                returnValue = true;
                            }
                        }
                    }
                }

                // first work
                if (printerPowerState == ActualPrinterPowerState)
                {
                    // From this pass on, later states can become candidates.
                    passedActual = true;

                    // Sets the baseline for the comparisons: the actual state's own idle time if
                    // its entry is active, zero if the entry is inactive, and unchanged if the
                    // state has no entry.
                    if (_powerSaveSetting.PowerSaveIdleEvents.TryGetValue(printerPowerState, out var entry))
                    {
                        var editEntry = entry;
                        if (editEntry.Active)
                        {
                            _actualIdleTimeSpan = editEntry.IdleTime;
                        }
                        else
                        {
                            _actualIdleTimeSpan = new TimeSpan(0);
                        }
                    }
                }
            }

            // Only a found candidate updates the schedule; otherwise _actualNextPrinterPowerState
            // keeps its previous value.
            if (returnValue)
            {
                _actualIdleTimeSpan = newActualIdleTimeSpan;
                _actualNextPrinterPowerState = newActualNextPrinterPowerState;

                LantavoTracer.TraceInfo($" actualIdleTimeSpan = {_actualIdleTimeSpan}");
                LantavoTracer.TraceInfo($" actualNextPrinterPowerState = {_actualNextPrinterPowerState}");
            }

            return returnValue;
        }

        // one second ahead was necessary: 00:04:59 timer elapsed => 00:05:00 time hasn't expired yet
        private bool StartIdleTimerInternal(DateTime lastActionDateTime, DateTime nowDateTime)
        {
            var returnValue = false;

            TimeSpan diffTimeSpan;

            // An activity time in the future counts as zero elapsed time.
            if (nowDateTime > lastActionDateTime)
            {
                diffTimeSpan = nowDateTime - lastActionDateTime;
            }
            else
            {
                diffTimeSpan = new TimeSpan(0);
            }

            TimeSpan newIntervalTimeSpan;

            // truncate the passed time to whole seconds
            var ticks = diffTimeSpan.Ticks;
            // Example: 4 min 59.6 s becomes 4 min 59 s, which is still below a five-minute
            // threshold.
            diffTimeSpan = new TimeSpan(ticks - ticks % TimeSpan.TicksPerSecond);

            // if time expired then StopIdle(ing)Timer was called
            // changing to next power mode
            // maybe used to start a further timer (depending on settings)
            // otherwise stopping by default

            if (diffTimeSpan < _actualIdleTimeSpan)
            {
                // round the remaining time up to whole seconds
                newIntervalTimeSpan = _actualIdleTimeSpan - diffTimeSpan;
                // Example: a 5-minute threshold with 4 min 59 s elapsed leaves 1 s, which the
                // ten-second floor raises to 10 s; 2 min 30.4 s elapsed is truncated to 2 min 30 s
                // and leaves exactly 2 min 30 s.
                ticks = newIntervalTimeSpan.Ticks + TimeSpan.TicksPerSecond - 1;
                newIntervalTimeSpan = new TimeSpan(ticks - ticks % TimeSpan.TicksPerSecond);
                // Because of this floor, a re-armed timer never fires sooner than ten seconds out.
                var minTime = new TimeSpan(0, 0, 10);

                if (newIntervalTimeSpan < minTime)
                    newIntervalTimeSpan = minTime;

                _idleTimer.Interval = newIntervalTimeSpan.TotalMilliseconds;
                _idleTimer.Start();

                LantavoTracer.TraceInfo($"Timer was not elapsed: Restarted timer with newIntervalTimeSpan={newIntervalTimeSpan}.");

                _timerRunning = true;
            }
            else
            {
                // The threshold has been reached, so the pending state is applied and the method
                // chains to the following state with the same times. If that threshold has also
                // passed, the recursion applies it too, so several states can advance in one call;
                // otherwise the timer is armed for the rest.
                if (_actualNextPrinterPowerState != LantavoPrinterPowerState.Unknown)
                {
                    LantavoTracer.TraceInfo("Timer elapsed.");

                    SetActualPowerState(_actualNextPrinterPowerState, nowDateTime);

                    // prepare next power mode
                    _actualNextPrinterPowerState = LantavoPrinterPowerState.Unknown;
                    if (ChangeToNextPowerStateInternal())
                    {
                        // The recursion's result is ignored because this call already reports
                        // true.
                        StartIdleTimerInternal(lastActionDateTime, nowDateTime);
                    }
                }
                else
                {
                    LantavoTracer.TraceError("Unknown power state!!");
                }

                // True means the threshold had passed, even when no state was pending.
                returnValue = true;
            }

            return returnValue;
        }

        #endregion

        #region IDisposable Members

        private bool _disposed;

        /// <summary>
        /// see <see cref="System.IDisposable"/>
        /// </summary>
        private void Dispose(bool disposing)
        {
            // _disposed makes every call after the first a no-op.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Unsubscribing first stops settings changes from restarting timers that are
                    // about to be disposed.
                    _powerSaveSetting.PowerSaveIdleChanged -= PowerSaveSetting_PowerSaveIdleChanged;
                    _powerSaveSetting.PropertyChanged -= PowerSaveSetting_PropertyChanged;

                    if (_idleTimer != null)
                    {
                        _idleTimer.Elapsed -= IdleTimer_Elapsed;
                        _idleTimer.Dispose();
                    }

                    if (_settingsChangedTimer != null)
                    {
                        _settingsChangedTimer.Elapsed -= SettingsChangedTimer_Elapsed;
                        _settingsChangedTimer.Dispose();
                    }
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// see <see cref="System.IDisposable"/>
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
