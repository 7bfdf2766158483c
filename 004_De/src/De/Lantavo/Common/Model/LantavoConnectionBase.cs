namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The connection a printer is reached by.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LantavoConnectionFolder))]
    [KnownType(typeof(LantavoConnectionOpenApi))]
    public abstract class LantavoConnectionBase
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        protected LantavoConnectionBase()
        {
        }
    }
}
