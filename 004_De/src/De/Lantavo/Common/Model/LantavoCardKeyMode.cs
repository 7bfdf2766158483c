namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Which keys a card reader uses to read a card.
    /// </summary>
    [DataContract]
    public enum LantavoCardKeyMode
    {
        /// <summary>No key.</summary>
        [EnumMember]
        None = 0,
        /// <summary>Key A only.</summary>
        [EnumMember]
        AOnly = 1,
        /// <summary>Key B only.</summary>
        [EnumMember]
        BOnly = 2,
        /// <summary>Keys A and B, writing with B only.</summary>
        [EnumMember]
        ABOnlyB = 3,
    }
}
