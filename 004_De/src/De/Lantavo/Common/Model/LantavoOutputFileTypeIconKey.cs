namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The icon of a file format output preset.
    /// </summary>
    public enum LantavoOutputFileTypeIconKey
    {
        /// <summary>JPEG.</summary>
        JPEG = 0,

        /// <summary>TIFF.</summary>
        TIFF = 1,

        /// <summary>PDF.</summary>
        PDF = 2,

        /// <summary>Same as PDF.</summary>
        Pdf = PDF,

        /// <summary>PDF/A.</summary>
        PDF_A = 3,
    }
}
