namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The machine status an Open API printer reports.
    /// </summary>
    [DataContract]
    public class LantavoOpenApiMachineStatus
    {
        /// <summary>Gets or sets the error code; 0 is no error.</summary>
        [DataMember]
        public int CodeError { get; set; }

        /// <summary>Gets or sets the open-door code; 0 is all doors closed.</summary>
        [DataMember]
        public int CodeDoorOpen { get; set; }

        /// <summary>Gets or sets the printer status bits.</summary>
        [DataMember]
        public long Status { get; set; }

        /// <summary>Gets or sets the ready status.</summary>
        [DataMember]
        public int ReadyStatus { get; set; }

        /// <summary>Gets or sets the available units.</summary>
        [DataMember]
        public int CodeAvailableUnit { get; set; }

        /// <summary>Gets or sets the operator call code; 0 is none.</summary>
        [DataMember]
        public int CodeOpCall { get; set; }

        /// <summary>Gets or sets the toner operator call code.</summary>
        [DataMember]
        public int CodeOpCallToner { get; set; }

        /// <summary>Gets or sets the paper jam code; 0 is none.</summary>
        [DataMember]
        public int CodePaperJam { get; set; }

        /// <summary>Gets or sets the system operator call code.</summary>
        [DataMember]
        public int CodeOpCallSystem { get; set; }

        /// <summary>Gets or sets the warning code.</summary>
        [DataMember]
        public int CodeOpCallWarning { get; set; }

        /// <summary>Gets or sets the folder connection status.</summary>
        [DataMember]
        public int CodeFolderConnectionStatus { get; set; }

        /// <summary>Gets or sets whether the printer waits for the deck setting.</summary>
        [DataMember]
        public bool RequiresDeckSetting { get; set; }

        /// <summary>Gets or sets whether the printer waits for a short paper confirmation.</summary>
        [DataMember]
        public bool RequiresShortPaperConfirmation { get; set; }

        /// <summary>Gets or sets how far a print density value may go either side of zero.</summary>
        [DataMember]
        public int PrintDensityRange { get; set; }
    }
}
