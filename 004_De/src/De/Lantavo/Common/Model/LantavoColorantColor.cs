namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// A colorant (ink) of a printer.
    /// </summary>
    public enum LantavoColorantColor
    {
        /// <summary>
        /// No colorant.
        /// </summary>
        None = 0,

        /// <summary>
        /// Black.
        /// </summary>
        Black = 1,

        /// <summary>
        /// Cyan.
        /// </summary>
        Cyan = 2,

        /// <summary>
        /// Magenta.
        /// </summary>
        Magenta = 3,

        /// <summary>
        /// Yellow.
        /// </summary>
        Yellow = 4,

        /// <summary>
        /// Fluorescent orange.
        /// </summary>
        OrangeFluorescent = 5,

        /// <summary>
        /// Fluorescent green.
        /// </summary>
        GreenFluorescent = 6,

        /// <summary>
        /// Fluorescent blue.
        /// </summary>
        BlueFluorescent = 7,
    }
}
