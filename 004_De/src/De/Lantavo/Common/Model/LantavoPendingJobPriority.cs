namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The priority of a job in the pending queue; a higher value goes first.
    /// </summary>
    public enum LantavoPendingJobPriority
    {
        /// <summary>The priority of a job submitted the usual way.</summary>
        Low = 0,
        /// <summary>A job that waits from the start.</summary>
        High = 1,
        /// <summary>An urgent job; it is not stopped when non-urgent jobs are.</summary>
        Important = 2,
        /// <summary>A job to be output at once; the only kind output while only immediate jobs are.</summary>
        Immediate = 3,
    }
}
