namespace De.Lantavo.Common.Model
{
    using System;

    /// <summary>
    /// The state of the pending jobs queue, combined of flags. Names that callers use for the same state
    /// share its value: a client pausing the queue (<see cref="Paused"/>) puts it on hold and blocks the
    /// output, and the job manager keeps that pause across a restart under <see cref="ManuallyPaused"/>;
    /// "urgent jobs only" deactivates the non-urgent jobs and lets only immediate ones out.
    /// </summary>
    [Flags]
    public enum LantavoPendingJobsQueueStatus
    {
        /// <summary>The queue runs.</summary>
        Normal = 0,
        /// <summary>The queue is paused.</summary>
        Paused = 1 << 0,
        /// <summary>Same as <see cref="Paused"/>: paused by a user.</summary>
        ManuallyPaused = Paused,
        /// <summary>Same as <see cref="Paused"/>: no job is scheduled.</summary>
        QueueIsOnHold = Paused,
        /// <summary>Same as <see cref="Paused"/>: no job is output.</summary>
        OutputJobsBlocked = Paused,
        /// <summary>Only urgent jobs are processed.</summary>
        UrgentJobsOnly = 1 << 1,
        /// <summary>Same as <see cref="UrgentJobsOnly"/>: non-urgent jobs are stopped.</summary>
        ProcessNonUrgentJobsDeactivated = UrgentJobsOnly,
        /// <summary>Same as <see cref="UrgentJobsOnly"/>: only immediate jobs are output.</summary>
        OutputImmediateJobsOnly = UrgentJobsOnly,
        /// <summary>The queue is on hold except for jobs of low priority.</summary>
        QueueIsOnHoldOnlyWithLowPriority = 1 << 2,
        /// <summary>Scheduling the pending jobs failed.</summary>
        Error = 1 << 3,
        /// <summary>Same as <see cref="Error"/>.</summary>
        SchedulingFailed = Error,
    }
}
