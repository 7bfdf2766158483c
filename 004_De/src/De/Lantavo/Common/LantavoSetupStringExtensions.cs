namespace De.Lantavo.Common
{
    /// <summary>
    /// Helpers for the setup strings handed to the graphics engine.
    /// </summary>
    public static class LantavoSetupStringExtensions
    {
        /// <summary>
        /// Doubles every percent character, which the engine otherwise reads as the start of a placeholder such as %RESOURCEPATH%.
        /// </summary>
        /// <param name="text">The text.</param>
        public static string MaskPercentCharacters(this string text)
        {
            return text?.Replace("%", "%%");
        }

        /// <summary>
        /// Puts a text of several lines on one line (for the trace): every line break becomes a space.
        /// </summary>
        /// <param name="text">The text.</param>
        public static string FlatLine(this string text)
        {
            return text?.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
        }
    }
}
