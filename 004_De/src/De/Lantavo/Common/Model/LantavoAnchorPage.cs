namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// A point of the page a stamp is anchored to.
    /// </summary>
    public enum LantavoAnchorPage
    {
        /// <summary>
        /// Top left.
        /// </summary>
        TopLeft,

        /// <summary>
        /// Top centre.
        /// </summary>
        TopCenter,

        /// <summary>
        /// Top right.
        /// </summary>
        TopRight,

        /// <summary>
        /// Left centre.
        /// </summary>
        Left,

        /// <summary>
        /// Centre.
        /// </summary>
        Center,

        /// <summary>
        /// Right centre.
        /// </summary>
        Right,

        /// <summary>
        /// Bottom left.
        /// </summary>
        BottomLeft,

        /// <summary>
        /// Bottom centre.
        /// </summary>
        BottomCenter,

        /// <summary>
        /// Bottom right.
        /// </summary>
        BottomRight,
    }
}
