namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A media size in millimetres: width across the feed (X) and length along it (Y); -1 for either means any.
    /// </summary>
    [DataContract]
    public class LantavoSizeTuple
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoSizeTuple()
        {
        }

        /// <summary>
        /// The width across the paper feed.
        /// </summary>
        [DataMember]
        public double X { get; set; }

        /// <summary>
        /// The length along the paper feed; 0 or less for a roll without a sheet length.
        /// </summary>
        [DataMember]
        public double Y { get; set; }
    }
}
