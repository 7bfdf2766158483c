namespace De.Lantavo.Common.Helpers
{
    using System.Globalization;
    using De.Lantavo.Common.Localization;

    /// <summary>
    /// Texts of the program in a culture.
    /// </summary>
    public static class LantavoCultureExtensions
    {
        /// <summary>
        /// Gives the program's text of a key in the culture; the key itself when the program has no such text.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <param name="key">The key of the text.</param>
        public static string GetLocalizedStringForKey(this CultureInfo culture, string key)
        {
            return LantavoLocalization.GetLocalizedObject(culture, key, key) as string ?? key;
        }

        /// <summary>
        /// Gives the program's text of a key in the culture, its placeholders filled with the arguments.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <param name="key">The key of the text.</param>
        /// <param name="args">The arguments.</param>
        public static string GetLocalizedStringForFormatKey(this CultureInfo culture, string key, params object[] args)
        {
            return culture.Format(culture.GetLocalizedStringForKey(key), args);
        }

        /// <summary>
        /// Fills the placeholders of a text with the arguments, formatted for the culture.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <param name="format">The text.</param>
        /// <param name="args">The arguments.</param>
        public static string Format(this CultureInfo culture, string format, params object[] args)
        {
            return string.Format(culture, format, args);
        }

        /// <summary>
        /// Gives the font family that writes the culture's script: a font with the East Asian characters for
        /// Chinese, Japanese and Korean, Arial for the others.
        /// </summary>
        /// <param name="culture">The culture.</param>
        public static string CurrentInfoToFontName(this CultureInfo culture)
        {
            switch (culture?.TwoLetterISOLanguageName)
            {
                case "zh":
                case "ja":
                case "ko":
                    return "Arial Unicode MS";
                default:
                    return "Arial";
            }
        }
    }
}
