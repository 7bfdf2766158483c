using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    /// <summary>
    /// List of entries that can be locked, with change notification.
    /// </summary>
    public interface ILantavoList<T> where T : ILantavoListEntry
    {
        /// <summary>
        /// locks/unlocks the list, if locked, no modification is possible
        /// </summary>
        bool Locked { get; set; }

        /// <summary>
        /// Live list; while Locked is true, modification is not possible.
        /// </summary>
        IList<T> List { get; }

        /// <summary>
        /// returns the list element with given id or null
        /// </summary>
        /// <param name="id"></param>
        T GetListElement(int id);

        /// <summary>
        /// Looks up by index and returns default when the index is not present, unlike the id
        /// lookup above.
        /// </summary>
        T GetListElementOrDefault(int index);

        /// <summary>
        /// Raised after an add or an update of the list.
        /// </summary>
        event EventHandler<EventArgs> ListChanged;

        /// <summary>
        /// triggers a add event of a single element
        /// </summary>
        /// <param name="listEntry">The list entry.</param>
        bool AddListEntry(T listEntry);

        /// <summary>
        /// triggers a list update of all entries
        /// </summary>
        /// <param name="listEntry">The list entry.</param>
        bool UpdateListEntry(T listEntry);
    }
}
