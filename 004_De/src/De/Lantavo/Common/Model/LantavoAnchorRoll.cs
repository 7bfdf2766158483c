namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Where a print is placed across the width of a roll.
    /// </summary>
    public enum LantavoAnchorRoll
    {
        /// <summary>
        /// At the left edge.
        /// </summary>
        Left = 0,

        /// <summary>
        /// In the middle.
        /// </summary>
        Center = 1,

        /// <summary>
        /// At the right edge.
        /// </summary>
        Right = 2,

        /// <summary>
        /// At the position the printer chooses (no justification is sent).
        /// </summary>
        Anchor4 = 3,
    }
}
