namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The gamma function of dithering.
    /// </summary>
    public enum LantavoGammaFunction
    {
        /// <summary>
        /// Linear.
        /// </summary>
        Linear = 0,

        /// <summary>
        /// Exponential steps.
        /// </summary>
        StepsExponential = 1,

        /// <summary>
        /// Linear steps.
        /// </summary>
        StepsLinear = 2,
    }
}
