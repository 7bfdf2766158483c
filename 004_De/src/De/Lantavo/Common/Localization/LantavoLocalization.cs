namespace De.Lantavo.Common.Localization
{
    using System.Globalization;

    /// <summary>
    /// Finds the cultures the program offers its texts in.
    /// </summary>
    public static class LantavoLocalization
    {
        /// <summary>
        /// Gets the culture used when no other is available (English, United States).
        /// </summary>
        public static LantavoCultureWrapper DefaultCulture { get; } = new LantavoCultureWrapper(CultureInfo.GetCultureInfo("en-US"));

        /// <summary>
        /// Finds the culture of the given name.
        /// </summary>
        /// <param name="cultureName">The name of the culture, for example de-DE.</param>
        /// <param name="useDefaultCulture">Whether the default culture is given when the name names no culture.</param>
        /// <returns>The culture; null when there is none and <paramref name="useDefaultCulture"/> is false.</returns>
        public static LantavoCultureWrapper GetAvailableCulture(string cultureName, bool useDefaultCulture)
        {
            if (!string.IsNullOrWhiteSpace(cultureName))
            {
                try
                {
                    return new LantavoCultureWrapper(CultureInfo.GetCultureInfo(cultureName.Trim()));
                }
                catch (CultureNotFoundException)
                {
                    LantavoTracer.TraceWarning("Culture '{0}' is not available.", cultureName);
                }
            }
            return useDefaultCulture ? DefaultCulture : null;
        }

        /// <summary>
        /// Looks up a text of the program in the given culture.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <param name="resourceKey">The key of the text.</param>
        /// <param name="fallback">What is given when the program has no text of that key.</param>
        public static object GetLocalizedObject(CultureInfo culture, string resourceKey, object fallback)
        {
            return (resourceKey == null ? null : LantavoCommonResource.ResourceManager.GetObject(resourceKey, culture)) ?? fallback;
        }
    }
}
