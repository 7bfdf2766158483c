namespace De.Lantavo.Common.Model
{
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// The counter every printer has: its total counter.
    /// </summary>
    [DataContract]
    public class LantavoCommonCounter : INotifyPropertyChanged
    {
        private long _totalCounter;

        /// <summary>
        /// Occurs when a counter changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The total counter of the printer.
        /// </summary>
        [DataMember]
        public long TotalCounter
        {
            get { return _totalCounter; }
            set
            {
                if (_totalCounter != value)
                {
                    _totalCounter = value;
                    OnPropertyChanged(nameof(TotalCounter));
                }
            }
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the named property.
        /// </summary>
        /// <param name="propertyName">The property that changed.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
