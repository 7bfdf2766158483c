namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How values reported by a printer are taken over into what the server keeps.
    /// </summary>
    [DataContract]
    public enum LantavoUpdateMode
    {
        /// <summary>Everything is replaced by the reported values.</summary>
        [EnumMember]
        Reset,
        /// <summary>An update made by the server itself, which does not add media.</summary>
        [EnumMember]
        InternalWithoutPlus,
        /// <summary>An update made by the server itself, which may add media.</summary>
        [EnumMember]
        InternalWithPlus,
    }
}
