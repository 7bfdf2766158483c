namespace De.Lantavo.Common
{
    using System;

    /// <summary>
    /// Helpers of the scanner core.
    /// </summary>
    public static partial class LantavoNewTools
    {
        /// <summary>
        /// Creates a deep copy of a data contract object.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="source">The object; null gives null.</param>
        public static T DeepClone<T>(T source)
            where T : class
        {
            return LantavoCloneExtensions.DeepClone(source);
        }

        /// <summary>
        /// Writes a line to the console of the process, for following a scan by eye.
        /// </summary>
        /// <param name="text">The line.</param>
        public static void ConsoleWriteLine(string text)
        {
            Console.WriteLine(text);
        }
    }
}
