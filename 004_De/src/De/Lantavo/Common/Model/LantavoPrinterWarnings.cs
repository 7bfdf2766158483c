namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The warnings a printer reports; flags.
    /// </summary>
    [Flags]
    [DataContract]
    public enum LantavoPrinterWarnings : long
    {
        /// <summary>No warning.</summary>
        [EnumMember]
        None = 0,

        /// <summary>Consumables (toner, ink, media) run low.</summary>
        [EnumMember]
        ConsumablesLow = 1L << 0,
    }
}
