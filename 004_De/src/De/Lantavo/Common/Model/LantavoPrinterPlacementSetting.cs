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

        /// <summary>
        /// Takes over the settings of another placement setting.
        /// </summary>
        /// <param name="source">The setting to take over; null leaves this one as it is.</param>
        public void Merge(LantavoPrinterPlacementSetting source)
        {
            if (source != null)
            {
                MaximumWastage = source.MaximumWastage;
            }
        }
    }
}
