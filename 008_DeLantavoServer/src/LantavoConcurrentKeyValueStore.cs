using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace De.Lantavo.Server
{

	/// <summary>
	/// The <see cref="LantavoConcurrentKeyValueStore{TKey,TValue}"/> is a <see cref="ConcurrentDictionary{TKey,TValue}"/> wrapper that implements <see cref="ILantavoCacheStore{TKey,TValue}"/>.
	/// </summary>
	/// <typeparam name="TKey">The type used as key.</typeparam>
	/// <typeparam name="TValue">The type of items that will be stored.</typeparam>
	public class LantavoConcurrentKeyValueStore<TKey, TValue> : ILantavoCacheStore<TKey, TValue>
	{
		#region Properties

		#region LantavoConcurrentKeyValueStore

		readonly ConcurrentDictionary<TKey, TValue> _store;
		#endregion

		#region IsEmpty

		/// <summary>
		/// Gets whether the store contains no items.
		/// </summary>
		public bool IsEmpty
		{
			get { return _store.IsEmpty; }
		}
		#endregion

		#endregion

		#region Constructors

		#region LantavoConcurrentKeyValueStore

		/// <summary>
		/// This initializes the <see cref="LantavoConcurrentKeyValueStore{TKey,TValue}"/>.
		/// </summary>
		public LantavoConcurrentKeyValueStore()
		{
			_store = new ConcurrentDictionary<TKey, TValue>();
		}
		#endregion

		#endregion

		#region Methods

		#region Public

		#region Store

		/// <summary>
		/// Stores a new <paramref name="data"/> with the specified <paramref name="key"/>.
		/// </summary>
		/// <param name="key">The primary key of an item.</param>
		/// <param name="data">The item to store.</param>
		public void Store(TKey key, TValue data)
		{
			// Last writer wins. An existing value under the same key is replaced by data.
			_store.AddOrUpdate(key, data, (k, v) =>
			{
				v = data;
				return v;
			});
		}
		#endregion

		#region Take
		/// <summary>
		/// Takes all items in the <see cref="_store"/> that match the <paramref name="predicate"/>. The items stay in the <see cref="ILantavoCacheStore{TKey,TValue}"/>.
		/// </summary>
		/// <param name="predicate">The condition to fulfill.</param>
		/// <returns>A <see cref="IEnumerable{T}"/> of all items in the <see cref="LantavoConcurrentKeyValueStore{TKey,TValue}"/> that match <paramref name="predicate"/>.</returns>
		public IEnumerable<TValue> TakeMany(Func<TValue, bool> predicate)
		{
			IList<TValue> values = new List<TValue>();
			// Enumerating a ConcurrentDictionary takes no lock, so the copy may include or miss
			// items changed during the loop.
			foreach (var keyValuePair in _store)
			{
				values.Add(keyValuePair.Value);
			}
			// ToArray runs the predicate now, so later changes to the store do not affect the
			// result.
			return values.Where(predicate).ToArray();
		}

		/// <summary>
		/// Takes the item with the corresponding <paramref name="key"/> from the <see cref="ILantavoCacheStore{TKey,TValue}"/>. The item stays in the <see cref="ILantavoCacheStore{TKey,TValue}"/>.
		/// </summary>
		/// <param name="key">The key of the item to take.</param>
		/// <returns>The requested item.</returns>
		public TValue Take(TKey key)
		{
			TValue val;
			// A missing key yields default(TValue), for example null for reference types. No
			// exception is thrown.
			_store.TryGetValue(key, out val);
			return val;
		}

		/// <summary>
		/// Takes all items in the collection. The <see cref="_store"/> is not cleared.
		/// </summary>
		/// <returns>A <see cref="IEnumerable{T}"/> of all items in the <see cref="LantavoConcurrentKeyValueStore{TKey,TValue}"/>.</returns>
		public IEnumerable<TValue> TakeAll()
		{
			var values = new List<TValue>();
			foreach (KeyValuePair<TKey, TValue> keyValuePair in _store)
			{
				// A value that is itself a sequence of TValue is flattened into the result. For
				// example, values {a} and {[b, c]} give a, b, c.
				if (keyValuePair.Value is IEnumerable<TValue> list) // a value can itself be a collection of values
				{
					values.AddRange(list);
				}
				else
				{
					values.Add(keyValuePair.Value);
				}
			}
			return values;
		}
		#endregion

		#region Clear

		/// <summary>
		/// Removes all items from the <see cref="ILantavoCacheStore{TKey,TValue}"/>.
		/// </summary>
		public void Clear()
		{
			_store.Clear();
		}
		#endregion

		#region Keys

		/// <summary>
		/// Returns an enumeration of all the keys.
		/// </summary>
		/// <returns>All keys in the store.</returns>
		public IEnumerable<TKey> Keys()
		{
			// ConcurrentDictionary.Keys returns a snapshot, so later adds or removes are not
			// reflected in it.
			return _store.Keys;
		}

		#endregion

		#region TakeMany

		/// <summary>
		/// Take all values according to the keys passed.
		/// </summary>
		/// <param name="keys">The keys of the items to take.</param>
		/// <returns>The values stored under the passed keys.</returns>
		public IEnumerable<TValue> Take(params TKey[] keys)
		{
			// The result follows dictionary order, not the order of keys. Unknown or repeated keys
			// add nothing, and an empty keys array gives an empty result.
			return _store.Where(current => keys.Contains(current.Key)).Select(current => current.Value).ToArray();
		}

		#endregion

		#endregion

		#endregion
	}
}
