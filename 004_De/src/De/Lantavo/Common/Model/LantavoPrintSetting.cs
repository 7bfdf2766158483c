namespace De.Lantavo.Common.Model
{
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// The print settings of a job area.
    /// </summary>
    [DataContract]
    public class LantavoPrintSetting : INotifyPropertyChanged
    {
        private LantavoNestMode _nestingMode;
        private int _setCount = 1;

        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrintSetting()
        {
        }

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// How the job objects are nested.
        /// </summary>
        [DataMember]
        public LantavoNestMode NestingMode
        {
            get => _nestingMode;
            set
            {
                if (_nestingMode != value)
                {
                    _nestingMode = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NestingMode)));
                }
            }
        }

        /// <summary>
        /// Gets or sets how many sets of the job are printed (each set holds every panel's copies once).
        /// </summary>
        [DataMember]
        public int SetCount
        {
            get => _setCount;
            set
            {
                if (_setCount != value)
                {
                    _setCount = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SetCount)));
                }
            }
        }
    }
}
