namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// How the colorants of a print mode mix.
    /// </summary>
    public enum LantavoColorMixingMode
    {
        /// <summary>
        /// Subtractive (inks on paper).
        /// </summary>
        Substractive = 0,

        /// <summary>
        /// Additive (light).
        /// </summary>
        Additive = 1,
    }
}
