using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Manages both file lists, the system list as well as the user's list.
    /// The system list provides basic entries, which cannot be removed
    /// nor can their values changed.
    /// The user's list is bound to the local user session.
    /// </summary>
    /// <typeparam name="T">The type of list entries. Must be an <see cref="ILantavoListEntry"/>.</typeparam>
    public sealed partial class LantavoSystemUserList<T> : ILantavoSystemUserList<T> where T : ILantavoListEntry
    {
        #region Constants

        /// <summary>
        /// The id that marks the beginning of the system items
        /// </summary>
        private const int SYSTEM_BASE_ID = 1;

        /// <summary>
        /// The id that marks the beginning of the user items
        /// </summary>
        private const int USER_BASE_ID = 1073741824;

        /// <summary>
        /// The number of entries in system list the may be 
        /// created in future releases
        /// </summary>
        private const int SYSTEM_MAXIMUM_COUNT_ENTRIES = 1073741823;

        /// <summary>
        /// The number of user entries
        /// </summary>
        private const int USER_MAXIMUM_COUNT_ENTRIES = 1073741823;

        #endregion

        #region Fields

        /// <summary>
        /// Manages the user's list
        /// </summary>
        private readonly LantavoActiveListXml<T> _userList;

        /// <summary>
        /// Manages the system list
        /// </summary>
        private readonly LantavoActiveListXml<T> _systemList;

        /// <summary>
        /// The reader writer lock
        /// </summary>
        private readonly ReaderWriterLockSlim? _readerWriterLock;

        /// <summary>
        /// Indicates that exactly one entry in the active list has to
        /// be active.
        /// </summary>
        private readonly bool _enforceOneActiveItem;

        /// <summary>
        /// Indicates whether this instance has been disposed.
        /// </summary>
        private bool _disposed;
        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new <see cref="LantavoSystemUserList{T}"/> instance.
        /// </summary>
        /// <param name="listDirectory">The directory for all files (XML data containing all system and user's list entries).</param>
        /// <param name="listFileName">The prefix name of the XML file. Each file is consisting of this prefix name and the additionals "system_" and "user_" at the beginning.</param>
        /// <param name="version">The base version of the list.</param>
        /// <param name="enforceOneActiveItem">Whether exactly one entry has to be active.</param>
        /// <param name="readerWriterLock">The reader/writer lock for thread-safe access to <see cref="InnerList"/>.</param>
        /// <param name="userFileEnabled">Whether it allows to save a user list.</param>
        public LantavoSystemUserList(
            string listDirectory,
            string listFileName,
            int version,
            bool enforceOneActiveItem,
            ReaderWriterLockSlim? readerWriterLock,
            bool userFileEnabled)
        {
            if (listFileName == null)
            {
                throw new ArgumentNullException(nameof(listFileName));
            }

            // The system list is created with read-only and unique Ids both off, while the user
            // list uses userFileEnabled for both flags.
            bool readOnly = false, uniqueIds = false;
            // System Ids start at 1 and user Ids at 1073741824, so the two ranges can never
            // overlap: 1 + 1073741823 = 1073741824.
            _systemList = new LantavoActiveListXml<T>(
                listDirectory,
                "system_" + listFileName,
                version,
                readOnly,
                uniqueIds,
                SYSTEM_BASE_ID,
                SYSTEM_MAXIMUM_COUNT_ENTRIES,
                readerWriterLock);
            _userList = new LantavoActiveListXml<T>(
                listDirectory,
                "user_" + listFileName,
                version,
                userFileEnabled,
                userFileEnabled,
                USER_BASE_ID,
                USER_MAXIMUM_COUNT_ENTRIES,
                readerWriterLock);
            _enforceOneActiveItem = enforceOneActiveItem;
            _readerWriterLock = readerWriterLock;

            // Changes from both inner lists are sent on through one SystemUserListChanged event.
            _systemList.ListChanged += SystemUserList_ListChanged;
            _userList.ListChanged += SystemUserList_ListChanged;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Checks / Sets whether the system list is locked
        /// in such a case all entries are read-only
        /// </summary>
        public bool SystemLocked
        {
            get
            {
                // After disposal the getter returns false instead of throwing, and the setter
                // below quietly does nothing.
                if (_disposed)
                {
                    return false;
                }
                bool locked;
                _readerWriterLock.EnterReadLock();
                try
                {
                    locked = _systemList.Locked;
                }
                finally
                {
                    _readerWriterLock.ExitReadLock();
                }
                return locked;
            }
            set
            {
                if (_disposed)
                {
                    return;
                }
                // Changing the lock state takes the write lock, so no reader sees a half-applied
                // change.
                _readerWriterLock.EnterWriteLock();
                try
                {
                    _systemList.Locked = value;
                }
                finally
                {
                    _readerWriterLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Checks whether the system list is empty.
        /// </summary>
        public bool SystemListIsEmpty
        {
            get
            {
                if (_disposed)
                {
                    // A disposed list reports itself as empty.
                    return true;
                }
                bool isEmpty;
                _readerWriterLock.EnterReadLock();
                try
                {
                    isEmpty = _systemList.ListIsEmpty;
                }
                finally
                {
                    _readerWriterLock.ExitReadLock();
                }
                return isEmpty;
            }
        }

        /// <summary>
        /// The inner list containining all entries.
        /// </summary>
        public ReadOnlyCollection<T>? InnerList
        {
            get
            {
                // After disposal this returns null, so callers must check for it.
                if (_disposed)
                {
                    return null;
                }
                ReadOnlyCollection<T> combinedList;
                _readerWriterLock.EnterReadLock();
                try
                {
                    //// Creates a combined list of both lists, sorted by the list entry sort comparer.
                    List<T> combinedTemp = new List<T>();
                    // The result is a new merged copy of system and user entries, sorted with the
                    // shared comparer, so changes to it do not affect the stored lists.
                    combinedTemp.AddRange(_systemList.List);
                    combinedTemp.AddRange(_userList.List);
                    combinedTemp.Sort(LantavoListEntry.SortComparer as IComparer<T>);
                    combinedList = combinedTemp.AsReadOnly();
                }
                finally
                {
                    _readerWriterLock.ExitReadLock();
                }

                return combinedList;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// The handler invoked each time the list has
        /// changed.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The event object.</param>
        private void SystemUserList_ListChanged(object? sender, EventArgs e)
        {
            // Exceptions from subscribers are traced and swallowed so they cannot reach the inner
            // list that raised the change.
            try
            {
                OnSystemUserListChanged(e);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Indicates whether the list has changed.
        /// </summary>
        public event EventHandler<EventArgs>? SystemUserListChanged;

        /// <summary>
        /// Invokes the <see cref="SystemUserListChanged"/> event.
        /// </summary>
        /// <param name="e">The event object.</param>
        private void OnSystemUserListChanged(EventArgs e)
        {
            if (_disposed)
            { return; }
            LantavoNewToolsPortable.Raise(SystemUserListChanged, this, e);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates an existing entry.
        /// </summary>
        /// <param name="listEntry">The entry to update, must be linked to storage name.</param>
        /// <returns>Whether the entry could be updated.</returns>
        public bool UpdateListEntry(T listEntry)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (listEntry == null)
            {
                throw new ArgumentNullException(nameof(listEntry));
            }

            // Enforcement runs after the update and its result is OR-ed in, so true means either
            // step changed something.
            bool updated = DoUpdateListEntry(listEntry);
            updated = DoEnforceOneActiveItem() || updated;
            return updated;
        }

        /// <summary>
        /// Checks the list consistence and corrects
        /// any error.
        /// </summary>
        public void CheckList()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // Consistency checks run under the write lock, since they may correct
            // entries.
            _readerWriterLock.EnterWriteLock();
            try
            {
                _systemList.CheckList();
                _userList.CheckList();
            }
            finally
            {
                _readerWriterLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Activates one entry when no item of the full list is active.
        /// The first visible and not <see cref="ILantavoListEntry.IsPrivate"/> item will be set active.
        /// </summary>
        /// <returns>Whether the list was changed.</returns>
        private bool DoEnforceOneActiveItem()
        {
            bool updated = false;
            if (_enforceOneActiveItem)
            {
                // Only visible, non-private entries count; if none exist, nothing is activated and
                // the method returns false.
                IEnumerable<T> innerList = InnerList.Where(x => x.IsPrivate == false && x.IsVisible);
                if (!innerList.Any(x => x.IsActive))
                {
                    // The first entry in sorted order is activated and then saved through the
                    // normal update path.
                    T entryToActivate = innerList.FirstOrDefault();
                    if (entryToActivate is not null)
                    {
                        entryToActivate.IsActive = true;
                        updated = DoUpdateListEntry(entryToActivate);
                    }
                }
            }

            return updated;
        }
#endregion

#region IDisposable Members

        /// <summary>
        /// Unhooks from both inner lists, but does not dispose them or the shared lock; those
        /// belong to others.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_systemList is not null)
                    {
                        _systemList.ListChanged -= SystemUserList_ListChanged;
                    }
                    if (_userList is not null)
                    {
                        _userList.ListChanged -= SystemUserList_ListChanged;
                    }
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
