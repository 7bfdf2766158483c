namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The power save timers that are on.
    /// </summary>
    [Flags]
    [DataContract]
    public enum LantavoPowerSaveTimerTypes
    {
        /// <summary>No timer.</summary>
        [EnumMember]
        None = 0,
        /// <summary>The idle timer that walks the printer into the sleep states.</summary>
        [EnumMember]
        ColdSleepIdleTimer = 1 << 0,
        /// <summary>The weekly power up and down timer.</summary>
        [EnumMember]
        UpDownTimer = 1 << 1,
    }
}
