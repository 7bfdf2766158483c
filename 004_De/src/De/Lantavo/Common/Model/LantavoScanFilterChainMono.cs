namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The filters applied to a black and white or grey scan.
    /// </summary>
    [DataContract]
    public class LantavoScanFilterChainMono : LantavoFilterChain
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoScanFilterChainMono()
        {
        }
    }
}
