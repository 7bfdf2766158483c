namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// How RGB values out of range are brought back.
    /// </summary>
    public enum LantavoClampRgb
    {
        /// <summary>
        /// Cut off.
        /// </summary>
        Clip,

        /// <summary>
        /// Scaled.
        /// </summary>
        Scale,

        /// <summary>
        /// The simple method.
        /// </summary>
        Simple,
    }
}
