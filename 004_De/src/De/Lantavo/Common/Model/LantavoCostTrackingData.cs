namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The ink and media a printed object used, as the printer reports them.
    /// </summary>
    [DataContract]
    public class LantavoCostTrackingData
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoCostTrackingData()
        {
        }
    }
}
