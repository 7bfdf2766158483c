using System.Runtime.Serialization;

namespace De.Lantavo.ScanService
{
    /// <summary>
    /// The colour model of scanned rows.
    /// </summary>
    [DataContract]
    public enum LantavoColorModel
    {
        /// <summary>
        /// One grey sample per pixel.
        /// </summary>
        [EnumMember]
        BlackWhite = 0,

        /// <summary>
        /// Red, green and blue samples per pixel.
        /// </summary>
        [EnumMember]
        RGB = 1,
    }
}
