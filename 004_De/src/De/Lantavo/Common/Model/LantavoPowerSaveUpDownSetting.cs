namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The weekly times the printer powers up and down.
    /// </summary>
    [DataContract]
    public class LantavoPowerSaveUpDownSetting : INotifyPropertyChanged
    {
        private bool _useMondayForAllDaysOfWeek;
        private Dictionary<DayOfWeek, LantavoPowerUpDownEntry> _powerSaveUpDownEvents;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoPowerSaveUpDownSetting"/> class with its defaults.
        /// </summary>
        public LantavoPowerSaveUpDownSetting()
        {
            SetDefaults();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets whether the times of Monday hold for every day.
        /// </summary>
        [DataMember]
        public bool UseMondayForAllDaysOfWeek
        {
            get { return _useMondayForAllDaysOfWeek; }
            set { SetValue(ref _useMondayForAllDaysOfWeek, value, nameof(UseMondayForAllDaysOfWeek)); }
        }

        /// <summary>
        /// Gets or sets the entry of each day of the week.
        /// </summary>
        [DataMember]
        public Dictionary<DayOfWeek, LantavoPowerUpDownEntry> PowerSaveUpDownEvents
        {
            get { return _powerSaveUpDownEvents; }
            set { _powerSaveUpDownEvents = value; }
        }

        /// <summary>
        /// Takes over the values of the given setting.
        /// </summary>
        /// <param name="setting">The setting to take the values from; null changes nothing.</param>
        public void Merge(LantavoPowerSaveUpDownSetting setting)
        {
            if (setting == null)
            {
                return;
            }

            UseMondayForAllDaysOfWeek = setting.UseMondayForAllDaysOfWeek;
            foreach (var entry in setting.PowerSaveUpDownEvents)
            {
                if (PowerSaveUpDownEvents.ContainsKey(entry.Key))
                {
                    PowerSaveUpDownEvents[entry.Key].Merge(entry.Value);
                }
                else
                {
                    PowerSaveUpDownEvents[entry.Key] = entry.Value;
                }
            }
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            _useMondayForAllDaysOfWeek = false;
            _powerSaveUpDownEvents = Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>().ToDictionary(x => x, x => new LantavoPowerUpDownEntry());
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
