using System;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Service for keeping received items in memory if at least one request consumer is active for that type
    /// of item.
    /// 
    /// Request consumer registers in advance, polls for items and in the end deregisters 
    /// </summary>
    /// <typeparam name="TKeyType">Request Id type</typeparam>
    /// <typeparam name="TItemType">Item type to keep in memory</typeparam>
    public interface ILantavoCacheStore<TKeyType, TItemType>
    {
        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is empty; otherwise, <c>false</c>.
        /// </value>
        bool IsEmpty { get; }

        /// <summary>
        /// Store data model object in memory if a consumer for requestHandle is present
        /// </summary>
        /// <param name="key">The unique id</param>
        /// <param name="data">Model object data</param>
        void Store(TKeyType key, TItemType data);

        /// <summary>
        /// Retrieve data for specific request from store and remove all such items from memory afterwards
        /// </summary>
        /// <param name="predicate">Select preference items filter predicate</param>
        /// <returns>List with zero, one or more items</returns>
        IEnumerable<TItemType> TakeMany(Func<TItemType, bool> predicate);

        /// <summary>
        /// Retrieve list of all items of type <typeparamref name="TItemType"/> and clears the list afterwards.
        /// </summary>
        /// <returns>List with zero, one or more items</returns>
        IEnumerable<TItemType> TakeAll();

        /// <summary>
        /// Retrieves the specific item according to the key and removes it from memory.
        /// </summary>
        /// <param name="key">The unique identifier of the item to retrieve.</param>
        TItemType Take(TKeyType key);

        /// <summary>
        /// Removes and returns the items stored under the given keys. As with the single-key Take,
        /// each returned item is gone from memory afterwards.
        /// </summary>
        IEnumerable<TItemType> Take(params TKeyType[] keys);

        /// <summary>
        /// Clears this store. Best case no previously registered items exist
        /// </summary>
        void Clear();

        /// <summary>
        /// Lists the keys currently held; the items stay in the store.
        /// </summary>
        IEnumerable<TKeyType> Keys();
    }
}
