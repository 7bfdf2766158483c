namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A point given by its distance from the left and the top edge in millimetres.
    /// </summary>
    [DataContract]
    public class LantavoMillimeterPosition
    {
        /// <summary>
        /// Creates the position 0, 0.
        /// </summary>
        public LantavoMillimeterPosition()
        {
        }

        /// <summary>
        /// Creates a position.
        /// </summary>
        /// <param name="left">The distance from the left edge in millimetres.</param>
        /// <param name="top">The distance from the top edge in millimetres.</param>
        public LantavoMillimeterPosition(double left, double top)
        {
            Left = left;
            Top = top;
        }

        /// <summary>
        /// The distance from the left edge in millimetres.
        /// </summary>
        [DataMember]
        public double Left { get; set; }

        /// <summary>
        /// The distance from the top edge in millimetres.
        /// </summary>
        [DataMember]
        public double Top { get; set; }
    }
}
