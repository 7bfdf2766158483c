namespace De.Lantavo.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Helpers for collections.
    /// </summary>
    public static partial class LantavoNewTools
    {
        /// <summary>
        /// Replaces the content of a collection by the given items.
        /// </summary>
        /// <typeparam name="T">The type of the items.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="items">The new items; read before the collection is cleared.</param>
        public static void ClearAndAdd<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            List<T> newItems = items?.ToList() ?? new List<T>();
            collection.Clear();
            foreach (T item in newItems)
            {
                collection.Add(item);
            }
        }
    }
}
