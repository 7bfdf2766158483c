namespace De.Lantavo.Common.Model
{
    using System;

    /// <summary>
    /// The errors a cartridge (toner or web cleaner) reports.
    /// </summary>
    [Flags]
    public enum LantavoCartridgeErrors
    {
        /// <summary>No error.</summary>
        None = 0,

        /// <summary>The cartridge is empty.</summary>
        Empty = 1,
    }
}
