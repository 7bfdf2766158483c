namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How PostScript and PDF files are rendered. The static members are the engine wide settings the worker gets at its start.
    /// </summary>
    [DataContract]
    public class LantavoPsSetting
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPsSetting()
        {
        }

        /// <summary>
        /// Whether transparency is rendered.
        /// </summary>
        [DataMember]
        public bool ApplyTransparency { get; set; }

        /// <summary>
        /// The smallest feature kept in black and white.
        /// </summary>
        [DataMember]
        public LantavoPostscriptMinFeatureSize MinFeatureSize { get; set; }

        /// <summary>
        /// The thinnest line.
        /// </summary>
        [DataMember]
        public LantavoPostscriptMinLineWidth MinLineWidth { get; set; }

        /// <summary>
        /// Whether images are not interpolated.
        /// </summary>
        [DataMember]
        public bool NoInterpolation { get; set; }

        /// <summary>
        /// The resolution in pixels per inch that images are dithered at.
        /// </summary>
        [DataMember]
        public int DitherPPI { get; set; }

        /// <summary>
        /// The screen frequency in lines per inch for black and white; 0 for the engine's default.
        /// </summary>
        [DataMember]
        public int ScreenFrequency { get; set; }

        /// <summary>
        /// The dither mode for black and white.
        /// </summary>
        [DataMember]
        public LantavoPostscriptDitherModeEx DitherMode { get; set; }

        /// <summary>
        /// Whether PDF annotations are rendered.
        /// </summary>
        [DataMember]
        public bool ShowAnnotations { get; set; }

        /// <summary>
        /// The anti-aliasing of text (engine wide).
        /// </summary>
        public static LantavoPostscriptAntialiasingMode TextAlphaBits { get; set; }

        /// <summary>
        /// The anti-aliasing of graphics (engine wide).
        /// </summary>
        public static LantavoPostscriptAntialiasingMode GraphicsAlphaBits { get; set; }

        /// <summary>
        /// Whether glyphs are aligned to pixels (engine wide).
        /// </summary>
        public static bool AlignToPixels { get; set; }

        /// <summary>
        /// The engine's method of widening thin lines (engine wide).
        /// </summary>
        public static int MinimumLineWidthMode { get; set; }

        /// <summary>
        /// Whether Ghostscript's delayed binding is suppressed (engine wide).
        /// </summary>
        public static bool SuppressDelayBind { get; set; }

        /// <summary>
        /// Copies the values of another setting into this one.
        /// </summary>
        /// <param name="other">The setting to copy.</param>
        public void CopyContent(LantavoPsSetting other)
        {
            ApplyTransparency = other.ApplyTransparency;
            MinFeatureSize = other.MinFeatureSize;
            MinLineWidth = other.MinLineWidth;
            NoInterpolation = other.NoInterpolation;
            DitherPPI = other.DitherPPI;
            ScreenFrequency = other.ScreenFrequency;
            DitherMode = other.DitherMode;
            ShowAnnotations = other.ShowAnnotations;
        }

        /// <summary>
        /// Whether another setting holds the same values.
        /// </summary>
        /// <param name="other">The setting to compare with.</param>
        public bool ContentEquals(LantavoPsSetting other)
        {
            return other != null
                && ApplyTransparency == other.ApplyTransparency
                && MinFeatureSize == other.MinFeatureSize
                && MinLineWidth == other.MinLineWidth
                && NoInterpolation == other.NoInterpolation
                && DitherPPI == other.DitherPPI
                && ScreenFrequency == other.ScreenFrequency
                && DitherMode == other.DitherMode
                && ShowAnnotations == other.ShowAnnotations;
        }
    }
}
