namespace De.Lantavo.Common.Model
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// The settings of the touch client.
    /// </summary>
    [DataContract]
    public class LantavoTouchClientSetting : INotifyPropertyChanged
    {
        private string _defaultLanguage;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoTouchClientSetting"/> class with its defaults.
        /// </summary>
        public LantavoTouchClientSetting()
        {
            SetDefaults();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the default language (culture name).
        /// </summary>
        [DataMember]
        public string DefaultLanguage
        {
            get { return _defaultLanguage; }
            set { SetValue(ref _defaultLanguage, value, nameof(DefaultLanguage)); }
        }

        /// <summary>
        /// Takes over the values of the given setting.
        /// </summary>
        /// <param name="setting">The setting to take the values from; null changes nothing.</param>
        public void Merge(LantavoTouchClientSetting setting)
        {
            if (setting == null)
            {
                return;
            }

            DefaultLanguage = setting.DefaultLanguage;
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            _defaultLanguage = null;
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
