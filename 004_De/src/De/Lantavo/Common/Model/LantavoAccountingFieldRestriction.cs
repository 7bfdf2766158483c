namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How the items of an accounting field are chosen for a job.
    /// </summary>
    [DataContract]
    public enum LantavoAccountingFieldRestriction
    {
        /// <summary>One item, chosen from the items the server keeps.</summary>
        [EnumMember] SingleSelectionOnServer,

        /// <summary>Several items, chosen from the items the server keeps.</summary>
        [EnumMember] MultiSelectionOnServer,

        /// <summary>Several items, chosen from the server's items in the service mode.</summary>
        [EnumMember] MultiSelectionOnServiceMode,
    }
}
