namespace De.Lantavo.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// A list kept in the order of its items' priorities (the highest first; items of one priority in the order
    /// they came).
    /// </summary>
    /// <typeparam name="T">The items.</typeparam>
    /// <typeparam name="TPriority">The priority of an item.</typeparam>
    public class LantavoPrioritizedCollection<T, TPriority> : IEnumerable<T>
    {
        private readonly List<T> _items = new List<T>();
        private readonly Func<T, TPriority> _getPriority;
        private readonly Comparison<TPriority> _comparePriority;

        /// <summary>
        /// Creates an empty collection.
        /// </summary>
        /// <param name="getPriority">Gives the priority of an item.</param>
        /// <param name="comparePriority">Compares two priorities; the greater one comes first.</param>
        public LantavoPrioritizedCollection(Func<T, TPriority> getPriority, Comparison<TPriority> comparePriority)
        {
            _getPriority = getPriority ?? throw new ArgumentNullException(nameof(getPriority));
            _comparePriority = comparePriority ?? throw new ArgumentNullException(nameof(comparePriority));
        }

        /// <summary>
        /// Puts an item behind the items of its priority and of higher ones.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="includeLikeAdd">True to add the item even when it is in the collection already; otherwise it is added only once.</param>
        public void Include(T item, bool includeLikeAdd)
        {
            if (!includeLikeAdd && _items.Contains(item))
            {
                return;
            }

            var priority = _getPriority(item);
            var index = _items.FindIndex(x => _comparePriority(_getPriority(x), priority) < 0);
            _items.Insert(index < 0 ? _items.Count : index, item);
        }

        /// <summary>
        /// Gives the first item, the one of the highest priority that came first.
        /// </summary>
        /// <param name="item">The first item; the default when the collection is empty.</param>
        /// <returns>True when the collection holds an item.</returns>
        public bool TryGetFirst(out T item)
        {
            item = _items.Count > 0 ? _items[0] : default(T);
            return _items.Count > 0;
        }

        /// <summary>
        /// Removes an item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>True when the item was in the collection.</returns>
        public bool Remove(T item)
        {
            return _items.Remove(item);
        }

        /// <summary>
        /// Removes every item that matches.
        /// </summary>
        /// <param name="match">Whether to remove an item.</param>
        /// <returns>The number of items removed.</returns>
        public int RemoveAll(Predicate<T> match)
        {
            return _items.RemoveAll(match);
        }

        /// <summary>
        /// Removes all items.
        /// </summary>
        public void Clear()
        {
            _items.Clear();
        }

        /// <summary>
        /// Walks through the items in their order.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
