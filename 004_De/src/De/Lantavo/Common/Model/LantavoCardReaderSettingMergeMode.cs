namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How a card reader setting is merged into the stored one.
    /// </summary>
    [DataContract]
    public enum LantavoCardReaderSettingMergeMode
    {
        /// <summary>Every value is taken over.</summary>
        [EnumMember]
        Simple = 0,
        /// <summary>The keys are kept when the new setting carries none.</summary>
        [EnumMember]
        KeepKeys = 1,
    }
}
