namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The job queues of the server.
    /// </summary>
    public enum LantavoJobQueue
    {
        /// <summary>The pending jobs.</summary>
        PendingJobs = 0,
        /// <summary>Same as <see cref="PendingJobs"/>.</summary>
        Pending = PendingJobs,
        /// <summary>The finished jobs (the history).</summary>
        FinishedJobs = 1,
        /// <summary>Same as <see cref="FinishedJobs"/>.</summary>
        History = FinishedJobs,
        /// <summary>The stored jobs.</summary>
        StoredJobs = 2,
        /// <summary>Same as <see cref="StoredJobs"/>.</summary>
        Stored = StoredJobs,
    }
}
