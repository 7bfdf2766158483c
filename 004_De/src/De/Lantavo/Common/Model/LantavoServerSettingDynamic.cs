namespace De.Lantavo.Common.Model
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// The server settings that change while the server runs; they are saved to the server setting file.
    /// </summary>
    [DataContract]
    public class LantavoServerSettingDynamic : INotifyPropertyChanged
    {
        private string _keyCode;
        private bool _isJobManagerPaused;
        private bool _cleanPendingQueueAtStartup;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoServerSettingDynamic"/> class with its defaults.
        /// </summary>
        public LantavoServerSettingDynamic()
        {
            SetDefaults();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the licence key code.
        /// </summary>
        [DataMember]
        public string KeyCode
        {
            get { return _keyCode; }
            set { SetValue(ref _keyCode, value, nameof(KeyCode)); }
        }

        /// <summary>
        /// Gets or sets whether the job manager is paused.
        /// </summary>
        [DataMember]
        public bool IsJobManagerPaused
        {
            get { return _isJobManagerPaused; }
            set { SetValue(ref _isJobManagerPaused, value, nameof(IsJobManagerPaused)); }
        }

        /// <summary>
        /// Gets or sets whether the pending queue is cleaned when the server starts.
        /// </summary>
        [DataMember]
        public bool CleanPendingQueueAtStartup
        {
            get { return _cleanPendingQueueAtStartup; }
            set { SetValue(ref _cleanPendingQueueAtStartup, value, nameof(CleanPendingQueueAtStartup)); }
        }

        /// <summary>
        /// Takes over the values of the given setting.
        /// </summary>
        /// <param name="setting">The setting to take the values from; null changes nothing.</param>
        public void Merge(LantavoServerSettingDynamic setting)
        {
            if (setting == null)
            {
                return;
            }

            KeyCode = setting.KeyCode;
            IsJobManagerPaused = setting.IsJobManagerPaused;
            CleanPendingQueueAtStartup = setting.CleanPendingQueueAtStartup;
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            _keyCode = null;
            _isJobManagerPaused = false;
            _cleanPendingQueueAtStartup = false;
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
