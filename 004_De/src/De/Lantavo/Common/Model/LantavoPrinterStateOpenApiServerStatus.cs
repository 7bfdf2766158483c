namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The state of the server that the printer's Open API reports.
    /// </summary>
    [DataContract]
    public class LantavoPrinterStateOpenApiServerStatus
    {
        /// <summary>
        /// Whether the server's pending queue is active (not paused).
        /// </summary>
        [DataMember]
        public bool QueueActive { get; set; }
    }
}
