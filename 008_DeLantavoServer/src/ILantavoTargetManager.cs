using De.Lantavo.Common.Model;
using De.Lantavo.Printer;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Manages the printers and other targets of the server.
    /// </summary>
    public interface ILantavoTargetManager : ILantavoTargetProvider
    {
        /// <summary>
        /// Gets the printer the server runs on.
        /// </summary>
        LantavoInstalledPrinter HostPrinter { get; }
    }
}
