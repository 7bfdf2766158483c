namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A width (X) and a length (Y) in millimetres, as printers and media give them.
    /// </summary>
    [DataContract]
    public class LantavoMillimeterExtent
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoMillimeterExtent()
        {
        }

        /// <summary>
        /// The width in millimetres.
        /// </summary>
        [DataMember]
        public double X { get; set; }

        /// <summary>
        /// The length in millimetres.
        /// </summary>
        [DataMember]
        public double Y { get; set; }
    }
}
