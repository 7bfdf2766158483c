using System;
using System.Collections.ObjectModel;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Server
{
    /// <summary>
    /// The system list and the user list of one kind of entries, seen as one list.
    /// </summary>
    /// <typeparam name="T">The type of the entries.</typeparam>
    public interface ILantavoSystemUserList<T> : IDisposable
        where T : ILantavoListEntry
    {
        /// <summary>Gets or sets whether the system entries are read-only.</summary>
        bool SystemLocked { get; set; }

        /// <summary>Gets whether the system list is empty.</summary>
        bool SystemListIsEmpty { get; }

        /// <summary>Gets the system and the user entries, sorted.</summary>
        ReadOnlyCollection<T> InnerList { get; }

        /// <summary>Occurs when the system or the user list changed.</summary>
        event EventHandler<EventArgs> SystemUserListChanged;

        /// <summary>Adds an entry: an id in the system range to the system list, any other to the user list.</summary>
        /// <param name="listEntry">The entry.</param>
        /// <returns>Whether the entry was added.</returns>
        bool AddListEntry(T listEntry);

        /// <summary>Updates the stored entry of the same id.</summary>
        /// <param name="listEntry">The entry.</param>
        /// <returns>Whether the list changed.</returns>
        bool UpdateListEntry(T listEntry);

        /// <summary>Removes a user entry.</summary>
        /// <param name="listEntry">The entry.</param>
        /// <returns>Whether the entry was removed.</returns>
        bool RemoveListEntry(T listEntry);

        /// <summary>Checks the lists and corrects them.</summary>
        void CheckList();
    }
}
