namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A printer reached over its OpenApi protocol.
    /// </summary>
    [DataContract]
    public class LantavoConnectionOpenApi : LantavoConnectionBase
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoConnectionOpenApi()
        {
        }
    }
}
