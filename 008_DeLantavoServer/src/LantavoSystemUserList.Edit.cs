using De.Lantavo.Common.Model;
using System;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Adding, updating and removing entries of <see cref="LantavoSystemUserList{T}"/>: the id
    /// decides whether an entry belongs to the system or to the user list.
    /// </summary>
    public sealed partial class LantavoSystemUserList<T>
    {
        /// <summary>
        /// Adds an entry: an entry with an id of the system range goes to the system list, an
        /// entry without an id (0 or less) or with an id of the user range to the user list.
        /// </summary>
        /// <param name="listEntry">The entry.</param>
        /// <returns>Whether the entry was added.</returns>
        public bool AddListEntry(T listEntry)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (listEntry == null)
            {
                throw new ArgumentNullException(nameof(listEntry));
            }

            return IsSystemId(listEntry.Id) ? _systemList.AddListEntry(listEntry) : _userList.AddListEntry(listEntry);
        }

        /// <summary>
        /// Removes a user entry; system entries are only hidden, never removed.
        /// </summary>
        /// <param name="listEntry">The entry.</param>
        /// <returns>Whether the entry was removed.</returns>
        public bool RemoveListEntry(T listEntry)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (listEntry == null)
            {
                throw new ArgumentNullException(nameof(listEntry));
            }

            return !IsSystemId(listEntry.Id) && _userList.RemoveListEntry(listEntry);
        }

        /// <summary>
        /// Updates the stored entry of the same id in its list.
        /// </summary>
        /// <param name="listEntry">The entry.</param>
        /// <returns>Whether a list changed.</returns>
        private bool DoUpdateListEntry(T listEntry)
        {
            return IsSystemId(listEntry.Id) ? _systemList.UpdateListEntry(listEntry) : _userList.UpdateListEntry(listEntry);
        }

        private static bool IsSystemId(int id)
        {
            return id > 0 && id < USER_BASE_ID;
        }
    }
}
