namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Whether the printer answers on its bidirectional connection.
    /// </summary>
    [DataContract]
    public enum LantavoBidiState
    {
        /// <summary>Nothing reported yet.</summary>
        [EnumMember]
        Unknown = 0,

        /// <summary>The printer answers.</summary>
        [EnumMember]
        Online = 1,

        /// <summary>The printer does not answer.</summary>
        [EnumMember]
        NoResponse = 2,
    }
}
