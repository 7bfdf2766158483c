namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The filters applied to a colour scan.
    /// </summary>
    [DataContract]
    public class LantavoScanFilterChainColor : LantavoFilterChain
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoScanFilterChainColor()
        {
        }
    }
}
