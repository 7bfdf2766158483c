namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How a client on the server machine hands files to the server.
    /// </summary>
    [DataContract]
    public enum LantavoLocalFileTransmissionMode
    {
        /// <summary>The file is transferred like from any client.</summary>
        [EnumMember]
        Transfer = 0,
        /// <summary>The server reads the file from its path.</summary>
        [EnumMember]
        SharedPath = 1,
    }
}
