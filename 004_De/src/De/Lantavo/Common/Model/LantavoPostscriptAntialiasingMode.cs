namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The anti-aliasing bits Ghostscript uses for text or graphics.
    /// </summary>
    public enum LantavoPostscriptAntialiasingMode
    {
        /// <summary>
        /// No anti-aliasing.
        /// </summary>
        None = 0,

        /// <summary>
        /// Two bits.
        /// </summary>
        Low = 2,

        /// <summary>
        /// Four bits.
        /// </summary>
        High = 4,
    }
}
