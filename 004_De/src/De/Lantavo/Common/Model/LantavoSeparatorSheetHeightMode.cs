namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How the height of a separator sheet is chosen.
    /// </summary>
    [DataContract]
    public enum LantavoSeparatorSheetHeightMode
    {
        /// <summary>The configured height.</summary>
        [EnumMember]
        Fixed = 0,
        /// <summary>As high as the job information needs.</summary>
        [EnumMember]
        WithJobInformation = 1,
    }
}
