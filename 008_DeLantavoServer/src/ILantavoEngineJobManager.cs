using De.Lantavo.Printer;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Engine Job manager provides code to handle all around print jobs
    /// </summary>
    public interface ILantavoEngineJobManager
    {
        /// <summary>
        /// Asks for the next print job for the printer with this id.
        /// </summary>
        void RequestJobForPrinter(long printerId);
        /// <summary>
        /// Prepares the manager; call it before requesting jobs.
        /// </summary>
        void Initialize();
    }
}
