namespace De.Lantavo.Common.Model
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    /// <summary>
    /// The errors and activities of a printer, as it reports them.
    /// </summary>
    [DataContract]
    public class LantavoPrinterStateBidi : INotifyPropertyChanged
    {
        private LantavoPrinterErrors _errors;
        private LantavoPrinterActivities _activities;
        private LantavoPrinterWarnings _warnings;

        /// <summary>
        /// Creates the object with no errors.
        /// </summary>
        public LantavoPrinterStateBidi()
        {
        }

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The printer's errors.
        /// </summary>
        [DataMember]
        public LantavoPrinterErrors Errors
        {
            get => _errors;
            set => SetField(ref _errors, value);
        }

        /// <summary>
        /// What the printer is busy with.
        /// </summary>
        [DataMember]
        public LantavoPrinterActivities Activities
        {
            get => _activities;
            set => SetField(ref _activities, value);
        }

        /// <summary>
        /// The warnings the printer reports.
        /// </summary>
        [DataMember]
        public LantavoPrinterWarnings Warnings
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
