namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The settings of reading the file formats (HP-GL, PostScript, Calcomp, DWF, fonts).
    /// </summary>
    [DataContract]
    public class LantavoFileFormatSetting : INotifyPropertyChanged
    {
        private List<string> _excludedFileExtensions;
        private double _hpglMinimumLineWidth;
        private int _hpglMinimumGrayscale;
        private double _hpglMinimumDitheredLineWidth;
        private int _postscriptMinimumFeatureSize;
        private int _postscriptMinimumLineWidth;
        private LantavoPostscriptDitherModeEx _postscriptMonochromeDitherMode;
        private int _calcompStepsPerInch;
        private int _dwfMinimumLineWeight;
        private bool _detectColor;
        private bool _enableFontFallbackOverwrite;
        private string _fallbackFont;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoFileFormatSetting"/> class with its defaults.
        /// </summary>
        public LantavoFileFormatSetting()
        {
            SetDefaults();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the file extensions the server does not accept.
        /// </summary>
        [DataMember]
        public List<string> ExcludedFileExtensions
        {
            get { return _excludedFileExtensions; }
            set { _excludedFileExtensions = value; }
        }

        /// <summary>
        /// Gets or sets the minimum line width of HP-GL in millimeters.
        /// </summary>
        [DataMember]
        public double HpglMinimumLineWidth
        {
            get { return _hpglMinimumLineWidth; }
            set { SetValue(ref _hpglMinimumLineWidth, value, nameof(HpglMinimumLineWidth)); }
        }

        /// <summary>
        /// Gets or sets the minimum grayscale of HP-GL lines.
        /// </summary>
        [DataMember]
        public int HpglMinimumGrayscale
        {
            get { return _hpglMinimumGrayscale; }
            set { SetValue(ref _hpglMinimumGrayscale, value, nameof(HpglMinimumGrayscale)); }
        }

        /// <summary>
        /// Gets or sets the minimum width of dithered HP-GL lines in millimeters.
        /// </summary>
        [DataMember]
        public double HpglMinimumDitheredLineWidth
        {
            get { return _hpglMinimumDitheredLineWidth; }
            set { SetValue(ref _hpglMinimumDitheredLineWidth, value, nameof(HpglMinimumDitheredLineWidth)); }
        }

        /// <summary>
        /// Gets or sets the minimum feature size of PostScript.
        /// </summary>
        [DataMember]
        public int PostscriptMinimumFeatureSize
        {
            get { return _postscriptMinimumFeatureSize; }
            set { SetValue(ref _postscriptMinimumFeatureSize, value, nameof(PostscriptMinimumFeatureSize)); }
        }

        /// <summary>
        /// Gets or sets the minimum line width of PostScript.
        /// </summary>
        [DataMember]
        public int PostscriptMinimumLineWidth
        {
            get { return _postscriptMinimumLineWidth; }
            set { SetValue(ref _postscriptMinimumLineWidth, value, nameof(PostscriptMinimumLineWidth)); }
        }

        /// <summary>
        /// Gets or sets the dither mode of PostScript printed in black and white.
        /// </summary>
        [DataMember]
        public LantavoPostscriptDitherModeEx PostscriptMonochromeDitherMode
        {
            get { return _postscriptMonochromeDitherMode; }
            set { SetValue(ref _postscriptMonochromeDitherMode, value, nameof(PostscriptMonochromeDitherMode)); }
        }

        /// <summary>
        /// Gets or sets the steps per inch of Calcomp files.
        /// </summary>
        [DataMember]
        public int CalcompStepsPerInch
        {
            get { return _calcompStepsPerInch; }
            set { SetValue(ref _calcompStepsPerInch, value, nameof(CalcompStepsPerInch)); }
        }

        /// <summary>
        /// Gets or sets the minimum line weight of DWF files.
        /// </summary>
        [DataMember]
        public int DwfMinimumLineWeight
        {
            get { return _dwfMinimumLineWeight; }
            set { SetValue(ref _dwfMinimumLineWeight, value, nameof(DwfMinimumLineWeight)); }
        }

        /// <summary>
        /// Gets or sets whether the colour of files is detected.
        /// </summary>
        [DataMember]
        public bool DetectColor
        {
            get { return _detectColor; }
            set { SetValue(ref _detectColor, value, nameof(DetectColor)); }
        }

        /// <summary>
        /// Gets or sets whether the fallback font replaces missing fonts.
        /// </summary>
        [DataMember]
        public bool EnableFontFallbackOverwrite
        {
            get { return _enableFontFallbackOverwrite; }
            set { SetValue(ref _enableFontFallbackOverwrite, value, nameof(EnableFontFallbackOverwrite)); }
        }

        /// <summary>
        /// Gets or sets the file name of the fallback font.
        /// </summary>
        [DataMember]
        public string FallbackFont
        {
            get { return _fallbackFont; }
            set { SetValue(ref _fallbackFont, value, nameof(FallbackFont)); }
        }

        /// <summary>
        /// Takes over the values of the given setting.
        /// </summary>
        /// <param name="setting">The setting to take the values from; null changes nothing.</param>
        public void Merge(LantavoFileFormatSetting setting)
        {
            if (setting == null)
            {
                return;
            }

            LantavoNewToolsPortable.ReplaceCollection(ExcludedFileExtensions, setting.ExcludedFileExtensions, false);
            HpglMinimumLineWidth = setting.HpglMinimumLineWidth;
            HpglMinimumGrayscale = setting.HpglMinimumGrayscale;
            HpglMinimumDitheredLineWidth = setting.HpglMinimumDitheredLineWidth;
            PostscriptMinimumFeatureSize = setting.PostscriptMinimumFeatureSize;
            PostscriptMinimumLineWidth = setting.PostscriptMinimumLineWidth;
            PostscriptMonochromeDitherMode = setting.PostscriptMonochromeDitherMode;
            CalcompStepsPerInch = setting.CalcompStepsPerInch;
            DwfMinimumLineWeight = setting.DwfMinimumLineWeight;
            DetectColor = setting.DetectColor;
            EnableFontFallbackOverwrite = setting.EnableFontFallbackOverwrite;
            FallbackFont = setting.FallbackFont;
        }

        /// <summary>
        /// Trims the given strings, makes them lower case without a leading dot, and leaves out the
        /// empty ones and repeats.
        /// </summary>
        /// <param name="strings">The strings.</param>
        public static string[] NormalizeStrings(IEnumerable<string> strings)
        {
            return (strings ?? Enumerable.Empty<string>())
                .Select(x => (x ?? string.Empty).Trim().TrimStart('.').ToLowerInvariant())
                .Where(x => x.Length > 0)
                .Distinct()
                .ToArray();
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            _excludedFileExtensions = new List<string>();
            _hpglMinimumLineWidth = 0.0;
            _hpglMinimumGrayscale = 0;
            _hpglMinimumDitheredLineWidth = 0.0;
            _postscriptMinimumFeatureSize = 0;
            _postscriptMinimumLineWidth = 0;
            _postscriptMonochromeDitherMode = LantavoPostscriptDitherModeEx.None;
            _calcompStepsPerInch = 0;
            _dwfMinimumLineWeight = 0;
            _detectColor = false;
            _enableFontFallbackOverwrite = false;
            _fallbackFont = null;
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
