namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A rectangle given by its top left position and its size in pixels.
    /// </summary>
    [DataContract]
    public class LantavoPixelRectangle
    {
        /// <summary>
        /// Creates an empty rectangle at 0, 0.
        /// </summary>
        public LantavoPixelRectangle()
            : this(0, 0, 0, 0)
        {
        }

        /// <summary>
        /// Creates a rectangle.
        /// </summary>
        /// <param name="left">The left edge in pixels.</param>
        /// <param name="top">The top edge in pixels.</param>
        /// <param name="width">The width in pixels.</param>
        /// <param name="height">The height in pixels.</param>
        public LantavoPixelRectangle(long left, long top, long width, long height)
        {
            Position = new LantavoPixelPosition(left, top);
            Size = new LantavoPixelSize(width, height);
        }

        /// <summary>
        /// The top left corner.
        /// </summary>
        [DataMember]
        public LantavoPixelPosition Position { get; set; }

        /// <summary>
        /// The size.
        /// </summary>
        [DataMember]
        public LantavoPixelSize Size { get; set; }
    }
}
