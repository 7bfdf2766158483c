namespace De.Lantavo.Common.Model
{
    using System;

    /// <summary>
    /// The errors a printer reports.
    /// </summary>
    [Flags]
    public enum LantavoPrinterErrors
    {
        /// <summary>No error.</summary>
        None = 0,

        /// <summary>Same as None.</summary>
        NoError = None,

        /// <summary>The printer restarts from cold.</summary>
        ColdStart = 1,

        /// <summary>The printer warms up.</summary>
        InWarmup = 2,

        /// <summary>The printer's counters do not match the server's.</summary>
        CounterMismatch = 4,

        /// <summary>The adaptor stands at its intervention position.</summary>
        AdaptorAtInterventionPosition = 8,

        /// <summary>The adaptor has an electrical defect.</summary>
        AdaptorElectricalDefect = 16,
    }
}
