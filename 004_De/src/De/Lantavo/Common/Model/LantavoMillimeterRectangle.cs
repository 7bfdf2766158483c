namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A rectangle given by its top left position and its size in millimetres.
    /// </summary>
    [DataContract]
    public class LantavoMillimeterRectangle
    {
        /// <summary>
        /// Creates an empty rectangle at 0, 0.
        /// </summary>
        public LantavoMillimeterRectangle()
            : this(0, 0, 0, 0)
        {
        }

        /// <summary>
        /// Creates a rectangle.
        /// </summary>
        /// <param name="left">The left edge in millimetres.</param>
        /// <param name="top">The top edge in millimetres.</param>
        /// <param name="width">The width in millimetres.</param>
        /// <param name="height">The height in millimetres.</param>
        public LantavoMillimeterRectangle(double left, double top, double width, double height)
        {
            Position = new LantavoMillimeterPosition(left, top);
            Size = new LantavoMillimeterSize(width, height);
        }

        /// <summary>
        /// Creates a copy of a rectangle.
        /// </summary>
        /// <param name="rectangle">The rectangle to copy.</param>
        public LantavoMillimeterRectangle(LantavoMillimeterRectangle rectangle)
            : this(rectangle.Left, rectangle.Top, rectangle.Size.Width, rectangle.Size.Height)
        {
        }

        /// <summary>
        /// The top left corner.
        /// </summary>
        [DataMember]
        public LantavoMillimeterPosition Position { get; set; }

        /// <summary>
        /// The size.
        /// </summary>
        [DataMember]
        public LantavoMillimeterSize Size { get; set; }

        /// <summary>
        /// The left edge in millimetres.
        /// </summary>
        public double Left => Position.Left;

        /// <summary>
        /// The top edge in millimetres.
        /// </summary>
        public double Top => Position.Top;

        /// <summary>
        /// The area in square millimetres.
        /// </summary>
        public double Area => Size.Width * Size.Height;

        /// <summary>
        /// Scales the rectangle by a factor around a fixed point, which keeps its place.
        /// </summary>
        /// <param name="factor">The scale factor.</param>
        /// <param name="origin">The point that stays in place.</param>
        public void Scale(double factor, LantavoMillimeterPosition origin)
        {
            if (origin == null)
            {
                throw new ArgumentNullException(nameof(origin));
            }

            double originLeft = origin.Left;
            double originTop = origin.Top;
            Position = new LantavoMillimeterPosition(originLeft + (Left - originLeft) * factor, originTop + (Top - originTop) * factor);
            Size = new LantavoMillimeterSize(Size.Width * factor, Size.Height * factor);
        }
    }
}
