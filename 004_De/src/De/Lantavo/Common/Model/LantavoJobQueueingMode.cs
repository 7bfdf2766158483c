namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How jobs are queued to the host printer.
    /// </summary>
    [DataContract]
    public enum LantavoJobQueueingMode
    {
        /// <summary>Jobs are queued when the printer can print them.</summary>
        [EnumMember]
        Conditional = 0,
        /// <summary>Jobs are queued through the open API of the printer.</summary>
        [EnumMember]
        OpenApi = 1,
    }
}
