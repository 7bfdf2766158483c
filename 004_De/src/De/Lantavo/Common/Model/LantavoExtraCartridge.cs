namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A cartridge of a printer besides its toners (the web cleaner).
    /// </summary>
    [DataContract]
    public class LantavoExtraCartridge
    {
        /// <summary>Gets or sets the kind of cartridge.</summary>
        [DataMember]
        public LantavoExtraCartridgeType Type { get; set; }

        /// <summary>Gets or sets the cartridge's errors and warnings.</summary>
        [DataMember]
        public LantavoColorantCartridgeState State { get; set; } = new LantavoColorantCartridgeState();
    }
}
