namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The colour space of colour management and of colour profiles; several spellings name the same space.
    /// </summary>
    [DataContract]
    public enum LantavoColorManagementColorSpace
    {
        /// <summary>
        /// No colour management.
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// Same as None.
        /// </summary>
        Off = None,

        /// <summary>
        /// RGB.
        /// </summary>
        [EnumMember]
        DeviceRgb = 1,

        /// <summary>
        /// Same as DeviceRgb.
        /// </summary>
        Rgb = DeviceRgb,

        /// <summary>
        /// Same as DeviceRgb.
        /// </summary>
        RGB = DeviceRgb,

        /// <summary>
        /// Same as DeviceRgb.
        /// </summary>
        sRGB = DeviceRgb,

        /// <summary>
        /// CMYK.
        /// </summary>
        [EnumMember]
        DeviceCmyk = 2,

        /// <summary>
        /// Same as DeviceCmyk.
        /// </summary>
        Cmyk = DeviceCmyk,

        /// <summary>
        /// Same as DeviceCmyk.
        /// </summary>
        CMYK = DeviceCmyk,

        /// <summary>
        /// CIE Lab (D50, 2 degree observer), the ICC managed space.
        /// </summary>
        [EnumMember]
        Lab = 3,

        /// <summary>
        /// Same as Lab.
        /// </summary>
        LAB = Lab,

        /// <summary>
        /// Same as Lab.
        /// </summary>
        Icc = Lab,

        /// <summary>
        /// Same as Lab.
        /// </summary>
        CieLab = Lab,

        /// <summary>
        /// Same as Lab.
        /// </summary>
        CIE_Lab = Lab,

        /// <summary>
        /// Same as Lab.
        /// </summary>
        LabD50_2Degree = Lab,

        /// <summary>
        /// A monochrome device.
        /// </summary>
        [EnumMember]
        DeviceMonochrome = 4,

        /// <summary>
        /// Grey values.
        /// </summary>
        [EnumMember]
        Gray = 5,

        /// <summary>
        /// Same as Gray.
        /// </summary>
        Grey = Gray,

        /// <summary>
        /// CMYK sent to the device without colour management.
        /// </summary>
        [EnumMember]
        CMYK_DIRECT = 6,

        /// <summary>
        /// CIE Lab after CIE 15 (2004), D50, 2 degree observer.
        /// </summary>
        [EnumMember]
        LabCie15Ci_2004_D50_2Degree = 7,
    }
}
