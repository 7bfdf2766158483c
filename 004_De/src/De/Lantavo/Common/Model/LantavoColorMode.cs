namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The colour mode of a scan, a page or a print; several spellings name the same mode.
    /// </summary>
    [DataContract]
    public enum LantavoColorMode
    {
        /// <summary>
        /// The mode is chosen from the page and the printer.
        /// </summary>
        [EnumMember]
        Automatic = 0,

        /// <summary>
        /// Same as Automatic.
        /// </summary>
        Auto = Automatic,

        /// <summary>
        /// One bit per pixel, black and white.
        /// </summary>
        [EnumMember]
        Monochrome = 1,

        /// <summary>
        /// Same as Monochrome.
        /// </summary>
        BlackWhite = Monochrome,

        /// <summary>
        /// Same as Monochrome.
        /// </summary>
        BlackAndWhite = Monochrome,

        /// <summary>
        /// Same as Monochrome.
        /// </summary>
        Bitonal = Monochrome,

        /// <summary>
        /// A scan in black and white; same as Monochrome.
        /// </summary>
        SimulatedBlackAndWhiteColorMode = Monochrome,

        /// <summary>
        /// Eight bit grey values.
        /// </summary>
        [EnumMember]
        GrayScale = 2,

        /// <summary>
        /// Same as GrayScale.
        /// </summary>
        Gray = GrayScale,

        /// <summary>
        /// Same as GrayScale.
        /// </summary>
        Grayscale = GrayScale,

        /// <summary>
        /// A scan in grey values for black and white originals; same as GrayScale.
        /// </summary>
        BlackAndWhiteColorMode = GrayScale,

        /// <summary>
        /// Printed with one colorant in grey values; same as GrayScale.
        /// </summary>
        MonochromeCromaticity = GrayScale,

        /// <summary>
        /// Full colour, 24 bit RGB.
        /// </summary>
        [EnumMember]
        DeviceRgb = 3,

        /// <summary>
        /// Same as DeviceRgb.
        /// </summary>
        Color = DeviceRgb,

        /// <summary>
        /// Same as DeviceRgb.
        /// </summary>
        FullColor = DeviceRgb,

        /// <summary>
        /// Same as DeviceRgb.
        /// </summary>
        Full = DeviceRgb,

        /// <summary>
        /// A scan in 24 bit colour; same as DeviceRgb.
        /// </summary>
        Rgb24ColorMode = DeviceRgb,

        /// <summary>
        /// Colour, with grey and black printed from black ink.
        /// </summary>
        [EnumMember]
        ColorGrayBlack = 4,
    }
}
