namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// How a submitted job item is stored. The job manager handles four modes: waiting from the start
    /// (high priority), waiting from printing, kept paused and stored for later use; the other names
    /// share their values: write-only is storing ("Store"), a job submitted to the queue (a job ticket
    /// import) and a duplicate of a restarted job wait from printing. A job printed immediately is not
    /// stored through the job manager.
    /// </summary>
    public enum LantavoSubmissionMode
    {
        /// <summary>The job waits in the queue from the start, with high priority.</summary>
        WaitingFromStart = 0,
        /// <summary>The job waits in the queue for printing.</summary>
        WaitingFromPrinting = 1,
        /// <summary>Same as <see cref="WaitingFromPrinting"/>: the job is submitted to the queue.</summary>
        SubmitToQueue = WaitingFromPrinting,
        /// <summary>Same as <see cref="WaitingFromPrinting"/>: the duplicate of a restarted job.</summary>
        Duplicate = WaitingFromPrinting,
        /// <summary>The job is submitted but kept paused.</summary>
        SubmitButKeepPaused = 2,
        /// <summary>The job is stored for later use.</summary>
        StoreForLaterUse = 3,
        /// <summary>Same as <see cref="StoreForLaterUse"/>: the job is only written.</summary>
        WriteOnly = StoreForLaterUse,
        /// <summary>The job is printed immediately.</summary>
        PrintImmediately = 4,
    }
}
