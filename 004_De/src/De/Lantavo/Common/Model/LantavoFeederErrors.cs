namespace De.Lantavo.Common.Model
{
    using System;

    /// <summary>
    /// The errors of a feeder.
    /// </summary>
    [Flags]
    public enum LantavoFeederErrors
    {
        /// <summary>No error.</summary>
        None = 0,

        /// <summary>The feeder is empty.</summary>
        Empty = 1,

        /// <summary>Paper is jammed.</summary>
        PaperJam = 2,
    }
}
