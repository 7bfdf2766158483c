namespace De.Lantavo.Common.Model
{
    using De.Lantavo.Printer;

    /// <summary>
    /// Looks up printers through a target provider.
    /// </summary>
    public static class LantavoTargetProviderExtensions
    {
        /// <summary>
        /// Gives the installed printer of an id; null when the provider has no printer of that id.
        /// </summary>
        /// <param name="targetProvider">The target provider.</param>
        /// <param name="printerId">The id of the printer.</param>
        public static LantavoInstalledPrinter GetPrinterById(this ILantavoTargetProvider targetProvider, long printerId)
        {
            LantavoInstalledPrinter hostPrinter = targetProvider?.HostPrinter;
            return hostPrinter != null && hostPrinter.Id == printerId ? hostPrinter : null;
        }
    }
}
