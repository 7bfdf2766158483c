namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The power states of the printer, from awake to the deepest sleep.
    /// </summary>
    [DataContract]
    public enum LantavoPrinterPowerState
    {
        /// <summary>No state.</summary>
        [EnumMember]
        None = 0,
        /// <summary>The state is not defined.</summary>
        [EnumMember]
        Undefined = 1,
        /// <summary>The state is not known.</summary>
        [EnumMember]
        Unknown = 2,
        /// <summary>Ready to print.</summary>
        [EnumMember]
        Ready = 3,
        /// <summary>Idle.</summary>
        [EnumMember]
        Idle = 4,
        /// <summary>Warm standby.</summary>
        [EnumMember]
        Warm = 5,
        /// <summary>Warm sleep.</summary>
        [EnumMember]
        WarmSleep = 6,
        /// <summary>Cold sleep.</summary>
        [EnumMember]
        ColdSleep = 7,
        /// <summary>Hibernated; the controller may suspend.</summary>
        [EnumMember]
        Hibernated = 8,
    }
}
