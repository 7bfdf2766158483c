namespace De.Lantavo.Common.Helpers
{
    using System.Collections.Generic;

    /// <summary>
    /// Extensions of strings.
    /// </summary>
    public static class LantavoStringExtensions
    {
        private static readonly string[] NewLines = { "\r\n", "\r", "\n" };

        /// <summary>
        /// Splits a text into its lines at any line break (Windows, Unix or old Mac); a text that ends with a
        /// line break ends with an empty line.
        /// </summary>
        /// <param name="text">The text.</param>
        public static IEnumerable<string> SplitLines(this string text)
        {
            return text.Split(NewLines, System.StringSplitOptions.None);
        }
    }
}
