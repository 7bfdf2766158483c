namespace De.Lantavo.Common.Model
{
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// The state of the printer's bidirectional connection.
    /// </summary>
    [DataContract]
    public class LantavoBidiStateInfo : INotifyPropertyChanged
    {
        private LantavoBidiState _state;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets whether the printer answers.
        /// </summary>
        [DataMember]
        public LantavoBidiState State
        {
            get => _state;
            set
            {
                if (_state != value)
                {
                    _state = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(State)));
                }
            }
        }
    }
}
