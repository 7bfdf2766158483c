namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// What the graphics engine needs to know of a printer: its connection, setup, template, limits and state.
    /// </summary>
    [DataContract]
    public class LantavoPrinterInfo
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrinterInfo()
        {
            Template = new LantavoPrinterTemplate();
            MaximumSize = new LantavoMillimeterExtent();
            MinimumSize = new LantavoMillimeterExtent();
            PrinterStateInfo = new LantavoPrinterStateInfo();
        }

        /// <summary>
        /// The connection in use.
        /// </summary>
        [DataMember]
        public LantavoConnectionBase ActiveConnection { get; set; }

        /// <summary>
        /// The engine setup of the printer's port; may refer to %RESOURCEPATH%.
        /// </summary>
        [DataMember]
        public string GffSetup { get; set; }

        /// <summary>
        /// Further engine setup written before the printer group.
        /// </summary>
        [DataMember]
        public string GffSetupEx { get; set; }

        /// <summary>
        /// The template the printer is made from.
        /// </summary>
        [DataMember]
        public LantavoPrinterTemplate Template { get; set; }

        /// <summary>
        /// The largest printable size.
        /// </summary>
        [DataMember]
        public LantavoMillimeterExtent MaximumSize { get; set; }

        /// <summary>
        /// The smallest printable size.
        /// </summary>
        [DataMember]
        public LantavoMillimeterExtent MinimumSize { get; set; }

        /// <summary>
        /// The state the printer reports.
        /// </summary>
        [DataMember]
        public LantavoPrinterStateInfo PrinterStateInfo { get; set; }
    }
}
