namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The result of changing a system setting.
    /// </summary>
    [DataContract]
    public enum LantavoSystemSettingResult
    {
        /// <summary>Nothing changed.</summary>
        [EnumMember]
        NoChange = 0,
        /// <summary>The change was made.</summary>
        [EnumMember]
        Success = 1,
        /// <summary>Some change failed.</summary>
        [EnumMember]
        Failure = 2,
        /// <summary>The change could not be tried.</summary>
        [EnumMember]
        Error = 3,
    }
}
