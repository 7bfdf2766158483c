namespace De.Lantavo.Common.Model
{
    using System;

    /// <summary>
    /// Why a job object waits instead of being printed.
    /// </summary>
    [Flags]
    public enum LantavoWaitingReasons
    {
        /// <summary>Nothing holds the job back.</summary>
        None = 0,

        /// <summary>Same as None.</summary>
        NoWaitingReason = None,

        /// <summary>The printer has an error or runs a system operation.</summary>
        ErrorState = 1,

        /// <summary>The printer is paused.</summary>
        Paused = 2,

        /// <summary>The printer is being configured.</summary>
        Maintenance = 4,

        /// <summary>The printer is missing or not available.</summary>
        PrinterDisabled = 8,

        /// <summary>The requested media is loaded in no feeder.</summary>
        MediaMissing = 16,

        /// <summary>No feeder or media size fits the job.</summary>
        NoMatchingMediaFound = 32,

        /// <summary>A fitting feeder exists but holds other media.</summary>
        WaitForOtherJob = 64,

        /// <summary>The job folds, but the folder is missing, not installed or in error.</summary>
        FolderNotReady = 128,

        /// <summary>The job is longer than the maximum image length.</summary>
        LargerThanDescribableByGraphicFormat = 256,

        /// <summary>The job fits only with more wastage than allowed.</summary>
        WrongWastage = 512,

        /// <summary>No media of the needed cut type is available.</summary>
        MediaCutTypeMissing = 1024,

        /// <summary>Printing is held by the user.</summary>
        HoldPrinting = 2048,

        /// <summary>The job is held because of its wastage.</summary>
        WastageHold = 4096,

        /// <summary>The user's authentication has not been answered yet.</summary>
        NoUserAuthenticationResult = 8192,

        /// <summary>The user has not authenticated for a print that is not secured.</summary>
        NoUserAuthenticationInsecurePrint = 16384,

        /// <summary>The secure print waits for the user's command at the printer.</summary>
        WaitingForSecurePrintCommand = 32768,
    }
}
