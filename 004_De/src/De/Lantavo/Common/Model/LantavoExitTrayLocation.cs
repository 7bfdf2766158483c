namespace De.Lantavo.Common.Model
{
    using System;

    /// <summary>
    /// Where the output of a job leaves the printer (flags, used as a filter over the trays).
    /// </summary>
    [Flags]
    public enum LantavoExitTrayLocation
    {
        /// <summary>No tray.</summary>
        None = 0,

        /// <summary>The printer's default tray.</summary>
        Default = 1,

        /// <summary>The output is thrown out without a tray.</summary>
        Throw = 2,
    }
}
