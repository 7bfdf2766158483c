namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The thinnest line, in pixels of the render resolution, that PostScript and PDF lines are widened to.
    /// </summary>
    public enum LantavoPostscriptMinLineWidth
    {
        /// <summary>
        /// Lines are not widened.
        /// </summary>
        None = 0,

        /// <summary>
        /// One pixel.
        /// </summary>
        LineSize1 = 1,

        /// <summary>
        /// Two pixels.
        /// </summary>
        LineSize2 = 2,

        /// <summary>
        /// Three pixels.
        /// </summary>
        LineSize3 = 3,
    }
}
