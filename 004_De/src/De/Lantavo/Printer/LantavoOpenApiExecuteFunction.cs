namespace De.Lantavo.Printer
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The functions the print service runs on an OpenApi host printer.
    /// </summary>
    [DataContract]
    public enum LantavoOpenApiExecuteFunction
    {
        /// <summary>Resets the device.</summary>
        [EnumMember]
        ResetDevice,
        /// <summary>Puts the printer into configuration.</summary>
        [EnumMember]
        EnterConfiguration,
        /// <summary>Takes the printer out of configuration.</summary>
        [EnumMember]
        QuitConfiguration,
        /// <summary>Sets the secure bit.</summary>
        [EnumMember]
        SetSecureBit,
        /// <summary>Resets the secure bit.</summary>
        [EnumMember]
        ResetSecureBit,
        /// <summary>Cuts the paper at the exit.</summary>
        [EnumMember]
        CutExitPaper,
        /// <summary>Resets the printer.</summary>
        [EnumMember]
        ResetPrinter,
        /// <summary>Wakes the printer from sleep.</summary>
        [EnumMember]
        CancelSleep,
        /// <summary>Sends the printer into warm sleep.</summary>
        [EnumMember]
        WarmSleep,
        /// <summary>Sends the printer into cold sleep.</summary>
        [EnumMember]
        ColdSleep,
    }
}
