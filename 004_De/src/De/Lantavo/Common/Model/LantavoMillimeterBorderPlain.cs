namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A border in millimetres as the printer reports it (its plain, unprintable margins).
    /// </summary>
    [DataContract]
    public class LantavoMillimeterBorderPlain : LantavoMillimeterBorder
    {
        /// <summary>
        /// Creates a border of zero width.
        /// </summary>
        public LantavoMillimeterBorderPlain()
        {
        }

        /// <summary>
        /// Creates a border of the same width on all four sides.
        /// </summary>
        /// <param name="all">The width of each side in millimetres.</param>
        public LantavoMillimeterBorderPlain(double all)
            : base(all)
        {
        }
    }
}
