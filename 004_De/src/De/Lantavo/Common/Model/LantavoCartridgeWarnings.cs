namespace De.Lantavo.Common.Model
{
    using System;

    /// <summary>
    /// The warnings a cartridge (toner or web cleaner) reports.
    /// </summary>
    [Flags]
    public enum LantavoCartridgeWarnings
    {
        /// <summary>No warning.</summary>
        None = 0,

        /// <summary>The cartridge is nearly empty.</summary>
        TonerLow = 1,
    }
}
