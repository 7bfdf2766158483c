namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Who made a media: it came with the printer or a user made it.
    /// </summary>
    [DataContract]
    public enum LantavoMediaCreator
    {
        /// <summary>The media came with the printer definition.</summary>
        [EnumMember]
        System,

        /// <summary>A user made the media.</summary>
        [EnumMember]
        User,
    }
}
