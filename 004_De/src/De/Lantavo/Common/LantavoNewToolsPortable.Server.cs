namespace De.Lantavo.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Helpers shared by every part of the program: server types, exceptions and collections.
    /// </summary>
    public static partial class LantavoNewToolsPortable
    {
        /// <summary>
        /// Tells whether the server runs offline, inside a client.
        /// </summary>
        /// <param name="serverType">The server type.</param>
        public static bool IsOffline(this LantavoServerType serverType)
        {
            return (serverType & LantavoServerType.Offline) == LantavoServerType.Offline;
        }

        /// <summary>
        /// Tells whether the server runs offline and prints to its own printer.
        /// </summary>
        /// <param name="serverType">The server type.</param>
        public static bool IsOfflineWithPrint(this LantavoServerType serverType)
        {
            return serverType == LantavoServerType.OfflineWithPrint;
        }

        /// <summary>
        /// Tells whether the server runs offline without printing.
        /// </summary>
        /// <param name="serverType">The server type.</param>
        public static bool IsOfflineWithoutPrint(this LantavoServerType serverType)
        {
            return serverType == LantavoServerType.OfflineWithoutPrint;
        }

        /// <summary>
        /// Gives a time the database can store (its datetime type holds the years 1753 to 9999): a time
        /// outside that range, such as the unset time of a file system entry, is traced with the file it
        /// belongs to and clamped to the range.
        /// </summary>
        /// <param name="dateTime">The time.</param>
        /// <param name="filePath">The file the time belongs to, for the trace.</param>
        public static DateTime GetEfDateTime(DateTime dateTime, string filePath)
        {
            DateTime minimum = new DateTime(1753, 1, 1, 0, 0, 0, dateTime.Kind);
            DateTime maximum = new DateTime(9999, 12, 31, 23, 59, 59, dateTime.Kind);
            if (dateTime >= minimum && dateTime <= maximum)
            {
                return dateTime;
            }
            LantavoTracer.TraceWarning("The time {0} of the file '{1}' cannot be stored; it is clamped.", dateTime, filePath);
            return dateTime < minimum ? minimum : maximum;
        }

        /// <summary>
        /// Gives the message of an exception followed by its type, for traces.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public static string MessageAndType(this Exception exception)
        {
            if (exception == null)
            {
                return string.Empty;
            }
            return InvariantFormat("{0} ({1})", exception.Message, exception.GetType().FullName);
        }

        /// <summary>
        /// Replaces the items of a collection by the given items.
        /// </summary>
        /// <typeparam name="T">The type of the items.</typeparam>
        /// <param name="collection">The collection to fill.</param>
        /// <param name="items">The new items.</param>
        /// <param name="removeDuplicates">Whether an item already added is left out.</param>
        public static void ReplaceCollection<T>(ICollection<T> collection, IEnumerable<T> items, bool removeDuplicates)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }
            collection.Clear();
            foreach (T item in items ?? Enumerable.Empty<T>())
            {
                if (!removeDuplicates || !collection.Contains(item))
                {
                    collection.Add(item);
                }
            }
        }
    }
}
