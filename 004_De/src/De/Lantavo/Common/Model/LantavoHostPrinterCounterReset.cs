namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How the server's counter of the host printer is brought back in line with the printer's counter.
    /// </summary>
    [DataContract]
    public enum LantavoHostPrinterCounterReset
    {
        /// <summary>The server's counter takes the printer's values.</summary>
        [EnumMember]
        OverwriteWithZero,

        /// <summary>The print service reads the counter from the printer.</summary>
        [EnumMember]
        ReadFromPrinter,
    }
}
