namespace De.Lantavo.Common.Model
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    /// <summary>
    /// The errors and warnings of a feeder.
    /// </summary>
    [DataContract]
    public class LantavoFeederState : INotifyPropertyChanged
    {
        private LantavoFeederErrors _errors;
        private LantavoFeederWarnings _warnings;

        /// <summary>
        /// Creates the object with no errors.
        /// </summary>
        public LantavoFeederState()
        {
        }

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The feeder's errors.
        /// </summary>
        [DataMember]
        public LantavoFeederErrors Errors
        {
            get => _errors;
            set => SetField(ref _errors, value);
        }

        /// <summary>
        /// The feeder's warnings.
        /// </summary>
        [DataMember]
        public LantavoFeederWarnings Warnings
        {
            get => _warnings;
            set => SetField(ref _warnings, value);
        }

        private void SetField<TValue>(ref TValue field, TValue value, [CallerMemberName] string propertyName = null)
        {
            if (!Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
