namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The counters an OpenApi printer can have besides its total counter.
    /// </summary>
    [Flags]
    [DataContract]
    public enum LantavoOpenApiCapableCounter
    {
        /// <summary>No counter.</summary>
        [EnumMember]
        None = 0,
        /// <summary>Counter A.</summary>
        [EnumMember]
        CounterA = 1 << 0,
        /// <summary>Counter B.</summary>
        [EnumMember]
        CounterB = 1 << 1,
        /// <summary>Counter C.</summary>
        [EnumMember]
        CounterC = 1 << 2,
        /// <summary>Counter D.</summary>
        [EnumMember]
        CounterD = 1 << 3,
        /// <summary>Counter E.</summary>
        [EnumMember]
        CounterE = 1 << 4,
        /// <summary>Counter F.</summary>
        [EnumMember]
        CounterF = 1 << 5,
        /// <summary>Counter G.</summary>
        [EnumMember]
        CounterG = 1 << 6,
    }
}
