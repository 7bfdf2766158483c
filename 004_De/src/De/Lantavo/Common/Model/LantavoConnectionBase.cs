namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// The connection a printer is reached by.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LantavoConnectionFolder))]
    [KnownType(typeof(LantavoConnectionOpenApi))]
    [XmlInclude(typeof(LantavoConnectionFolder))]
    [XmlInclude(typeof(LantavoConnectionOpenApi))]
    public abstract class LantavoConnectionBase
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        protected LantavoConnectionBase()
        {
        }

        /// <summary>
        /// Whether the printer uses this connection.
        /// </summary>
        [DataMember]
        public bool Active { get; set; }
    }
}
