namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// How HP-GL/RTL raster data is dithered.
    /// </summary>
    public enum LantavoHpglRtlRasterMode
    {
        /// <summary>
        /// The engine's photo raster mode.
        /// </summary>
        RasterPhoto = 0,

        /// <summary>
        /// Threshold.
        /// </summary>
        Threshold = 1,

        /// <summary>
        /// Floyd-Steinberg.
        /// </summary>
        FloydSteinberg = 2,

        /// <summary>
        /// Jarvis, Judice and Ninke.
        /// </summary>
        JJN = 3,
    }
}
