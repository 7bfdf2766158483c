namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The histogram of a page.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LantavoHistogramRgb))]
    [KnownType(typeof(LantavoHistogramLab))]
    public abstract class LantavoHistogram
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        protected LantavoHistogram()
        {
        }
    }
}
