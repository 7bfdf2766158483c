namespace De.Lantavo.Common.Model
{
    using System;

    /// <summary>
    /// What the printer is busy with.
    /// </summary>
    [Flags]
    public enum LantavoPrinterActivities
    {
        /// <summary>Idle.</summary>
        None = 0,

        /// <summary>Printing.</summary>
        Printing = 1,

        /// <summary>Warming up.</summary>
        Warming = 2,

        /// <summary>Paused.</summary>
        Pause = 4,

        /// <summary>Sleeping.</summary>
        SleepMode = 8,

        /// <summary>Running a system operation (maintenance, cleaning).</summary>
        SystemOperation = 16,

        /// <summary>Printing a test.</summary>
        Testing = 32,

        /// <summary>The printer does not answer.</summary>
        ItNotResponding = 64,

        /// <summary>The print service is not running.</summary>
        PrintServiceDown = 128,

        /// <summary>The printer reports an error state.</summary>
        ErrorStates = 256,

        /// <summary>The printer reports that it is in warm sleep.</summary>
        WarmSleepStates = 512,
    }
}
