namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A point given by its distance from the left and the top edge in pixels.
    /// </summary>
    [DataContract]
    public class LantavoPixelPosition
    {
        /// <summary>
        /// Creates the position 0, 0.
        /// </summary>
        public LantavoPixelPosition()
        {
        }

        /// <summary>
        /// Creates a position.
        /// </summary>
        /// <param name="left">The distance from the left edge in pixels.</param>
        /// <param name="top">The distance from the top edge in pixels.</param>
        public LantavoPixelPosition(long left, long top)
        {
            Left = left;
            Top = top;
        }

        /// <summary>
        /// The distance from the left edge in pixels.
        /// </summary>
        [DataMember]
        public long Left { get; set; }

        /// <summary>
        /// The distance from the top edge in pixels.
        /// </summary>
        [DataMember]
        public long Top { get; set; }
    }
}
