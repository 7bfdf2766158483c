namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using De.Lantavo.Common.AccountingLogModel;

    /// <summary>
    /// The ink and media a printed object used, as the printer reports them.
    /// </summary>
    [DataContract]
    public class LantavoCostTrackingData
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoCostTrackingData()
        {
            PlaneCoverages = new List<LantavoPlaneCoverage>();
        }

        /// <summary>
        /// Gets or sets when the object was last printed; null until it is.
        /// </summary>
        [DataMember]
        public DateTime? LastPrintedAt { get; set; }

        /// <summary>
        /// Gets or sets the width of the roll the object was printed on, in millimetres.
        /// </summary>
        [DataMember]
        public double RollWidth { get; set; }

        /// <summary>
        /// Gets or sets the length of roll the object used, in millimetres.
        /// </summary>
        [DataMember]
        public double RollHeight { get; set; }

        /// <summary>
        /// Gets or sets the coverage of each colour plane.
        /// </summary>
        [DataMember]
        public List<LantavoPlaneCoverage> PlaneCoverages { get; set; }
    }
}
