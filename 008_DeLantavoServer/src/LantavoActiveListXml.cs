/*
 * Extends the base XML-backed list with a companion id list, kept in the same directory and
 * guarded by the same reader-writer lock. Removal runs under an upgradeable read lock, and
 * ListChanged is raised only after that lock is released and only when an entry was actually
 * removed.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.Threading;

namespace De.Lantavo.Server
{
    public sealed partial class LantavoActiveListXml<T> : LantavoListXml<T> where T : ILantavoListEntry
    {
        #region variables
        /// <summary>
        /// Companion id list, created once in the constructor and sharing the lock passed in there.
        /// </summary>
        private readonly LantavoIdActiveListXml _idActiveList;
        #endregion

        #region constructors

        public LantavoActiveListXml(string listDirectory, string listFileName, int version, bool enableRead, bool enableWrite, int baseId, int maximumCountEntries, ReaderWriterLockSlim readerWriterLock)
            : base(listDirectory, listFileName, version, enableRead, enableWrite, baseId, maximumCountEntries, true, readerWriterLock)
        {
            // The companion's file name is the list file name with "active_" in front, so
            // "users.xml" pairs with "active_users.xml".
            _idActiveList = new LantavoIdActiveListXml(listDirectory, "active_" + listFileName, true, true, readerWriterLock);
        }

        #endregion

        public event EventHandler<EventArgs> ListChanged;

        private void OnListChanged(EventArgs e)
        {
            LantavoNewToolsPortable.Raise(ListChanged, this, e);
        }
        private void OnListChanged()
        {
            OnListChanged(EventArgs.Empty);
        }

        #region interface

        public bool RemoveListEntry(T listEntrySource)
        {
            if (listEntrySource == null)
            {
                throw new ArgumentNullException("listEntrySource");
            }

            bool retVal = false;
            // An upgradeable read lock admits one such holder at a time alongside plain readers,
            // and lets the holder move up to a write lock.
            ReaderWriterLock.EnterUpgradeableReadLock();
            try
            {
                retVal = RemoveEntry(listEntrySource);
            }
            finally
            {
                ReaderWriterLock.ExitUpgradeableReadLock();
            }

            // Raising the event outside the try keeps handlers from running while the lock is
            // held; a failed or empty removal raises nothing.
            if (retVal)
            {
                OnListChanged();
            }
            return retVal;
        }

        #endregion
    }
}
