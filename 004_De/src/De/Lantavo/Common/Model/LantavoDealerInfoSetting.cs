namespace De.Lantavo.Common.Model
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// What the dealer of the system is called and how to reach it.
    /// </summary>
    [DataContract]
    public class LantavoDealerInfoSetting : INotifyPropertyChanged
    {
        private string _name;
        private string _customerName;
        private string _suppliesNumber;
        private string _serviceNumber;
        private byte[] _dealerLogoData;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoDealerInfoSetting"/> class with its defaults.
        /// </summary>
        public LantavoDealerInfoSetting()
        {
            SetDefaults();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the name of the dealer.
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return _name; }
            set { SetValue(ref _name, value, nameof(Name)); }
        }

        /// <summary>
        /// Gets or sets the name of the customer.
        /// </summary>
        [DataMember]
        public string CustomerName
        {
            get { return _customerName; }
            set { SetValue(ref _customerName, value, nameof(CustomerName)); }
        }

        /// <summary>
        /// Gets or sets the phone number for supplies.
        /// </summary>
        [DataMember]
        public string SuppliesNumber
        {
            get { return _suppliesNumber; }
            set { SetValue(ref _suppliesNumber, value, nameof(SuppliesNumber)); }
        }

        /// <summary>
        /// Gets or sets the phone number of the service.
        /// </summary>
        [DataMember]
        public string ServiceNumber
        {
            get { return _serviceNumber; }
            set { SetValue(ref _serviceNumber, value, nameof(ServiceNumber)); }
        }

        /// <summary>
        /// Gets or sets the logo of the dealer.
        /// </summary>
        [DataMember]
        public byte[] DealerLogoData
        {
            get { return _dealerLogoData; }
            set { SetValue(ref _dealerLogoData, value, nameof(DealerLogoData)); }
        }

        /// <summary>
        /// Takes over the values of the given setting.
        /// </summary>
        /// <param name="setting">The setting to take the values from; null changes nothing.</param>
        public void Merge(LantavoDealerInfoSetting setting)
        {
            if (setting == null)
            {
                return;
            }

            Name = setting.Name;
            CustomerName = setting.CustomerName;
            SuppliesNumber = setting.SuppliesNumber;
            ServiceNumber = setting.ServiceNumber;
            DealerLogoData = setting.DealerLogoData;
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            _name = null;
            _customerName = null;
            _suppliesNumber = null;
            _serviceNumber = null;
            _dealerLogoData = null;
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
