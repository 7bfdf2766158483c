namespace De.Lantavo.Common
{
    using System;
    using System.Diagnostics;
    using System.Globalization;

    /// <summary>
    /// Writes the program's trace messages through <see cref="Trace"/>.
    /// </summary>
    public static class LantavoTracer
    {
        /// <summary>
        /// Formats a message with the invariant culture; a message without arguments is returned as it is.
        /// </summary>
        /// <param name="format">The message or composite format string.</param>
        /// <param name="args">The arguments of the format string.</param>
        public static string Format(string format, params object[] args)
        {
            if (format == null || args == null || args.Length == 0)
            {
                return format;
            }

            try
            {
                return string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                return format + " " + string.Join(", ", args);
            }
        }

        /// <summary>
        /// Traces an exception with its stack trace.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="format">An optional message or composite format string.</param>
        /// <param name="args">The arguments of the format string.</param>
        public static void TraceException(Exception exception, string format = null, params object[] args)
        {
            var message = format == null ? string.Empty : Format(format, args) + ": ";
            Trace.TraceError("{0}{1}", message, exception);
        }

        /// <summary>
        /// Traces a message that describes an exception.
        /// </summary>
        /// <param name="format">The message or composite format string.</param>
        /// <param name="args">The arguments of the format string.</param>
        public static void TraceException(string format, params object[] args)
        {
            Trace.TraceError(Format(format, args));
        }

        /// <summary>
        /// Traces the message and the type of an exception, without its stack trace.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="format">An optional message or composite format string.</param>
        /// <param name="args">The arguments of the format string.</param>
        public static void TraceExceptionMessageAndType(Exception exception, string format = null, params object[] args)
        {
            var message = format == null ? string.Empty : Format(format, args) + ": ";
            Trace.TraceError("{0}{1} ({2})", message, exception?.Message, exception?.GetType().FullName);
        }

        /// <summary>
        /// Traces an informational message.
        /// </summary>
        /// <param name="format">The message or composite format string.</param>
        /// <param name="args">The arguments of the format string.</param>
        public static void TraceInfo(string format, params object[] args)
        {
            Trace.TraceInformation(Format(format, args));
        }

        /// <summary>
        /// Traces a warning.
        /// </summary>
        /// <param name="format">The message or composite format string.</param>
        /// <param name="args">The arguments of the format string.</param>
        public static void TraceWarning(string format, params object[] args)
        {
            Trace.TraceWarning(Format(format, args));
        }

        /// <summary>
        /// Traces an error.
        /// </summary>
        /// <param name="format">The message or composite format string.</param>
        /// <param name="args">The arguments of the format string.</param>
        public static void TraceError(string format, params object[] args)
        {
            Trace.TraceError(Format(format, args));
        }

        /// <summary>
        /// Traces a debug message; written in debug builds only.
        /// </summary>
        /// <param name="format">The message or composite format string.</param>
        /// <param name="args">The arguments of the format string.</param>
        [Conditional("DEBUG")]
        public static void TraceDebug(string format, params object[] args)
        {
            Trace.WriteLine(Format(format, args), "Debug");
        }

        /// <summary>
        /// Traces a message meant for developers; written in debug builds only.
        /// </summary>
        /// <param name="format">The message or composite format string.</param>
        /// <param name="args">The arguments of the format string.</param>
        [Conditional("DEBUG")]
        public static void TraceDev(string format, params object[] args)
        {
            Trace.WriteLine(Format(format, args), "Dev");
        }

        /// <summary>
        /// Traces a state that the program's logic rules out.
        /// </summary>
        /// <param name="format">The message or composite format string.</param>
        /// <param name="args">The arguments of the format string.</param>
        public static void TraceThisCannotHappen(string format, params object[] args)
        {
            Trace.TraceError("This cannot happen: " + Format(format, args));
        }
    }
}
