namespace De.Lantavo.Common.Model
{
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// One counter of an OpenApi printer: its value and its unit.
    /// </summary>
    [DataContract]
    public class LantavoOpenApiCounter : INotifyPropertyChanged
    {
        private long _value;
        private LantavoOpenApiCounterUnitInfo _unitInfo = new LantavoOpenApiCounterUnitInfo();

        /// <summary>
        /// Occurs when the value or the unit changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The value of the counter.
        /// </summary>
        [DataMember]
        public long Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
                }
            }
        }

        /// <summary>
        /// The unit the counter counts in.
        /// </summary>
        [DataMember]
        public LantavoOpenApiCounterUnitInfo UnitInfo
        {
            get { return _unitInfo; }
            set
            {
                _unitInfo = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UnitInfo)));
            }
        }

        /// <summary>
        /// Gets or sets the code of the unit the printer reports for the counter.
        /// </summary>
        [DataMember]
        public int Unit { get; set; }
    }
}
