namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The widths of the four borders of a page in millimetres.
    /// </summary>
    [DataContract]
    public class LantavoMillimeterBorder
    {
        /// <summary>
        /// Creates a border of zero width.
        /// </summary>
        public LantavoMillimeterBorder()
        {
        }

        /// <summary>
        /// Creates a border of the same width on all four sides.
        /// </summary>
        /// <param name="all">The width of each side in millimetres.</param>
        public LantavoMillimeterBorder(double all)
            : this(all, all, all, all)
        {
        }

        /// <summary>
        /// Creates a border.
        /// </summary>
        /// <param name="left">The left border in millimetres.</param>
        /// <param name="top">The top border in millimetres.</param>
        /// <param name="right">The right border in millimetres.</param>
        /// <param name="bottom">The bottom border in millimetres.</param>
        public LantavoMillimeterBorder(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// The left border in millimetres.
        /// </summary>
        [DataMember]
        public double Left { get; set; }

        /// <summary>
        /// The top border in millimetres.
        /// </summary>
        [DataMember]
        public double Top { get; set; }

        /// <summary>
        /// The right border in millimetres.
        /// </summary>
        [DataMember]
        public double Right { get; set; }

        /// <summary>
        /// The bottom border in millimetres.
        /// </summary>
        [DataMember]
        public double Bottom { get; set; }
    }
}
