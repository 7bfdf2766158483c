namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The widths of the four borders of a page in pixels.
    /// </summary>
    [DataContract]
    public class LantavoPixelBorder
    {
        /// <summary>
        /// Creates a border of zero width.
        /// </summary>
        public LantavoPixelBorder()
        {
        }

        /// <summary>
        /// Creates a border.
        /// </summary>
        /// <param name="left">The left border in pixels.</param>
        /// <param name="top">The top border in pixels.</param>
        /// <param name="right">The right border in pixels.</param>
        /// <param name="bottom">The bottom border in pixels.</param>
        public LantavoPixelBorder(long left, long top, long right, long bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// The left border in pixels.
        /// </summary>
        [DataMember]
        public long Left { get; set; }

        /// <summary>
        /// The top border in pixels.
        /// </summary>
        [DataMember]
        public long Top { get; set; }

        /// <summary>
        /// The right border in pixels.
        /// </summary>
        [DataMember]
        public long Right { get; set; }

        /// <summary>
        /// The bottom border in pixels.
        /// </summary>
        [DataMember]
        public long Bottom { get; set; }
    }
}
