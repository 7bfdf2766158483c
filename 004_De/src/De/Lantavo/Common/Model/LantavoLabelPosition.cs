namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Where the technical label is printed: the edge first, then the place along it.
    /// </summary>
    public enum LantavoLabelPosition
    {
        /// <summary>
        /// Top edge, left.
        /// </summary>
        TopLeft,

        /// <summary>
        /// Top edge, centre.
        /// </summary>
        TopCenter,

        /// <summary>
        /// Top edge, right.
        /// </summary>
        TopRight,

        /// <summary>
        /// Right edge, top.
        /// </summary>
        RightTop,

        /// <summary>
        /// Right edge, centre.
        /// </summary>
        RightCenter,

        /// <summary>
        /// Right edge, bottom.
        /// </summary>
        RightBottom,

        /// <summary>
        /// Bottom edge, right.
        /// </summary>
        BottomRight,

        /// <summary>
        /// Bottom edge, centre.
        /// </summary>
        BottomCenter,

        /// <summary>
        /// Bottom edge, left.
        /// </summary>
        BottomLeft,

        /// <summary>
        /// Left edge, bottom.
        /// </summary>
        LeftBottom,

        /// <summary>
        /// Left edge, centre.
        /// </summary>
        LeftCenter,

        /// <summary>
        /// Left edge, top.
        /// </summary>
        LeftTop,

        /// <summary>
        /// Outside the page.
        /// </summary>
        Outside,
    }
}
