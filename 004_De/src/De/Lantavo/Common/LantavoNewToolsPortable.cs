namespace De.Lantavo.Common
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Helpers shared by every part of the program.
    /// </summary>
    public static partial class LantavoNewToolsPortable
    {
        /// <summary>
        /// Formats the message of an exception with the current culture.
        /// </summary>
        /// <param name="format">The composite format string.</param>
        /// <param name="args">The arguments of the format string.</param>
        public static string ExceptionFormat(this string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }

        /// <summary>
        /// Formats a string with the invariant culture.
        /// </summary>
        /// <param name="format">The composite format string.</param>
        /// <param name="args">The arguments of the format string.</param>
        public static string InvariantFormat(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Formats a string with the invariant culture; a format string that does not fit its arguments is returned with the arguments appended instead of throwing.
        /// </summary>
        /// <param name="format">The composite format string.</param>
        /// <param name="args">The arguments of the format string.</param>
        public static string InvariantGuardedFormat(string format, params object[] args)
        {
            return LantavoTracer.Format(format, args);
        }

        /// <summary>
        /// Tells whether a value lies within the tolerance around zero.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="tolerance">The tolerance.</param>
        public static bool AlmostNull(double value, double tolerance)
        {
            return Math.Abs(value) < tolerance;
        }

        /// <summary>
        /// Raises an event when it has handlers.
        /// </summary>
        /// <param name="handler">The event.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event data.</param>
        public static void Raise(this EventHandler handler, object sender, EventArgs e)
        {
            handler?.Invoke(sender, e);
        }

        /// <summary>
        /// Raises an event when it has handlers.
        /// </summary>
        /// <typeparam name="TEventArgs">The type of the event data.</typeparam>
        /// <param name="handler">The event.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event data.</param>
        /// <returns>Whether the event had handlers.</returns>
        public static bool Raise<TEventArgs>(this EventHandler<TEventArgs> handler, object sender, TEventArgs e)
        {
            handler?.Invoke(sender, e);
            return handler != null;
        }

        /// <summary>
        /// Splits a person's name into first and last name: "Last, First" or "First Last" (the last word is the
        /// last name); a single word is the last name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The first name (null when there is none) and the last name.</returns>
        public static Tuple<string, string> NameToFirstAndLastName(string name)
        {
            var trimmed = name?.Trim() ?? string.Empty;
            var comma = trimmed.IndexOf(',');
            if (comma >= 0)
            {
                return Tuple.Create(trimmed.Substring(comma + 1).Trim(), trimmed.Substring(0, comma).Trim());
            }

            var space = trimmed.LastIndexOf(' ');
            return space < 0
                ? Tuple.Create((string)null, trimmed)
                : Tuple.Create(trimmed.Substring(0, space).Trim(), trimmed.Substring(space + 1));
        }

        /// <summary>
        /// Raises a property change when it has handlers.
        /// </summary>
        /// <param name="handler">The event.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event data.</param>
        public static void Raise(this System.ComponentModel.PropertyChangedEventHandler handler, object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            handler?.Invoke(sender, e);
        }
    }
}
