namespace De.Lantavo.Common.Model
{
    using System;

    /// <summary>
    /// What every accounting entry holds, whatever kind of job it accounts for.
    /// </summary>
    public abstract class LantavoBaseAccountingDataEntry
    {
        /// <summary>Gets or sets the name of the user the job belongs to.</summary>
        public string UserName { get; set; }

        /// <summary>Gets or sets the number of the job.</summary>
        public string JobNumber { get; set; }

        /// <summary>Gets or sets the description of the job.</summary>
        public string Description { get; set; }

        /// <summary>Gets or sets the accounted area in square metres.</summary>
        public double Area { get; set; }

        /// <summary>Gets or sets when the job started.</summary>
        public DateTime StartedAt { get; set; }

        /// <summary>Gets or sets when the job finished.</summary>
        public DateTime FinishedAt { get; set; }

        /// <summary>Gets or sets the kind of the job.</summary>
        public LantavoJobTypes JobType { get; set; }

        /// <summary>Gets or sets the unit system the entry is logged in.</summary>
        public LantavoUnitSystem UnitSystem { get; set; }

        /// <summary>Gets or sets whether the job was done in colour.</summary>
        public bool IsColor { get; set; }

        /// <summary>Gets or sets the colorant of a monochrome job.</summary>
        public LantavoColorantColor MonochromeColorant { get; set; }
    }
}
