namespace De.Lantavo.Common.Model
{
    using System;
    using De.Lantavo.Printer;

    /// <summary>
    /// Gives the print targets of the server, above all the host printer.
    /// </summary>
    public interface ILantavoTargetProvider
    {
        /// <summary>
        /// The host printer; null when none is installed.
        /// </summary>
        LantavoInstalledPrinter HostPrinter { get; }

        /// <summary>
        /// Occurs when another printer becomes the host printer.
        /// </summary>
        event EventHandler<EventArgs> HostPrinterChanged;
    }
}
