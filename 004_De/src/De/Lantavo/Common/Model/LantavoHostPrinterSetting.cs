namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// The settings of the host printer: master copies, image length, queueing and media sizes.
    /// </summary>
    [DataContract]
    public class LantavoHostPrinterSetting : INotifyPropertyChanged
    {
        private double _masterLeadCopy;
        private double _masterTrailCopy;
        private double _masterLeadPrint;
        private double _masterTrailPrint;
        private double _maximumImageLength;
        private LantavoMaximumImageLengthBehavior _maximumImageLengthBehavior;
        private LantavoJobQueueingMode _queueingMode;
        private LantavoHostPrinterMediaSizeMode _mediaSizeMode;
        private List<LantavoMediaZoom> _mediaZoom;
        private LantavoColorantColor _monochromeColorant;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoHostPrinterSetting"/> class with its defaults.
        /// </summary>
        public LantavoHostPrinterSetting()
        {
            SetDefaults();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the lead edge of a copy in millimeters.
        /// </summary>
        [DataMember]
        public double MasterLeadCopy
        {
            get { return _masterLeadCopy; }
            set { SetValue(ref _masterLeadCopy, value, nameof(MasterLeadCopy)); }
        }

        /// <summary>
        /// Gets or sets the trail edge of a copy in millimeters.
        /// </summary>
        [DataMember]
        public double MasterTrailCopy
        {
            get { return _masterTrailCopy; }
            set { SetValue(ref _masterTrailCopy, value, nameof(MasterTrailCopy)); }
        }

        /// <summary>
        /// Gets or sets the lead edge of a print in millimeters.
        /// </summary>
        [DataMember]
        public double MasterLeadPrint
        {
            get { return _masterLeadPrint; }
            set { SetValue(ref _masterLeadPrint, value, nameof(MasterLeadPrint)); }
        }

        /// <summary>
        /// Gets or sets the trail edge of a print in millimeters.
        /// </summary>
        [DataMember]
        public double MasterTrailPrint
        {
            get { return _masterTrailPrint; }
            set { SetValue(ref _masterTrailPrint, value, nameof(MasterTrailPrint)); }
        }

        /// <summary>
        /// Gets or sets the maximum image length in millimeters; 0 means no limit.
        /// </summary>
        [DataMember]
        public double MaximumImageLength
        {
            get { return _maximumImageLength; }
            set { SetValue(ref _maximumImageLength, value, nameof(MaximumImageLength)); }
        }

        /// <summary>
        /// Gets or sets what happens to an image longer than the maximum.
        /// </summary>
        [DataMember]
        public LantavoMaximumImageLengthBehavior MaximumImageLengthBehavior
        {
            get { return _maximumImageLengthBehavior; }
            set { SetValue(ref _maximumImageLengthBehavior, value, nameof(MaximumImageLengthBehavior)); }
        }

        /// <summary>
        /// Gets or sets how jobs are queued to the host printer.
        /// </summary>
        [DataMember]
        public LantavoJobQueueingMode QueueingMode
        {
            get { return _queueingMode; }
            set { SetValue(ref _queueingMode, value, nameof(QueueingMode)); }
        }

        /// <summary>
        /// Gets or sets how media sizes of the host printer are determined.
        /// </summary>
        [DataMember]
        public LantavoHostPrinterMediaSizeMode MediaSizeMode
        {
            get { return _mediaSizeMode; }
            set { SetValue(ref _mediaSizeMode, value, nameof(MediaSizeMode)); }
        }

        /// <summary>
        /// Takes over the values of the given setting.
        /// </summary>
        /// <param name="setting">The setting to take the values from; null changes nothing.</param>
        public void Merge(LantavoHostPrinterSetting setting)
        {
            if (setting == null)
            {
                return;
            }

            MasterLeadCopy = setting.MasterLeadCopy;
            MasterTrailCopy = setting.MasterTrailCopy;
            MasterLeadPrint = setting.MasterLeadPrint;
            MasterTrailPrint = setting.MasterTrailPrint;
            MaximumImageLength = setting.MaximumImageLength;
            MaximumImageLengthBehavior = setting.MaximumImageLengthBehavior;
            QueueingMode = setting.QueueingMode;
            MediaSizeMode = setting.MediaSizeMode;
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        /// <summary>
        /// Gets or sets the favourite media of the host printer offered in the zoom settings.
        /// </summary>
        [DataMember]
        public List<LantavoMediaZoom> MediaZoom
        {
            get { return _mediaZoom ?? (_mediaZoom = new List<LantavoMediaZoom>()); }
            set { SetValue(ref _mediaZoom, value, nameof(MediaZoom)); }
        }

        /// <summary>
        /// Gets or sets the colorant the host printer prints monochrome jobs with.
        /// </summary>
        [DataMember]
        public LantavoColorantColor MonochromeColorant
        {
            get { return _monochromeColorant; }
            set { SetValue(ref _monochromeColorant, value, nameof(MonochromeColorant)); }
        }

        private void SetDefaults()
        {
            _masterLeadCopy = 0.0;
            _masterTrailCopy = 0.0;
            _masterLeadPrint = 0.0;
            _masterTrailPrint = 0.0;
            _maximumImageLength = 0.0;
            _maximumImageLengthBehavior = LantavoMaximumImageLengthBehavior.Cut;
            _queueingMode = LantavoJobQueueingMode.Conditional;
            _mediaSizeMode = LantavoHostPrinterMediaSizeMode.Undefined;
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
