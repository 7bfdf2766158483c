namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How the media sizes of the host printer are determined.
    /// </summary>
    [DataContract]
    public enum LantavoHostPrinterMediaSizeMode
    {
        /// <summary>Not determined.</summary>
        [EnumMember]
        Undefined = 0,
        /// <summary>From the feeders of the printer.</summary>
        [EnumMember]
        FeederModel = 1,
        /// <summary>From the media sizes of the printer.</summary>
        [EnumMember]
        MediaSizeModel = 2,
        /// <summary>The largest size the printer takes.</summary>
        [EnumMember]
        Maximum = 3,
    }
}
