namespace De.Lantavo.Common
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The data of the licence key code installed on the server, as the licence manager holds it.
    /// </summary>
    [DataContract]
    public class LantavoKeyCodeData
    {
        /// <summary>
        /// Gets or sets the key code as it was given; null when none is installed.
        /// </summary>
        [DataMember]
        public string KeyCode { get; set; }
    }
}
