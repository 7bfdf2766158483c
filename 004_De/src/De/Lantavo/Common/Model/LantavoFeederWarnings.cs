namespace De.Lantavo.Common.Model
{
    using System;

    /// <summary>
    /// The warnings of a feeder.
    /// </summary>
    [Flags]
    public enum LantavoFeederWarnings
    {
        /// <summary>No warning.</summary>
        None = 0,

        /// <summary>Focusing the media failed.</summary>
        FocusingFailed = 1,

        /// <summary>The paper store is empty and the tray's paper guide is full.</summary>
        PaperStoreEmptyAndTrayPaperGuideIsFull = 2,
    }
}
