namespace De.Lantavo.Common.Model
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// The settings of the print workflow: separator sheets, delays and tolerances.
    /// </summary>
    [DataContract]
    public class LantavoWorkflowSetting : INotifyPropertyChanged
    {
        private TimeSpan _delayBetweenSets;
        private LantavoSeparatorFields _printJobSeparatorFields;
        private LantavoSeparatorFields _printSetSeparatorFields;
        private double _rollWidthTolerance;
        private double _separatorSheetHeight;
        private LantavoSeparatorSheetHeightMode _separatorSheetHeightMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoWorkflowSetting"/> class with its defaults.
        /// </summary>
        public LantavoWorkflowSetting()
        {
            SetDefaults();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the delay between two print sets.
        /// </summary>
        [DataMember]
        public TimeSpan DelayBetweenSets
        {
            get { return _delayBetweenSets; }
            set { SetValue(ref _delayBetweenSets, value, nameof(DelayBetweenSets)); }
        }

        /// <summary>
        /// Gets or sets the fields printed on a job separator sheet.
        /// </summary>
        [DataMember]
        public LantavoSeparatorFields PrintJobSeparatorFields
        {
            get { return _printJobSeparatorFields; }
            set { SetValue(ref _printJobSeparatorFields, value, nameof(PrintJobSeparatorFields)); }
        }

        /// <summary>
        /// Gets or sets the fields printed on a set separator sheet.
        /// </summary>
        [DataMember]
        public LantavoSeparatorFields PrintSetSeparatorFields
        {
            get { return _printSetSeparatorFields; }
            set { SetValue(ref _printSetSeparatorFields, value, nameof(PrintSetSeparatorFields)); }
        }

        /// <summary>
        /// Gets or sets the tolerance in millimeters when a size is matched to a roll width.
        /// </summary>
        [DataMember]
        public double RollWidthTolerance
        {
            get { return _rollWidthTolerance; }
            set { SetValue(ref _rollWidthTolerance, value, nameof(RollWidthTolerance)); }
        }

        /// <summary>
        /// Gets or sets the height of a separator sheet in millimeters.
        /// </summary>
        [DataMember]
        public double SeparatorSheetHeight
        {
            get { return _separatorSheetHeight; }
            set { SetValue(ref _separatorSheetHeight, value, nameof(SeparatorSheetHeight)); }
        }

        /// <summary>
        /// Gets or sets how the height of a separator sheet is chosen.
        /// </summary>
        [DataMember]
        public LantavoSeparatorSheetHeightMode SeparatorSheetHeightMode
        {
            get { return _separatorSheetHeightMode; }
            set { SetValue(ref _separatorSheetHeightMode, value, nameof(SeparatorSheetHeightMode)); }
        }

        /// <summary>
        /// Takes over the values of the given setting.
        /// </summary>
        /// <param name="setting">The setting to take the values from; null changes nothing.</param>
        public void Merge(LantavoWorkflowSetting setting)
        {
            if (setting == null)
            {
                return;
            }

            DelayBetweenSets = setting.DelayBetweenSets;
            PrintJobSeparatorFields = setting.PrintJobSeparatorFields;
            PrintSetSeparatorFields = setting.PrintSetSeparatorFields;
            RollWidthTolerance = setting.RollWidthTolerance;
            SeparatorSheetHeight = setting.SeparatorSheetHeight;
            SeparatorSheetHeightMode = setting.SeparatorSheetHeightMode;
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            _delayBetweenSets = TimeSpan.Zero;
            _printJobSeparatorFields = LantavoSeparatorFields.None;
            _printSetSeparatorFields = LantavoSeparatorFields.None;
            _rollWidthTolerance = 0.0;
            _separatorSheetHeight = 0.0;
            _separatorSheetHeightMode = LantavoSeparatorSheetHeightMode.Fixed;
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
