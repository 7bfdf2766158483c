namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The type of an input file.
    /// </summary>
    [DataContract]
    public enum LantavoFileType
    {
        /// <summary>
        /// Not known.
        /// </summary>
        [EnumMember]
        Invalid = 0,

        /// <summary>
        /// A raster image.
        /// </summary>
        [EnumMember]
        Image = 1,

        /// <summary>
        /// Same as Image.
        /// </summary>
        Bmp = Image,

        /// <summary>
        /// A scanned raster image (TIFF).
        /// </summary>
        [EnumMember]
        Scan = 2,

        /// <summary>
        /// Same as Scan.
        /// </summary>
        Tiff = Scan,

        /// <summary>
        /// A DWF file.
        /// </summary>
        [EnumMember]
        CadFile = 3,

        /// <summary>
        /// Same as CadFile.
        /// </summary>
        Dwf = CadFile,

        /// <summary>
        /// PostScript.
        /// </summary>
        [EnumMember]
        Postscript = 4,

        /// <summary>
        /// Same as Postscript.
        /// </summary>
        Ps = Postscript,

        /// <summary>
        /// PDF.
        /// </summary>
        [EnumMember]
        Pdf = 5,

        /// <summary>
        /// HP-GL/RTL plot file.
        /// </summary>
        [EnumMember]
        HpglPlt = 6,

        /// <summary>
        /// Same as HpglPlt.
        /// </summary>
        Plt = HpglPlt,

        /// <summary>
        /// HTML.
        /// </summary>
        [EnumMember]
        Html = 7,

        /// <summary>
        /// Another type, not printable.
        /// </summary>
        [EnumMember]
        Another = 8,

        /// <summary>
        /// The file could not be read.
        /// </summary>
        [EnumMember]
        Error = 9,
    }
}
