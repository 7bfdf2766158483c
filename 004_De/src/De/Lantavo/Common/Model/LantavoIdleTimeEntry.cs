namespace De.Lantavo.Common.Model
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Runtime.Serialization;

    /// <summary>
    /// The idle time after which the printer goes into a power state.
    /// </summary>
    [DataContract]
    public class LantavoIdleTimeEntry : INotifyPropertyChanged
    {
        private bool _active;
        private TimeSpan _idleTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoIdleTimeEntry"/> class with its defaults.
        /// </summary>
        public LantavoIdleTimeEntry()
        {
            SetDefaults();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets whether the printer goes into the power state after the idle time.
        /// </summary>
        [DataMember]
        public bool Active
        {
            get { return _active; }
            set { SetValue(ref _active, value, nameof(Active)); }
        }

        /// <summary>
        /// Gets or sets the idle time.
        /// </summary>
        [DataMember]
        public TimeSpan IdleTime
        {
            get { return _idleTime; }
            set { SetValue(ref _idleTime, value, nameof(IdleTime)); }
        }

        /// <summary>
        /// Takes over the values of the given setting.
        /// </summary>
        /// <param name="setting">The setting to take the values from; null changes nothing.</param>
        public void Merge(LantavoIdleTimeEntry setting)
        {
            if (setting == null)
            {
                return;
            }

            Active = setting.Active;
            IdleTime = setting.IdleTime;
        }

        /// <summary>
        /// Gets or sets the idle time as text in the invariant constant format (for example 00:30:00).
        /// </summary>
        public string IdleTimeString
        {
            get { return IdleTime.ToString("c", CultureInfo.InvariantCulture); }
            set { IdleTime = TimeSpan.Parse(value, CultureInfo.InvariantCulture); }
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            _active = false;
            _idleTime = TimeSpan.Zero;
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
