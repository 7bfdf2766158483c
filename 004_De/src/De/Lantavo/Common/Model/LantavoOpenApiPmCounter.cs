namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A preventive maintenance counter of an Open API printer.
    /// </summary>
    [DataContract]
    public class LantavoOpenApiPmCounter
    {
        /// <summary>Gets or sets the counter's value.</summary>
        [DataMember]
        public long Value { get; set; }

        /// <summary>Gets or sets the value at which maintenance is due.</summary>
        [DataMember]
        public long Maximum { get; set; }
    }
}
