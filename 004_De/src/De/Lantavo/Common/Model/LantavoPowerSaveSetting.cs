namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// The power save settings of the host printer: the idle times of its power states and the
    /// weekly power up and down times.
    /// </summary>
    [DataContract]
    public class LantavoPowerSaveSetting : INotifyPropertyChanged
    {
        private LantavoPowerSaveTimerTypes _powerSaveTimerTypes;
        private bool _powerSaveColdSleepIdleTimerSuspendStateEnabled;
        private Dictionary<LantavoPrinterPowerState, LantavoIdleTimeEntry> _powerSaveIdleEvents;
        private LantavoPowerSaveUpDownSetting _powerSaveUpDownSetting;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoPowerSaveSetting"/> class with its defaults.
        /// </summary>
        public LantavoPowerSaveSetting()
        {
            SetDefaults();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs when an idle time entry changes.
        /// </summary>
        public event PropertyChangedEventHandler PowerSaveIdleChanged;

        /// <summary>
        /// Gets or sets which power save timers are on.
        /// </summary>
        [DataMember]
        public LantavoPowerSaveTimerTypes PowerSaveTimerTypes
        {
            get { return _powerSaveTimerTypes; }
            set { SetValue(ref _powerSaveTimerTypes, value, nameof(PowerSaveTimerTypes)); }
        }

        /// <summary>
        /// Gets or sets whether the controller suspends when the cold sleep idle timer ran out.
        /// </summary>
        [DataMember]
        public bool PowerSaveColdSleepIdleTimerSuspendStateEnabled
        {
            get { return _powerSaveColdSleepIdleTimerSuspendStateEnabled; }
            set { SetValue(ref _powerSaveColdSleepIdleTimerSuspendStateEnabled, value, nameof(PowerSaveColdSleepIdleTimerSuspendStateEnabled)); }
        }

        /// <summary>
        /// Gets or sets the idle time entry of each power state the idle timer walks into.
        /// </summary>
        [DataMember]
        public Dictionary<LantavoPrinterPowerState, LantavoIdleTimeEntry> PowerSaveIdleEvents
        {
            get { return _powerSaveIdleEvents; }
            set
            {
                _powerSaveIdleEvents = value;
                WatchIdleEvents();
            }
        }

        /// <summary>
        /// Gets or sets the weekly power up and down times.
        /// </summary>
        [DataMember]
        public LantavoPowerSaveUpDownSetting PowerSaveUpDownSetting
        {
            get { return _powerSaveUpDownSetting; }
            set { _powerSaveUpDownSetting = value; }
        }

        /// <summary>
        /// Gives the key a power state has in the application configuration.
        /// </summary>
        /// <param name="powerState">The power state.</param>
        public static string GetStaticKey(LantavoPrinterPowerState powerState)
        {
            return powerState.ToString();
        }

        /// <summary>
        /// Gives the key a day of the week has in the application configuration.
        /// </summary>
        /// <param name="dayOfWeek">The day of the week.</param>
        public static string GetStaticKey(DayOfWeek dayOfWeek)
        {
            return dayOfWeek.ToString();
        }

        /// <summary>
        /// Takes over the values of the given setting; the entries are merged, not replaced.
        /// </summary>
        /// <param name="setting">The setting to take the values from; null changes nothing.</param>
        public void Merge(LantavoPowerSaveSetting setting)
        {
            if (setting == null)
            {
                return;
            }

            PowerSaveTimerTypes = setting.PowerSaveTimerTypes;
            PowerSaveColdSleepIdleTimerSuspendStateEnabled = setting.PowerSaveColdSleepIdleTimerSuspendStateEnabled;
            foreach (var entry in setting.PowerSaveIdleEvents)
            {
                if (PowerSaveIdleEvents.ContainsKey(entry.Key))
                {
                    PowerSaveIdleEvents[entry.Key].Merge(entry.Value);
                }
                else
                {
                    PowerSaveIdleEvents[entry.Key] = entry.Value;
                    entry.Value.PropertyChanged += IdleTimeEntry_PropertyChanged;
                }
            }
            PowerSaveUpDownSetting.Merge(setting.PowerSaveUpDownSetting);
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            WatchIdleEvents();
        }

        private void SetDefaults()
        {
            _powerSaveTimerTypes = LantavoPowerSaveTimerTypes.None;
            _powerSaveColdSleepIdleTimerSuspendStateEnabled = false;
            _powerSaveIdleEvents = new Dictionary<LantavoPrinterPowerState, LantavoIdleTimeEntry>
            {
                { LantavoPrinterPowerState.Warm, new LantavoIdleTimeEntry { IdleTime = TimeSpan.FromMinutes(5) } },
                { LantavoPrinterPowerState.ColdSleep, new LantavoIdleTimeEntry { IdleTime = TimeSpan.FromMinutes(30) } },
                { LantavoPrinterPowerState.Hibernated, new LantavoIdleTimeEntry { IdleTime = TimeSpan.FromMinutes(60) } },
            };
            _powerSaveUpDownSetting = new LantavoPowerSaveUpDownSetting();
            WatchIdleEvents();
        }

        private void WatchIdleEvents()
        {
            if (_powerSaveIdleEvents == null)
            {
                return;
            }
            foreach (LantavoIdleTimeEntry entry in _powerSaveIdleEvents.Values)
            {
                entry.PropertyChanged -= IdleTimeEntry_PropertyChanged;
                entry.PropertyChanged += IdleTimeEntry_PropertyChanged;
            }
        }

        private void IdleTimeEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PowerSaveIdleChanged?.Invoke(this, e);
        }

        private void SetValue<T>(ref T field, T value, string propertyName)
        {
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
