namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// How HP-GL lines and fills are dithered.
    /// </summary>
    public enum LantavoHpglLineRasterMode
    {
        /// <summary>
        /// Along the medial axis (the engine's default).
        /// </summary>
        FollowMedialaxis = 0,

        /// <summary>
        /// Line dither.
        /// </summary>
        Line = 1,

        /// <summary>
        /// Equidistant fill.
        /// </summary>
        EquidistantFill = 2,
    }
}
