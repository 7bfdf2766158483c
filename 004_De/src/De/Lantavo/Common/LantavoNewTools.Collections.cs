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

        /// <summary>
        /// Makes a list hold the items of another: items the other lacks are removed, items both hold (by the
        /// comparer) are updated in place, the other's new items are added.
        /// </summary>
        /// <typeparam name="T">The type of the items.</typeparam>
        /// <param name="list">The list to update.</param>
        /// <param name="items">The items it is to hold.</param>
        /// <param name="comparer">Tells which items are the same.</param>
        /// <param name="update">Updates an item of the list (first) from the new one (second).</param>
        /// <returns>Whether an item was added or removed.</returns>
        public static bool UpdateFromList<T>(this List<T> list, IEnumerable<T> items, IEqualityComparer<T> comparer, Action<T, T> update)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }

            var newItems = (items ?? Enumerable.Empty<T>()).ToList();
            var changed = list.RemoveAll(x => !newItems.Contains(x, comparer)) != 0;
            foreach (var item in newItems)
            {
                var index = list.FindIndex(x => comparer.Equals(x, item));
                if (index < 0)
                {
                    list.Add(item);
                    changed = true;
                }
                else
                {
                    update?.Invoke(list[index], item);
                }
            }

            return changed;
        }
    }
}
