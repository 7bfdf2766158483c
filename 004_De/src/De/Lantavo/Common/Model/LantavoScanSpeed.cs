namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The speed of the scanner.
    /// </summary>
    [DataContract]
    public enum LantavoScanSpeed
    {
        /// <summary>Normal speed.</summary>
        [EnumMember]
        Normal = 0,
        /// <summary>Fast speed.</summary>
        [EnumMember]
        Fast = 1,
    }
}
