namespace De.Lantavo.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;

    /// <summary>
    /// A list kept in the order of its items' priorities (the highest first; items of one priority in the order
    /// they came), which each category walks through on its own: <see cref="TryGetNextForCategory"/> gives the
    /// first item of the category that the category has not passed yet, and the category passes it.
    /// </summary>
    /// <typeparam name="T">The items.</typeparam>
    /// <typeparam name="TPriority">The priority of an item.</typeparam>
    /// <typeparam name="TCategory">A category, such as the printer the items are for.</typeparam>
    public class LantavoCategorizedPrioritizedCollection<T, TPriority, TCategory> : IEnumerable<T>, INotifyCollectionChanged
    {
        private readonly List<T> _items = new List<T>();
        private readonly Dictionary<TCategory, HashSet<T>> _passedByCategory = new Dictionary<TCategory, HashSet<T>>();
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
        /// Gets an item, or replaces it by one that no category has passed.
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
                foreach (var passed in _passedByCategory.Values)
                {
                    passed.Remove(old);
                    passed.Remove(value);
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
        /// <param name="adjustNext">True to let the categories that have passed its place give it still; otherwise they pass it too.</param>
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
        /// Replaces an item by one that counts as passed where the old one was.
        /// </summary>
        /// <param name="index">The index of the item.</param>
        /// <param name="item">The new item.</param>
        public void Replace(int index, T item)
        {
            var old = _items[index];
            _items[index] = item;
            foreach (var passed in _passedByCategory.Values)
            {
                if (passed.Remove(old))
                {
                    passed.Add(item);
                }
            }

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
        /// towards the start). Items not in the collection are left out; the categories keep what they passed.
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
                _items.RemoveAt(entry.Item2);
            }

            var target = relative ? moved.Min(x => x.Item2) + value : value;
            target = Math.Max(0, Math.Min(target, _items.Count));
            _items.InsertRange(target, moved.OrderBy(x => x.Item2).Select(x => x.Item1));

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Adds a category, or lets it start again at the first item.
        /// </summary>
        /// <param name="category">The category.</param>
        public void AddOrResetCategory(TCategory category)
        {
            _passedByCategory[category] = new HashSet<T>();
        }

        /// <summary>
        /// Gives whether a category was added.
        /// </summary>
        /// <param name="category">The category.</param>
        public bool ContainsCategory(TCategory category)
        {
            return _passedByCategory.ContainsKey(category);
        }

        /// <summary>
        /// Removes a category.
        /// </summary>
        /// <param name="category">The category.</param>
        public void RemoveCategory(TCategory category)
        {
            _passedByCategory.Remove(category);
        }

        /// <summary>
        /// Gives the first item of a category that the category has not passed, and passes it.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="item">The item; the default when there is none.</param>
        /// <returns>True when there was a next item.</returns>
        public bool TryGetNextForCategory(TCategory category, out T item)
        {
            if (!_passedByCategory.TryGetValue(category, out var passed))
            {
                passed = new HashSet<T>();
                _passedByCategory[category] = passed;
            }

            for (var index = 0; index < _items.Count; index++)
            {
                var candidate = _items[index];
                if (!passed.Contains(candidate) && _isInCategory(index, candidate, _getPriority(candidate), category))
                {
                    passed.Add(candidate);
                    item = candidate;
                    return true;
                }
            }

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
            if (!adjustNext)
            {
                foreach (var passed in _passedByCategory.Values)
                {
                    if (_items.Skip(index).Any(passed.Contains))
                    {
                        passed.Add(item);
                    }
                }
            }

            _items.Insert(index, item);
        }

        private void RemoveAt(int index)
        {
            var item = _items[index];
            _items.RemoveAt(index);
            foreach (var passed in _passedByCategory.Values)
            {
                passed.Remove(item);
            }
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }
    }
}
