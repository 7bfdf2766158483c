namespace De.Lantavo.Common.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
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
            return (culture?.TwoLetterISOLanguageName).TwoLetterISOLanguageNameToFontName();
        }

        /// <summary>
        /// Gives the font family that writes the script of a language given by its two-letter ISO name: a font with
        /// the East Asian characters for Chinese, Japanese and Korean, Arial for the others.
        /// </summary>
        /// <param name="twoLetterIsoLanguageName">The language's two-letter ISO name.</param>
        public static string TwoLetterISOLanguageNameToFontName(this string twoLetterIsoLanguageName)
        {
            switch (twoLetterIsoLanguageName)
            {
                case "zh":
                case "ja":
                case "ko":
                    return "Arial Unicode MS";
                default:
                    return "Arial";
            }
        }

        /// <summary>
        /// Adds the texts of an Open API status code to a list: the text of the key <c>OpenApiCode_</c>, the
        /// kind letter, the code and the suffix, or the letter and code themselves when the program has no such text.
        /// A code of 0 adds nothing.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <param name="messages">The list the texts are added to.</param>
        /// <param name="code">The code the printer reports.</param>
        /// <param name="kind">The letter of the code's kind ('E' error, 'U' door open).</param>
        /// <param name="isBitField">Whether each set bit of the code is a code of its own.</param>
        /// <param name="suffix">The end of the key of the text.</param>
        public static void AddLocalizedOpenApiCodeMessage(this CultureInfo culture, List<string> messages, int code, char kind, bool isBitField, string suffix = null)
        {
            if (code == 0)
            {
                return;
            }

            IEnumerable<int> codes = isBitField
                ? Enumerable.Range(0, 31).Select(bit => 1 << bit).Where(bit => (code & bit) != 0)
                : new[] { code };
            foreach (int single in codes)
            {
                string key = "OpenApiCode_" + kind + single.ToString(CultureInfo.InvariantCulture) + (suffix ?? string.Empty);
                string text = culture.GetLocalizedStringForKey(key);
                messages.Add(text == key ? kind + single.ToString(CultureInfo.InvariantCulture) : text);
            }
        }

        /// <summary>
        /// Gives the texts of the flags set in a flags enum value, joined by commas: for each flag the text of the
        /// key <c>&lt;enum type&gt;_&lt;flag&gt;_&lt;purpose&gt;</c>, or the flag's name when the program has no
        /// such text. No flag set gives an empty text.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <param name="value">The flags.</param>
        /// <param name="purpose">What the text is for.</param>
        public static string GetLocalizedStringForFlagsEnum(this CultureInfo culture, Enum value, LantavoLocalizationPurpose purpose)
        {
            long bits = Convert.ToInt64(value, CultureInfo.InvariantCulture);
            var texts = new List<string>();
            foreach (Enum flag in Enum.GetValues(value.GetType()))
            {
                long flagBits = Convert.ToInt64(flag, CultureInfo.InvariantCulture);
                if (flagBits != 0 && (flagBits & (flagBits - 1)) == 0 && (bits & flagBits) != 0)
                {
                    string name = Enum.GetName(value.GetType(), flag);
                    string key = value.GetType().Name + "_" + name + "_" + purpose;
                    string text = culture.GetLocalizedStringForKey(key);
                    texts.Add(text == key ? name : text);
                }
            }

            return string.Join(", ", texts);
        }
    }
}
