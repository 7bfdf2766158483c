namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The machine status an Open API printer reports.
    /// </summary>
    [DataContract]
    public class LantavoOpenApiMachineStatus
    {
        /// <summary>Gets or sets the error code; 0 is no error.</summary>
        [DataMember]
        public int CodeError { get; set; }

        /// <summary>Gets or sets the open-door code; 0 is all doors closed.</summary>
        [DataMember]
        public int CodeDoorOpen { get; set; }
    }
}
