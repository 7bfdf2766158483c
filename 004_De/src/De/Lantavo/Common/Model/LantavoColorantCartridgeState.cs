namespace De.Lantavo.Common.Model
{
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// The errors and warnings a cartridge (toner or web cleaner) reports; tells each change.
    /// </summary>
    [DataContract]
    public class LantavoColorantCartridgeState : INotifyPropertyChanged
    {
        private LantavoCartridgeErrors _errors;
        private LantavoCartridgeWarnings _warnings;

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Gets or sets the errors.</summary>
        [DataMember]
        public LantavoCartridgeErrors Errors
        {
            get => _errors;
            set
            {
                if (_errors != value)
                {
                    _errors = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Errors)));
                }
            }
        }

        /// <summary>Gets or sets the warnings.</summary>
        [DataMember]
        public LantavoCartridgeWarnings Warnings
        {
            get => _warnings;
            set
            {
                if (_warnings != value)
                {
                    _warnings = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Warnings)));
                }
            }
        }
    }
}
