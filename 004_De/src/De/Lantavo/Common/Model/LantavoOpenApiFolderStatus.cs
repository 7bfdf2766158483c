namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The status of the folder an Open API printer has attached.
    /// </summary>
    [DataContract]
    public class LantavoOpenApiFolderStatus
    {
        /// <summary>Gets or sets the folder's online status.</summary>
        [DataMember]
        public int Online { get; set; }

        /// <summary>Gets or sets the folder's full status.</summary>
        [DataMember]
        public int Full { get; set; }

        /// <summary>Gets or sets the folder's empty status.</summary>
        [DataMember]
        public int Empty { get; set; }

        /// <summary>Gets or sets the first error code; 0 is no error.</summary>
        [DataMember]
        public short ErrorCode1 { get; set; }

        /// <summary>Gets or sets the second error code; 0 is no error.</summary>
        [DataMember]
        public short ErrorCode2 { get; set; }

        /// <summary>Gets or sets the third error code, the component in error (<see cref="LantavoOpenApiFolderComponent"/>).</summary>
        [DataMember]
        public short ErrorCode3 { get; set; }
    }
}
