namespace De.Lantavo.Common.Model
{
    using System.Globalization;
    using System.Runtime.Serialization;

    /// <summary>
    /// A width and a height in millimetres.
    /// </summary>
    [DataContract]
    public class LantavoMillimeterSize
    {
        /// <summary>
        /// Creates an empty size.
        /// </summary>
        public LantavoMillimeterSize()
        {
        }

        /// <summary>
        /// Creates a size.
        /// </summary>
        /// <param name="width">The width in millimetres.</param>
        /// <param name="height">The height in millimetres.</param>
        public LantavoMillimeterSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Creates a copy of a size.
        /// </summary>
        /// <param name="size">The size to copy.</param>
        public LantavoMillimeterSize(LantavoMillimeterSize size)
            : this(size.Width, size.Height)
        {
        }

        /// <summary>
        /// The width in millimetres.
        /// </summary>
        [DataMember]
        public double Width { get; set; }

        /// <summary>
        /// The height in millimetres.
        /// </summary>
        [DataMember]
        public double Height { get; set; }

        /// <summary>
        /// The area in square millimetres.
        /// </summary>
        public double Area => Width * Height;

        /// <summary>
        /// The size as "width x height mm".
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} x {1} mm", Width, Height);
        }
    }
}
