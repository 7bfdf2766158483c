namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A width and a height in millimetres as the printer reports them (the plain size of loaded media).
    /// </summary>
    [DataContract]
    public class LantavoMillimeterSizePlain : LantavoMillimeterSize
    {
        /// <summary>
        /// Creates an empty size.
        /// </summary>
        public LantavoMillimeterSizePlain()
        {
        }

        /// <summary>
        /// Creates a size.
        /// </summary>
        /// <param name="width">The width in millimetres.</param>
        /// <param name="height">The height in millimetres.</param>
        public LantavoMillimeterSizePlain(double width, double height)
            : base(width, height)
        {
        }
    }
}
