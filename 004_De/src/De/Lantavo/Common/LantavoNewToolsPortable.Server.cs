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
