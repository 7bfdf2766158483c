namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A finishing device (folder) of a printer.
    /// </summary>
    [DataContract]
    public class LantavoFinishingDevice
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoFinishingDevice()
        {
            Installed = new LantavoFeederInstalled();
            State = new LantavoFinishingDeviceState();
        }

        /// <summary>
        /// Whether it is installed.
        /// </summary>
        [DataMember]
        public LantavoFeederInstalled Installed { get; set; }

        /// <summary>
        /// Its state.
        /// </summary>
        [DataMember]
        public LantavoFinishingDeviceState State { get; set; }

        /// <summary>
        /// The index of the exit tray the device puts its output in.
        /// </summary>
        [DataMember]
        public int ExitTray { get; set; }
    }
}
