namespace De.Lantavo.Server
{
    using System;
    using System.ComponentModel;
    using System.Threading;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using Microsoft.Win32;

    /// <summary>
    /// Walks the weekly power up and down schedule: between a day's power up and power down time the
    /// schedule is Up, outside it Down (a day whose entry is not active stays Up). At each power up
    /// time it raises Resume, at each power down time StatusChange. Every field is guarded by Lock.
    /// </summary>
    public sealed class LantavoPowerUpDownTimer : IDisposable
    {
        private readonly LantavoPowerSaveUpDownSetting _setting;
        private readonly int _restartDelay;
        private readonly Timer _eventTimer;
        private readonly Timer _settingsChangedTimer;
        private bool _activate;
        private LantavoUpDownState _actualUpDownState;
        private bool _disposed;

        /// <summary>
        /// Creates the timer, stopped.
        /// </summary>
        /// <param name="setting">The weekly power up and down times.</param>
        /// <param name="restartDelay">Milliseconds a delayed restart waits, so a burst of setting changes restarts once.</param>
        public LantavoPowerUpDownTimer(LantavoPowerSaveUpDownSetting setting, int restartDelay)
        {
            _setting = setting ?? throw new ArgumentNullException(nameof(setting));
            _restartDelay = restartDelay;
            _eventTimer = new Timer(EventTimer_Elapsed, null, Timeout.Infinite, Timeout.Infinite);
            _settingsChangedTimer = new Timer(SettingsChangedTimer_Elapsed, null, Timeout.Infinite, Timeout.Infinite);
            _setting.PropertyChanged += Setting_PropertyChanged;
            foreach (var entry in _setting.PowerSaveUpDownEvents.Values)
            {
                entry.PropertyChanged += Setting_PropertyChanged;
            }
        }

        /// <summary>
        /// Occurs at a power up time (Resume) or a power down time (StatusChange).
        /// </summary>
        public event EventHandler<LantavoPowerUpDownTimerElapsedEventArgs> UpDownTimerElapsedEvent;

        /// <summary>
        /// Gets the lock that guards the timer.
        /// </summary>
        public object Lock { get; } = new object();

        /// <summary>
        /// Gets the phase of the schedule as last worked out; Up while the timer is off.
        /// </summary>
        public LantavoUpDownState ActualUpDownState
        {
            get { lock (Lock) return _actualUpDownState; }
        }

        /// <summary>
        /// Works out the phase from now and waits for the next power up or down time.
        /// </summary>
        public void RestartEventTimer()
        {
            lock (Lock)
            {
                RestartInternal(DateTime.Now);
            }
        }

        /// <summary>
        /// Switches the timer on or off and restarts it.
        /// </summary>
        /// <param name="activate">Whether the timer is on.</param>
        public void RestartEventTimer(bool activate)
        {
            lock (Lock)
            {
                _activate = activate;
                RestartInternal(DateTime.Now);
            }
        }

        /// <summary>
        /// Switches the timer on or off and restarts it after the restart delay.
        /// </summary>
        /// <param name="activate">Whether the timer is on.</param>
        public void RestartEventTimerDelayed(bool activate)
        {
            lock (Lock)
            {
                _activate = activate;
                if (!_disposed)
                {
                    _eventTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _settingsChangedTimer.Change(_restartDelay, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Gives the entry that rules the given day.
        /// </summary>
        private LantavoPowerUpDownEntry EntryOf(DayOfWeek day)
        {
            var key = _setting.UseMondayForAllDaysOfWeek ? DayOfWeek.Monday : day;
            return _setting.PowerSaveUpDownEvents.TryGetValue(key, out var entry) ? entry : null;
        }

        private LantavoUpDownState StateAt(DateTime time)
        {
            var entry = EntryOf(time.DayOfWeek);
            if (entry == null || !entry.Active)
            {
                return LantavoUpDownState.Up;
            }

            return time.TimeOfDay >= entry.PowerUp && time.TimeOfDay < entry.PowerDown ? LantavoUpDownState.Up : LantavoUpDownState.Down;
        }

        /// <summary>
        /// Gives the next power up or down time after the given time, or null when no day is active.
        /// </summary>
        private DateTime? NextEventTime(DateTime time)
        {
            for (var day = 0; day <= 7; day++)
            {
                var date = time.Date.AddDays(day);
                var entry = EntryOf(date.DayOfWeek);
                if (entry == null || !entry.Active)
                {
                    continue;
                }

                var up = date + entry.PowerUp;
                var down = date + entry.PowerDown;
                var first = up < down ? up : down;
                var second = up < down ? down : up;
                if (first > time)
                {
                    return first;
                }

                if (second > time)
                {
                    return second;
                }
            }

            return null;
        }

        private void RestartInternal(DateTime now)
        {
            if (_disposed)
            {
                return;
            }

            _settingsChangedTimer.Change(Timeout.Infinite, Timeout.Infinite);
            _eventTimer.Change(Timeout.Infinite, Timeout.Infinite);
            if (!_activate)
            {
                _actualUpDownState = LantavoUpDownState.Up;
                return;
            }

            _actualUpDownState = StateAt(now);
            var next = NextEventTime(now);
            if (next != null)
            {
                var wait = (long)Math.Ceiling((next.Value - now).TotalMilliseconds);
                _eventTimer.Change(Math.Max(1, wait), Timeout.Infinite);
                LantavoTracer.TraceInfo($"Up/down timer: {_actualUpDownState}, next event at {next.Value}.");
            }
        }

        private void EventTimer_Elapsed(object state)
        {
            try
            {
                LantavoUpDownState newState;
                lock (Lock)
                {
                    if (_disposed || !_activate)
                    {
                        return;
                    }

                    // A timer that fires a little early finds the phase unchanged and waits again.
                    var oldState = _actualUpDownState;
                    RestartInternal(DateTime.Now);
                    newState = _actualUpDownState;
                    if (newState == oldState)
                    {
                        return;
                    }
                }

                // Raised outside Lock: the handlers take their own lock first and Lock after it.
                UpDownTimerElapsedEvent?.Invoke(this, new LantavoPowerUpDownTimerElapsedEventArgs(newState == LantavoUpDownState.Up ? PowerModes.Resume : PowerModes.StatusChange));
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void SettingsChangedTimer_Elapsed(object state)
        {
            try
            {
                RestartEventTimer();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void Setting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RestartEventTimerDelayed(_activate);
        }

        /// <summary>
        /// Stops the timer and lets go of the setting.
        /// </summary>
        public void Dispose()
        {
            lock (Lock)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                _setting.PropertyChanged -= Setting_PropertyChanged;
                foreach (var entry in _setting.PowerSaveUpDownEvents.Values)
                {
                    entry.PropertyChanged -= Setting_PropertyChanged;
                }

                _eventTimer.Dispose();
                _settingsChangedTimer.Dispose();
            }
        }
    }
}
