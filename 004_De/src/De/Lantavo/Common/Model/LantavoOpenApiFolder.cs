namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The folder an Open API printer has attached.
    /// </summary>
    [DataContract]
    public class LantavoOpenApiFolder
    {
        /// <summary>Gets or sets the folder's status.</summary>
        [DataMember]
        public LantavoOpenApiFolderStatus Status { get; set; } = new LantavoOpenApiFolderStatus();
    }
}
