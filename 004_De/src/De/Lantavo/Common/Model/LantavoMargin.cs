namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A printer margin in millimetres.
    /// </summary>
    [DataContract]
    public class LantavoMargin
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoMargin()
        {
        }

        /// <summary>
        /// The left margin.
        /// </summary>
        [DataMember]
        public double Left { get; set; }

        /// <summary>
        /// The top margin.
        /// </summary>
        [DataMember]
        public double Top { get; set; }

        /// <summary>
        /// The right margin.
        /// </summary>
        [DataMember]
        public double Right { get; set; }

        /// <summary>
        /// The bottom margin.
        /// </summary>
        [DataMember]
        public double Bottom { get; set; }
    }
}
