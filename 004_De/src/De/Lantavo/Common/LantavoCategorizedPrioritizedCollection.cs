namespace De.Lantavo.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;

    /// <summary>
    /// A list kept in the order of its items' priorities (the highest first; items of one priority in the order
    /// they came), which each category walks through on its own: a category keeps the position of its next item,
    /// and <see cref="TryGetNextForCategory"/> gives the next item that belongs to the category from there on.
    /// </summary>
    /// <typeparam name="T">The items.</typeparam>
    /// <typeparam name="TPriority">The priority of an item.</typeparam>
    /// <typeparam name="TCategory">A category, such as the printer the items are for.</typeparam>
    public class LantavoCategorizedPrioritizedCollection<T, TPriority, TCategory> : IEnumerable<T>, INotifyCollectionChanged
    {
        private readonly List<T> _items = new List<T>();
        private readonly Dictionary<TCategory, int> _nextIndexByCategory = new Dictionary<TCategory, int>();
        private readonly Func<int, T, TPriority, TCategory, bool> _isInCategory;
        private readonly Func<T, TPriority> _getPriority;
        private readonly Comparison<TPriority> _comparePriority;

        /// <summary>
        /// Creates an empty collection.
        /// </summary>
        /// <param name="isInCategory">Whether the item at an index, with its priority, belongs to a category.</param>
        /// <param name="getPriority">Gives the priority of an item.</param>
        /// <param name="comparePriority">Compares two priorities; the greater one comes first.</param>
        public LantavoCategorizedPrioritizedCollection(Func<int, T, TPriority, TCategory, bool> isInCategory, Func<T, TPriority> getPriority, Comparison<TPriority> comparePriority)
        {
            _isInCategory = isInCategory ?? throw new ArgumentNullException(nameof(isInCategory));
            _getPriority = getPriority ?? throw new ArgumentNullException(nameof(getPriority));
            _comparePriority = comparePriority ?? throw new ArgumentNullException(nameof(comparePriority));
        }

        /// <summary>
        /// Occurs when items were added, removed, replaced or moved.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Gets the number of items.
        /// </summary>
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Gets an item, or replaces it so that the categories that have passed it give it again.
        /// </summary>
        /// <param name="index">The index of the item.</param>
        public T this[int index]
        {
            get
            {
                return _items[index];
            }

            set
            {
                var old = _items[index];
                _items[index] = value;
                foreach (var category in _nextIndexByCategory.Keys.ToList())
                {
                    if (_nextIndexByCategory[category] > index)
                    {
                        _nextIndexByCategory[category] = index;
                    }
                }

                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, old, index));
            }
        }

        /// <summary>
        /// Adds an item behind the items of its priority and of higher ones.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Add(T item)
        {
            Include(item, false);
        }

        /// <summary>
        /// Adds an item behind the items of its priority and of higher ones.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="adjustNext">True to let the categories that have passed its place give it next.</param>
        public void Include(T item, bool adjustNext)
        {
            var priority = _getPriority(item);
            var index = _items.FindIndex(x => _comparePriority(_getPriority(x), priority) < 0);
            if (index < 0)
            {
                index = _items.Count;
            }

            Insert(index, item, adjustNext);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        /// <summary>
        /// Replaces an item; the categories keep their positions.
        /// </summary>
        /// <param name="index">The index of the item.</param>
        /// <param name="item">The new item.</param>
        public void Replace(int index, T item)
        {
            var old = _items[index];
            _items[index] = item;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, old, index));
        }

        /// <summary>
        /// Gives the index of an item; -1 when it is not in the collection.
        /// </summary>
        /// <param name="item">The item.</param>
        public int IndexOf(T item)
        {
            return _items.IndexOf(item);
        }

        /// <summary>
        /// Removes an item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>True when the item was in the collection.</returns>
        public bool Remove(T item)
        {
            var index = _items.IndexOf(item);
            if (index < 0)
            {
                return false;
            }

            RemoveAt(index);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            return true;
        }

        /// <summary>
        /// Removes the items that match a condition.
        /// </summary>
        /// <param name="match">The condition.</param>
        /// <returns>The number of items removed.</returns>
        public int RemoveAll(Predicate<T> match)
        {
            var removed = 0;
            for (var index = _items.Count - 1; index >= 0; index--)
            {
                if (match(_items[index]))
                {
                    RemoveAt(index);
                    removed++;
                }
            }

            if (removed > 0)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }

            return removed;
        }

        /// <summary>
        /// Moves items, keeping their order among each other: to an index, or by a number of places (negative:
        /// towards the start). Items not in the collection are left out.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="value">The index, or the number of places.</param>
        /// <param name="relative">True to move by a number of places.</param>
        public void Move(IEnumerable<T> items, int value, bool relative)
        {
            var moved = items.Where(x => _items.Contains(x)).Distinct().Select(x => Tuple.Create(x, _items.IndexOf(x))).ToList();
            if (moved.Count == 0)
            {
                return;
            }

            foreach (var entry in moved.OrderByDescending(x => x.Item2))
            {
                RemoveAt(entry.Item2);
            }

            var target = relative ? moved.Min(x => x.Item2) + value : value;
            target = Math.Max(0, Math.Min(target, _items.Count));
            foreach (var entry in moved.OrderBy(x => x.Item2))
            {
                Insert(target++, entry.Item1, false);
            }

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Adds a category, or sets it back to the first item.
        /// </summary>
        /// <param name="category">The category.</param>
        public void AddOrResetCategory(TCategory category)
        {
            _nextIndexByCategory[category] = 0;
        }

        /// <summary>
        /// Gives whether a category was added.
        /// </summary>
        /// <param name="category">The category.</param>
        public bool ContainsCategory(TCategory category)
        {
            return _nextIndexByCategory.ContainsKey(category);
        }

        /// <summary>
        /// Removes a category.
        /// </summary>
        /// <param name="category">The category.</param>
        public void RemoveCategory(TCategory category)
        {
            _nextIndexByCategory.Remove(category);
        }

        /// <summary>
        /// Gives the next item of a category and moves the category past it.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="item">The item; the default when there is none.</param>
        /// <returns>True when there was a next item.</returns>
        public bool TryGetNextForCategory(TCategory category, out T item)
        {
            _nextIndexByCategory.TryGetValue(category, out var index);
            for (; index < _items.Count; index++)
            {
                var candidate = _items[index];
                if (_isInCategory(index, candidate, _getPriority(candidate), category))
                {
                    _nextIndexByCategory[category] = index + 1;
                    item = candidate;
                    return true;
                }
            }

            _nextIndexByCategory[category] = _items.Count;
            item = default(T);
            return false;
        }

        /// <summary>
        /// Enumerates the items in their order.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void Insert(int index, T item, bool adjustNext)
        {
            _items.Insert(index, item);
            foreach (var category in _nextIndexByCategory.Keys.ToList())
            {
                var next = _nextIndexByCategory[category];
                if (next > index)
                {
                    _nextIndexByCategory[category] = adjustNext ? index : next + 1;
                }
            }
        }

        private void RemoveAt(int index)
        {
            _items.RemoveAt(index);
            foreach (var category in _nextIndexByCategory.Keys.ToList())
            {
                if (_nextIndexByCategory[category] > index)
                {
                    _nextIndexByCategory[category]--;
                }
            }
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }
    }
}
