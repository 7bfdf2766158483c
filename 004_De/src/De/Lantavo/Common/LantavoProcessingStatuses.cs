namespace De.Lantavo.Common
{
    using System;

    /// <summary>
    /// The processing statuses of a job object (its print) and of a job file (its scan); a job item's
    /// statuses are those of its parts combined. Each status is one bit; several names the callers use
    /// for one status share its value, and the masks combine bits.
    /// </summary>
    /// <remarks>
    /// How the layout follows from the callers:
    /// <list type="bullet">
    /// <item>The job manager asks whether a printer still has active jobs (which keep it out of power save)
    /// with the raw mask 1008, bits 4 to 9. These are the six statuses of an object on its way to or on the
    /// printer: waiting for the device (16), waiting to be transferred to the print service (32), being
    /// sent (64), sent (128), printing (256) and interrupted for want of a print service (512).</item>
    /// <item>The engine job manager cancels the "working" objects of a target that stops with the raw
    /// mask 11248 = 1008 + 2048 + 8192: the active ones and, beyond them, those whose pause is requested
    /// (2048) and the stopped ones (8192), which wait in the queue without needing the printer. The bits
    /// in between, 1024 and 4096, are therefore final statuses: printed and printing finished.</item>
    /// <item><see cref="Nominal"/> is the waiting status: pausing turns exactly the nominal objects into
    /// <see cref="PauseRequested"/> and resuming turns them back, so <see cref="Waiting"/>,
    /// <see cref="WaitingForDevice"/> (the ones the job manager counts as jobs for a printer, and the scan
    /// files waiting for the scanner), <see cref="Queued"/> and <see cref="ReadyForPrint"/> are the same bit.</item>
    /// <item>Cancelling (NeedsCancel) is due when an object is ready, waiting, interrupted or printing:
    /// <see cref="ReadyForPrint"/> | <see cref="AllWaitingReasons"/> | <see cref="Interrupted"/> |
    /// <see cref="PrintingStarted"/> gives exactly the active mask 1008.</item>
    /// <item>The engine job manager stamps a finish time only for failed, sent or cancelled print sets
    /// (HasFlag); so these three are non-zero and share no bit with being transferred, being sent or
    /// interrupted, which it sets without a time.</item>
    /// <item>Removing a job turns <see cref="Stopped"/>, <see cref="PrintingError"/> and
    /// <see cref="CanceledByServer"/> into <see cref="PrintingFinished"/> in one switch, so these three
    /// differ. <see cref="StatusCanceled"/> (the server cancels a stopped target's objects),
    /// <see cref="CanceledByServer"/> and <see cref="Canceled"/> are one bit, as are
    /// <see cref="Error"/>, <see cref="PrintingError"/> and <see cref="StatusFailed"/>.</item>
    /// <item>Only print-related statuses are persisted (<see cref="Initiating"/>, <see cref="IsSendingToPrinting"/>,
    /// <see cref="IsSentToPrinting"/>, <see cref="IsPrinted"/>); a job goes to the history when its
    /// statuses lie within <see cref="SelfDeleted"/> | <see cref="UserDeleted"/> | <see cref="IsPrinted"/>,
    /// and a removed job does when they lie within <see cref="SetToRepeatPrintFromApplicationMask"/>, so
    /// this mask is the same union and <see cref="IsPrinted"/> holds every final print status and the final
    /// statuses of a scan job (its files post-processed, its objects those of the scan template,
    /// <see cref="StampsAdded"/>, which no printer takes).</item>
    /// <item>A job can be opened when it holds only <see cref="Complete"/>, <see cref="Stored"/> and
    /// <see cref="Waiting"/> objects, and a copy of all its items keeps the <see cref="Complete"/> ones
    /// while it resets the others, printed ones too, so that they are printed again: complete is an object
    /// that needs nothing more, a bit of its own. A job leaves the pending queue when it holds only failed,
    /// cancelled, <see cref="Completed"/> (printed, printing finished, a scan job's final statuses) and
    /// <see cref="CompletedOutput"/> (printed into the output) statuses.</item>
    /// <item>The notification manager drops <see cref="ProcessingFinishedSuccessfully"/> and
    /// <see cref="LocallyForwarded"/> from a removed job's statuses, compares the rest with
    /// <see cref="FinishedSpooling"/> and tests <see cref="JobLocationOutput"/> on its own, and one removal
    /// can send both notices: <see cref="FinishedSpooling"/> contains <see cref="JobLocationOutput"/>.</item>
    /// <item>The accounting tests <see cref="Printed"/> and <see cref="Discarded"/> with HasFlag and
    /// compares with <see cref="Printed"/> exactly, so both are single bits.</item>
    /// <item>Scans: the template manager passes over a page that is an <see cref="Image"/> whose scan is
    /// at <see cref="AnyWork"/> (both HasFlag, so single bits); a running scan is both
    /// (<see cref="ScanRunning"/>), a finished one (<see cref="Scanned"/>, <see cref="ScanningFinished"/>)
    /// only an image. The pre-, post-processed and validated statuses are single bits, as the job
    /// manager stamps a finish time when a scan status holds only them.</item>
    /// <item><see cref="PendingMask"/> holds the statuses of a job no printer has taken yet, which can
    /// be finished in place; <see cref="LastMasterJob"/> and <see cref="StampsAdded"/> are single marks.</item>
    /// </list>
    /// </remarks>
    [Flags]
    public enum LantavoProcessingStatuses
    {
        /// <summary>No status.</summary>
        None = 0,
        /// <summary>No status yet; a copied object starts again from here.</summary>
        Undefined = None,

        /// <summary>The job is opened: by a client for editing, or by the job manager for the printer that takes it.</summary>
        Opened = 1 << 0,
        /// <summary>Same as <see cref="Opened"/>: the engine job manager prints the objects of a job the job manager opened for its printer.</summary>
        StatusWaiting = Opened,
        /// <summary>The job is stored for later use and not printed.</summary>
        Stored = 1 << 1,
        /// <summary>The job is held in the queue.</summary>
        Paused = 1 << 2,
        /// <summary>Processing the object failed.</summary>
        Error = 1 << 3,
        /// <summary>Printing the object failed.</summary>
        PrintingError = Error,
        /// <summary>The print set of the object failed.</summary>
        StatusFailed = Error,

        /// <summary>The object waits for its device (the printer; a scan file: the scanner).</summary>
        Waiting = 1 << 4,
        /// <summary>Same as <see cref="Waiting"/>.</summary>
        WaitingForDevice = Waiting,
        /// <summary>Same as <see cref="Waiting"/>: the job is in the queue.</summary>
        Queued = Waiting,
        /// <summary>Same as <see cref="Waiting"/>: the normal status that a pause request replaces.</summary>
        Nominal = Waiting,
        /// <summary>Same as <see cref="Waiting"/>: ready to be printed.</summary>
        ReadyForPrint = Waiting,

        /// <summary>The print object is built and waits to be transferred to the print service.</summary>
        StatusWaitingToBeTransferred = 1 << 5,
        /// <summary>The printing is being initiated (waiting to be transferred).</summary>
        Initiating = StatusWaitingToBeTransferred,
        /// <summary>The print set is being sent to the print service.</summary>
        InSendingToPrinter = 1 << 6,
        /// <summary>The print set was handed to the print service.</summary>
        StatusSentSuccessfully = 1 << 7,
        /// <summary>The printer prints the object.</summary>
        Printing = 1 << 8,
        /// <summary>Same as <see cref="Printing"/>.</summary>
        PrintingStarted = Printing,
        /// <summary>The print set could not be sent, as no print service was there for the printer.</summary>
        Interrupted = 1 << 9,
        /// <summary>Same as <see cref="Interrupted"/>.</summary>
        StatusInterrupted = Interrupted,

        /// <summary>The printer printed the object.</summary>
        Printed = 1 << 10,
        /// <summary>The object needs nothing more: a copy of all of the job keeps it as it is.</summary>
        Complete = 1 << 30,
        /// <summary>A pause of the job is requested.</summary>
        PauseRequested = 1 << 11,
        /// <summary>The printing of the object is finished (also when it was taken out of the queue).</summary>
        PrintingFinished = 1 << 12,
        /// <summary>Same as <see cref="PrintingFinished"/>.</summary>
        Finished = PrintingFinished,
        /// <summary>The printing was stopped (a soft cancel); the job stays in the queue.</summary>
        Stopped = 1 << 13,
        /// <summary>The object was cancelled.</summary>
        Canceled = 1 << 14,
        /// <summary>Same as <see cref="Canceled"/>.</summary>
        StatusCanceled = Canceled,
        /// <summary>Same as <see cref="Canceled"/>: the server cancelled the object.</summary>
        CanceledByServer = Canceled,
        /// <summary>The printer timed the object out.</summary>
        Timeout = 1 << 15,
        /// <summary>The printed object was discarded.</summary>
        Discarded = 1 << 16,
        /// <summary>The job deleted itself.</summary>
        SelfDeleted = 1 << 17,
        /// <summary>A user deleted the job.</summary>
        UserDeleted = 1 << 18,
        /// <summary>The job is held until its wastage is accepted.</summary>
        WaitingWastage = 1 << 19,
        /// <summary>The job was forwarded to a local output.</summary>
        LocallyForwarded = 1 << 20,
        /// <summary>The printed object lies in the printer's output.</summary>
        JobLocationOutput = 1 << 21,
        /// <summary>The processing finished successfully.</summary>
        ProcessingFinishedSuccessfully = 1 << 22,

        /// <summary>The page is a scanned image.</summary>
        Image = 1 << 23,
        /// <summary>The scan is at work.</summary>
        AnyWork = 1 << 24,
        /// <summary>The scan runs.</summary>
        ScanRunning = Image | AnyWork,
        /// <summary>The scan is done.</summary>
        Scanned = Image,
        /// <summary>Same as <see cref="Scanned"/>.</summary>
        ScanningFinished = Scanned,
        /// <summary>The scan was processed before scanning.</summary>
        HasPreScanProcessed = 1 << 25,
        /// <summary>The scan was processed after scanning.</summary>
        HasPostScanProcessed = 1 << 26,
        /// <summary>The scan was validated.</summary>
        IsValidated = 1 << 27,
        /// <summary>The object is the last copy of a master job.</summary>
        LastMasterJob = 1 << 28,
        /// <summary>The stamps were added to the object.</summary>
        StampsAdded = 1 << 29,

        /// <summary>The object waits on its way to the printer: for the device, to be transferred, being sent, sent.</summary>
        AllWaitingReasons = Waiting | StatusWaitingToBeTransferred | InSendingToPrinter | StatusSentSuccessfully,
        /// <summary>The object is being sent (or could not be sent).</summary>
        IsSendingToPrinting = InSendingToPrinter | Interrupted,
        /// <summary>The object was sent or is printing.</summary>
        IsSentToPrinting = StatusSentSuccessfully | Printing,
        /// <summary>Every final print status, and a scan job's post-processed files and its objects, which no printer takes.</summary>
        IsPrinted = Printed | PrintingFinished | Canceled | Timeout | Discarded | LocallyForwarded | JobLocationOutput | ProcessingFinishedSuccessfully
            | HasPostScanProcessed | StampsAdded,
        /// <summary>Printed or printing finished; a scan job's post-processed files and its objects.</summary>
        Completed = Printed | PrintingFinished | HasPostScanProcessed | StampsAdded,
        /// <summary>Printed into the printer's output.</summary>
        CompletedOutput = Printed | JobLocationOutput,
        /// <summary>The spooled job finished: printed into the output.</summary>
        FinishedSpooling = CompletedOutput,
        /// <summary>Failed or cancelled.</summary>
        ErrorCanceled = Error | Canceled,
        /// <summary>The statuses of a job no printer has taken yet.</summary>
        PendingMask = Opened | Stored | Paused | Waiting | WaitingWastage | Scanned,
        /// <summary>The final statuses, from which an application can print the object again.</summary>
        SetToRepeatPrintFromApplicationMask = IsPrinted | SelfDeleted | UserDeleted,
    }
}
