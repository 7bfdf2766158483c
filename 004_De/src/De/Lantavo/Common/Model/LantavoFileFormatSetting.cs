namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The system wide settings of how input files are read: which files are refused, the minimum lines and greys of plot files, PostScript rendering and the fallback font.
    /// </summary>
    [DataContract]
    public class LantavoFileFormatSetting
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoFileFormatSetting()
        {
            ExcludedFileExtensions = new List<string>();
        }

        /// <summary>
        /// The file extensions (lower case) that are not accepted.
        /// </summary>
        [DataMember]
        public List<string> ExcludedFileExtensions { get; set; }

        /// <summary>
        /// The thinnest line of HP-GL files in points.
        /// </summary>
        [DataMember]
        public double HpglMinimumLineWidth { get; set; }

        /// <summary>
        /// The lightest grey of HP-GL halftones, from 0 to 1.
        /// </summary>
        [DataMember]
        public double HpglMinimumGrayscale { get; set; }

        /// <summary>
        /// The line width in points below which HP-GL lines are snapped to solid instead of dithered.
        /// </summary>
        [DataMember]
        public double HpglMinimumDitheredLineWidth { get; set; }

        /// <summary>
        /// The thinnest line weight of DWF files.
        /// </summary>
        [DataMember]
        public int DwfMinimumLineWeight { get; set; }

        /// <summary>
        /// The smallest feature of PostScript rendered in black and white, in pixels.
        /// </summary>
        [DataMember]
        public double PostscriptMinimumFeatureSize { get; set; }

        /// <summary>
        /// The thinnest line of PostScript, in pixels.
        /// </summary>
        [DataMember]
        public double PostscriptMinimumLineWidth { get; set; }

        /// <summary>
        /// The dither mode of PostScript rendered in black and white.
        /// </summary>
        [DataMember]
        public LantavoPostscriptDitherModeEx PostscriptMonochromeDitherMode { get; set; }

        /// <summary>
        /// The steps per inch of Calcomp plot files.
        /// </summary>
        [DataMember]
        public int CalcompStepsPerInch { get; set; }

        /// <summary>
        /// Whether the colour of files is detected when they arrive.
        /// </summary>
        [DataMember]
        public bool DetectColor { get; set; }

        /// <summary>
        /// Whether FallbackFont replaces fonts missing in PostScript and PDF files.
        /// </summary>
        [DataMember]
        public bool EnableFontFallbackOverwrite { get; set; }

        /// <summary>
        /// The font file (in the system fonts folder) that replaces missing fonts.
        /// </summary>
        [DataMember]
        public string FallbackFont { get; set; }

        /// <summary>
        /// Brings file extensions into the form they are compared in: trimmed, lower case, without empty and repeated entries.
        /// </summary>
        /// <param name="extensions">The extensions as given.</param>
        public static string[] NormalizeStrings(IEnumerable<string> extensions)
        {
            return (extensions ?? Enumerable.Empty<string>())
                .Where(extension => !string.IsNullOrWhiteSpace(extension))
                .Select(extension => extension.Trim().ToLowerInvariant())
                .Distinct()
                .ToArray();
        }
    }
}
