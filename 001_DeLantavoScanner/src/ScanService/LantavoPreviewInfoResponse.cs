using System.Runtime.Serialization;

namespace De.Lantavo.ScanService
{
    /// <summary>
    /// The image format of the rows a scan sends.
    /// </summary>
    [DataContract]
    public class LantavoPreviewInfoResponse
    {
        /// <summary>
        /// The colour model of the rows.
        /// </summary>
        [DataMember]
        public LantavoColorModel ColorModel { get; set; }

        /// <summary>
        /// The samples per pixel (1 or 3).
        /// </summary>
        [DataMember]
        public int ColorsPerSample { get; set; }

        /// <summary>
        /// The bits of one sample.
        /// </summary>
        [DataMember]
        public int BitsPerColor { get; set; }

        /// <summary>
        /// The horizontal resolution in dpi.
        /// </summary>
        [DataMember]
        public double DpiX { get; set; }

        /// <summary>
        /// The vertical resolution in dpi.
        /// </summary>
        [DataMember]
        public double DpiY { get; set; }

        /// <summary>
        /// The number of rows.
        /// </summary>
        [DataMember]
        public uint RowsPerImage { get; set; }

        /// <summary>
        /// The pixels of a row.
        /// </summary>
        [DataMember]
        public uint SamplesPerRow { get; set; }

        /// <summary>
        /// The bytes of a row, padding included.
        /// </summary>
        [DataMember]
        public int BytesPerRow { get; set; }
    }
}
