namespace De.Lantavo.Common.AccountingLogModel
{
    using System.Runtime.Serialization;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// How much of a printed object one colour plane covered, as the cost tracking data reports it
    /// and the accounting log writes it.
    /// </summary>
    [DataContract]
    public class LantavoPlaneCoverage
    {
        /// <summary>
        /// Creates an empty coverage.
        /// </summary>
        public LantavoPlaneCoverage()
        {
        }

        /// <summary>
        /// Gets or sets the colorant of the plane.
        /// </summary>
        [DataMember]
        public LantavoColorantColor PlaneColor { get; set; }

        /// <summary>
        /// Gets or sets the share of the printed area the plane covered (0 to 1).
        /// </summary>
        [DataMember]
        public double Coverage { get; set; }
    }
}
