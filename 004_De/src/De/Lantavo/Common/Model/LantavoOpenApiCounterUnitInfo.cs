namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The unit a printer counts a counter in.
    /// </summary>
    [DataContract]
    public class LantavoOpenApiCounterUnitInfo
    {
        /// <summary>
        /// The unit as the accounting log writes it.
        /// </summary>
        [DataMember]
        public string AccountingLogString { get; set; }
    }
}
