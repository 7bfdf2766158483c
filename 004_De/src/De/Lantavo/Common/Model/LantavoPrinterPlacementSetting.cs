namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The placement settings of a printer.
    /// </summary>
    [DataContract]
    public class LantavoPrinterPlacementSetting
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrinterPlacementSetting()
        {
        }

        /// <summary>
        /// The largest share (0 to 1) of the media width a job may leave unused; 0 or less for no limit.
        /// </summary>
        [DataMember]
        public double MaximumWastage { get; set; }
    }
}
