namespace De.Lantavo.Common.Model
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// The settings of the scanner of the system.
    /// </summary>
    [DataContract]
    public class LantavoSystemScannerSetting : INotifyPropertyChanged
    {
        private bool _startButtonEnabled;
        private LantavoScanSpeed _scanSpeed;
        private int _currentScannerId;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoSystemScannerSetting"/> class with its defaults.
        /// </summary>
        public LantavoSystemScannerSetting()
        {
            SetDefaults();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets whether the start button of the scanner starts a scan.
        /// </summary>
        [DataMember]
        public bool StartButtonEnabled
        {
            get { return _startButtonEnabled; }
            set { SetValue(ref _startButtonEnabled, value, nameof(StartButtonEnabled)); }
        }

        /// <summary>
        /// Gets or sets the scan speed.
        /// </summary>
        [DataMember]
        public LantavoScanSpeed ScanSpeed
        {
            get { return _scanSpeed; }
            set { SetValue(ref _scanSpeed, value, nameof(ScanSpeed)); }
        }

        /// <summary>
        /// Gets or sets the id of the scanner in use.
        /// </summary>
        [DataMember]
        public int CurrentScannerId
        {
            get { return _currentScannerId; }
            set { SetValue(ref _currentScannerId, value, nameof(CurrentScannerId)); }
        }

        /// <summary>
        /// Takes over the values of the given setting.
        /// </summary>
        /// <param name="setting">The setting to take the values from; null changes nothing.</param>
        public void Merge(LantavoSystemScannerSetting setting)
        {
            if (setting == null)
            {
                return;
            }

            StartButtonEnabled = setting.StartButtonEnabled;
            ScanSpeed = setting.ScanSpeed;
            CurrentScannerId = setting.CurrentScannerId;
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            _startButtonEnabled = false;
            _scanSpeed = LantavoScanSpeed.Normal;
            _currentScannerId = 0;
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
