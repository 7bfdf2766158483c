namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    using De.Lantavo.Common.Localization;

    /// <summary>
    /// A scan quality preset: the scanner settings and the filters a scan is processed with.
    /// </summary>
    [DataContract]
    public class LantavoScanQualityPreset : LantavoListEntry<LantavoScanQualityPreset>, ILantavoLocalizedDisplayName
    {
        private string _localizationKey;
        private LantavoScanQualityPresetIconKey _iconKey;
        private LantavoColorMode _blackAndWhiteOrGrayMode;
        private bool _blackAndWhiteOrGrayActive;
        private bool _colorActive;
        private long _scannerId;
        private LantavoScannerSpecificSetting _scannerSetting;
        private LantavoScanFilterChainMono _filterChainMono;
        private LantavoScanFilterChainColor _filterChainColor;

        /// <summary>
        /// Creates the preset for any scanner with default settings and filters.
        /// </summary>
        public LantavoScanQualityPreset()
        {
            _scannerId = -1;
            _scannerSetting = new LantavoScannerSpecificSetting();
            _filterChainMono = new LantavoScanFilterChainMono();
            _filterChainColor = new LantavoScanFilterChainColor();
        }

        /// <inheritdoc />
        [DataMember]
        public string LocalizationKey
        {
            get { return _localizationKey; }
            set { SetValue(ref _localizationKey, value, nameof(LocalizationKey)); }
        }

        /// <summary>Gets or sets the icon shown for the preset.</summary>
        [DataMember]
        public LantavoScanQualityPresetIconKey IconKey
        {
            get { return _iconKey; }
            set { SetValue(ref _iconKey, value, nameof(IconKey)); }
        }

        /// <summary>Gets or sets the colour mode of a monochrome scan (black and white or grey).</summary>
        [DataMember]
        public LantavoColorMode BlackAndWhiteOrGrayMode
        {
            get { return _blackAndWhiteOrGrayMode; }
            set { SetValue(ref _blackAndWhiteOrGrayMode, value, nameof(BlackAndWhiteOrGrayMode)); }
        }

        /// <summary>Gets or sets whether the preset is offered for monochrome scans.</summary>
        [DataMember]
        public bool BlackAndWhiteOrGrayActive
        {
            get { return _blackAndWhiteOrGrayActive; }
            set { SetValue(ref _blackAndWhiteOrGrayActive, value, nameof(BlackAndWhiteOrGrayActive)); }
        }

        /// <summary>Gets or sets whether the preset is offered for colour scans.</summary>
        [DataMember]
        public bool ColorActive
        {
            get { return _colorActive; }
            set { SetValue(ref _colorActive, value, nameof(ColorActive)); }
        }

        /// <summary>Gets or sets the scanner the preset is made for; -1 for any.</summary>
        [DataMember]
        public long ScannerId
        {
            get { return _scannerId; }
            set { SetValue(ref _scannerId, value, nameof(ScannerId)); }
        }

        /// <summary>Gets or sets the scanner's own settings.</summary>
        [DataMember]
        public LantavoScannerSpecificSetting ScannerSetting
        {
            get { return _scannerSetting; }
            set { SetValue(ref _scannerSetting, value, nameof(ScannerSetting)); }
        }

        /// <summary>Gets or sets the filters of a monochrome scan.</summary>
        [DataMember]
        public LantavoScanFilterChainMono FilterChainMono
        {
            get { return _filterChainMono; }
            set { SetValue(ref _filterChainMono, value, nameof(FilterChainMono)); }
        }

        /// <summary>Gets or sets the filters of a colour scan.</summary>
        [DataMember]
        public LantavoScanFilterChainColor FilterChainColor
        {
            get { return _filterChainColor; }
            set { SetValue(ref _filterChainColor, value, nameof(FilterChainColor)); }
        }

        /// <summary>
        /// Writes the preset's filters into a job's scan setting.
        /// </summary>
        /// <param name="setting">The scan setting of the job file.</param>
        public void ApplySettingTo(LantavoScanSetting setting)
        {
            if (setting == null)
            {
                throw new ArgumentNullException(nameof(setting));
            }

            setting.FilterChainMono = FilterChainMono.DeepClone();
            setting.FilterChainColor = FilterChainColor.DeepClone();
        }
    }
}
