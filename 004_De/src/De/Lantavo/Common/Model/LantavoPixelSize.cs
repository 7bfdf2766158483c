namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A width and a height in pixels.
    /// </summary>
    [DataContract]
    public class LantavoPixelSize
    {
        /// <summary>
        /// Creates the size 0 x 0.
        /// </summary>
        public LantavoPixelSize()
        {
        }

        /// <summary>
        /// Creates a size.
        /// </summary>
        /// <param name="width">The width in pixels.</param>
        /// <param name="height">The height in pixels.</param>
        public LantavoPixelSize(long width, long height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// The width in pixels.
        /// </summary>
        [DataMember]
        public long Width { get; set; }

        /// <summary>
        /// The height in pixels.
        /// </summary>
        [DataMember]
        public long Height { get; set; }

        /// <summary>
        /// Exchanges the width and the height.
        /// </summary>
        public void Swap()
        {
            long width = Width;
            Width = Height;
            Height = width;
        }
    }
}
