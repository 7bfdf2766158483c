namespace De.Lantavo.Common.Model
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Runtime.Serialization;

    /// <summary>
    /// When the printer powers up and down on one day of the week.
    /// </summary>
    [DataContract]
    public class LantavoPowerUpDownEntry : INotifyPropertyChanged
    {
        private bool _active;
        private TimeSpan _powerUp;
        private TimeSpan _powerDown;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoPowerUpDownEntry"/> class with its defaults.
        /// </summary>
        public LantavoPowerUpDownEntry()
        {
            SetDefaults();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets whether the entry is used.
        /// </summary>
        [DataMember]
        public bool Active
        {
            get { return _active; }
            set { SetValue(ref _active, value, nameof(Active)); }
        }

        /// <summary>
        /// Gets or sets the time of day the printer powers up.
        /// </summary>
        [DataMember]
        public TimeSpan PowerUp
        {
            get { return _powerUp; }
            set { SetValue(ref _powerUp, value, nameof(PowerUp)); }
        }

        /// <summary>
        /// Gets or sets the time of day the printer powers down.
        /// </summary>
        [DataMember]
        public TimeSpan PowerDown
        {
            get { return _powerDown; }
            set { SetValue(ref _powerDown, value, nameof(PowerDown)); }
        }

        /// <summary>
        /// Takes over the values of the given setting.
        /// </summary>
        /// <param name="setting">The setting to take the values from; null changes nothing.</param>
        public void Merge(LantavoPowerUpDownEntry setting)
        {
            if (setting == null)
            {
                return;
            }

            Active = setting.Active;
            PowerUp = setting.PowerUp;
            PowerDown = setting.PowerDown;
        }

        /// <summary>
        /// Gets or sets the time of day the printer powers up as text (for example 07:30:00).
        /// </summary>
        public string PowerUpString
        {
            get { return PowerUp.ToString("c", CultureInfo.InvariantCulture); }
            set { PowerUp = TimeSpan.Parse(value, CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Gets or sets the time of day the printer powers down as text (for example 19:00:00).
        /// </summary>
        public string PowerDownString
        {
            get { return PowerDown.ToString("c", CultureInfo.InvariantCulture); }
            set { PowerDown = TimeSpan.Parse(value, CultureInfo.InvariantCulture); }
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            _active = false;
            _powerUp = TimeSpan.Zero;
            _powerDown = TimeSpan.Zero;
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
