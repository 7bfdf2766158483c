namespace De.Lantavo.Common
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Helpers for dictionaries.
    /// </summary>
    public static partial class LantavoNewTools
    {
        /// <summary>
        /// Gives the keys whose value equals the given one.
        /// </summary>
        /// <typeparam name="TKey">The type of the keys.</typeparam>
        /// <typeparam name="TValue">The type of the values.</typeparam>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="value">The value.</param>
        /// <returns>The keys, read into a list, so the dictionary may change while they are used.</returns>
        public static IEnumerable<TKey> GetKeys<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> dictionary, TValue value)
        {
            var comparer = EqualityComparer<TValue>.Default;
            return dictionary.Where(x => comparer.Equals(x.Value, value)).Select(x => x.Key).ToList();
        }

        /// <summary>
        /// Writes a formatted line to the console.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The values of the format.</param>
        public static void ConsoleWriteLine(string format, params object[] args)
        {
            ConsoleWriteLine(LantavoTracer.Format(format, args));
        }
    }
}
