namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// How the print service is to stop printing a job.
    /// </summary>
    public enum LantavoCancelType
    {
        /// <summary>The job stops and stays in the queue.</summary>
        Soft = 0,
        /// <summary>The job is cancelled for good.</summary>
        Hard = 1,
        /// <summary>The queue's control stops the job; it stays in the queue.</summary>
        ControlQueueSoft = 2,
        /// <summary>The queue's control cancels the job.</summary>
        ControlQueueHard = 3,
        /// <summary>The job stops as the queue processes only urgent jobs.</summary>
        ProcessNonUrgentJobsDeactivated = 4,
        /// <summary>The job stops as it is put on hold.</summary>
        Pause = 5,
    }
}
