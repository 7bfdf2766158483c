namespace De.Lantavo.Common
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The shared texts of the program, read from LantavoCommonResource.resx in the current UI culture.
    /// </summary>
    public static class LantavoCommonResource
    {
        /// <summary>Gets the resource manager of the texts.</summary>
        public static ResourceManager ResourceManager { get; } = new ResourceManager(typeof(LantavoCommonResource));

        /// <summary>Gets or sets the culture the texts are read in; null means the current UI culture.</summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>Gets the text "{0} is already initialized.".</summary>
        public static string SingletonAlreadyInitialized => GetString(nameof(SingletonAlreadyInitialized));

        /// <summary>Gets the text "{0} is not initialized.".</summary>
        public static string SingletonNotInitialized => GetString(nameof(SingletonNotInitialized));

        /// <summary>Gets the text telling that a worker thread ended with an exception.</summary>
        public static string ThreadEndedWithException => GetString(nameof(ThreadEndedWithException));

        /// <summary>Gets the text telling that there is no host printer.</summary>
        public static string NoHostprinter => GetString(nameof(NoHostprinter));

        /// <summary>Gets the text telling that a printer info file is not valid.</summary>
        public static string PrinterInfoXmlNotValid => GetString(nameof(PrinterInfoXmlNotValid));

        private static string GetString(string name)
        {
            return ResourceManager.GetString(name, Culture);
        }
    }
}
