using De.Lantavo.Common.Components;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Contains data of a print accounting entry.
    /// </summary>
    public class LantavoPrintAccountingDataEntry : LantavoBaseAccountingDataEntry
    {
        #region properties

        /// <summary>
        /// Gets or sets the job name.
        /// </summary>
        /// <value>
        /// The name of the job.
        /// </value>
        public string JobName { get; set; }

        /// <summary>
        /// Gets or sets the pages number.
        /// </summary>
        /// <value>
        /// The pages number.
        /// </value>
        public int PageNumber { get; set; }

        /// <summary>
        /// Gets or sets the total pages number.
        /// </summary>
        /// <value>
        /// The total pages number.
        /// </value>
        public int TotalPageNumber { get; set; }

        /// <summary>
        /// Gets or sets the set number.
        /// </summary>
        /// <value>
        /// The set number.
        /// </value>
        public int SetNumber { get; set; }

        /// <summary>
        /// Gets or sets the total set number.
        /// </summary>
        /// <value>
        /// The total set number.
        /// </value>
        public int TotalSetNumber { get; set; }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the size of the images original in [milliinch].
        /// </summary>
        /// <value>
        /// The size of the original.
        /// </value>
        public LantavoPixelSize OriginalSize { get; set; }

        /// <summary>
        /// Gets or sets the original resolution of the image in [dpi].
        /// </summary>
        /// <value>
        /// The original resolution.
        /// </value>
        public LantavoResolution OriginalResolution { get; set; }

        /// <summary>
        /// Gets or sets the size of the printed image in [millimeters].
        /// </summary>
        /// <value>
        /// The size of the print.
        /// </value>
        public LantavoPixelSize PrintSize { get; set; }

        /// <summary>
        /// Gets or sets the print resolution in [dpi].
        /// </summary>
        /// <value>
        /// The print resolution.
        /// </value>
        public LantavoResolution PrintResolution { get; set; }

        /// <summary>
        /// Gets or sets the printmedia-name.
        /// </summary>
        /// <value>
        /// The name of the media.
        /// </value>
        public string MediaName { get; set; }

        /// <summary>
        /// Gets or sets the the printmedia-type.
        /// </summary>
        /// <value>
        /// The type of the media.
        /// </value>
        public int MediaType {get;set;}
        
        /// <summary>
        /// Gets or sets the printmedia-submedia-type.
        /// </summary>
        /// <value>
        /// The type of the sub media.
        /// </value>
        public int SubMediaType {get;set;}
        
        /// <summary>
        /// Gets or sets the printmedia-rollsize <see cref="LantavoMeasure.DefaultLengthUnit"/>
        /// the smallest rollsize available for a given printmediatype.
        /// </summary>
        /// <value>
        /// The size of the roll.
        /// </value>
        public double RollSize {get;set;}


        /// <summary>
        /// Gets or sets the the printmedia-page-size (groesse der Seite auf der das Bild gedruckt wird).
        /// </summary>
        /// <value>
        /// The size of the page.
        /// </value>
        public string PageSize {get;set;}

        /// <summary>
        /// Gets or sets the cyan toner coverage in %.
        /// </summary>
        /// <value>
        /// The coverage cyan.
        /// </value>
        public double CoverageCyan { get; set; }

        /// <summary>
        /// Gets or sets the magenta toner coverage in %.
        /// </summary>
        /// <value>
        /// The coverage magenta.
        /// </value>
        public double CoverageMagenta { get; set; }

        /// <summary>
        /// Gets or sets the yellow toner coverage in %.
        /// </summary>
        /// <value>
        /// The coverage yellow.
        /// </value>
        public double CoverageYellow { get; set; }

        /// <summary>
        /// Gets or sets the black toner coverage in %.
        /// </summary>
        /// <value>
        /// The coverage black.
        /// </value>
        public double CoverageBlack { get; set; }

        /// <summary>
        /// Gets or sets the total toner coverage in %.
        /// </summary>
        /// <value>
        /// The total coverage.
        /// </value>
        public double CoverageTotal { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the image was rotated or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> if is the image was rotated; otherwise, <c>false</c>.
        /// </value>
        public bool Rotation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the image was folded or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the image was folded; otherwise, <c>false</c>.
        /// </value>
        public bool Folding { get; set; }

        /// <summary>
        /// Gets or sets the name of the graphic mode as string.
        /// </summary>
        /// <value>
        /// The name of the graphic mode.
        /// </value>
        public string GraphicsMode { get; set; }

        /// <summary>
        /// Gets or sets the name of the quality mode as string.
        /// </summary>
        /// <value>
        /// The name of the quality mode.
        /// </value>
        public string QualityMode { get; set; }

        /// <summary>
        /// Gets or sets the name of the sender of the email or UI starts the print job
        /// </summary>
        /// <value>
        /// The sender of the email
        /// </value>
        public string Sender { get; set; }

        /// <summary>
        /// Defines the active preset, containing a name greater then 0 byte.
        /// </summary>
        /// <value>
        /// The preset for color control.
        /// </value>
        public string PresetName { get; set; }


        #endregion
    }
}
