namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The kind of page an output file's compression is chosen for.
    /// </summary>
    public enum LantavoOutputColorType
    {
        /// <summary>
        /// Black and white.
        /// </summary>
        Mono,

        /// <summary>
        /// Grey.
        /// </summary>
        Gray,

        /// <summary>
        /// Colour.
        /// </summary>
        Color,
    }
}
