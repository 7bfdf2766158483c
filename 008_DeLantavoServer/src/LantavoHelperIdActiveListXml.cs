/*
 * Keeps an in-memory list of entries with ID, active flag, order and unique name, loaded from an
 * XML file when reading is enabled. Lookups return new instances built from the stored entries,
 * and GetOrAddByUniqueName assigns fresh IDs above the configured offset. Changes made through
 * UpdateOrAddEntryInList or DeleteEntryFromList mark the list dirty and raise ListChanged, but
 * nothing reaches the file until WriteIfDirty succeeds. The caller supplies the
 * ReaderWriterLockSlim, so several lists may share one lock.
 */
namespace De.Lantavo.Server {
    #region Using Directives

    using De.Lantavo.Common;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    #endregion

    /// <summary>
    /// Usually used as a readonly list.
    /// When <paramref name="capacity"/> is set to a value higher then "0",
    /// then this class also supports adding new entries
    /// (this will result in writing such a newly-extended list to its XML file).
    /// </summary>
    public sealed class LantavoHelperIdActiveListXml {
      #region Construction

      public LantavoHelperIdActiveListXml(string listDirectory, string listFileName, bool enableRead, bool enableWrite, ReaderWriterLockSlim readerWriterLock, int idOffset, int capacity) {
        // The offset must be at least 1 and the capacity at least 0; with a capacity of 0 every
        // attempt to add a new entry throws OverflowException, because the count is never below 0.
        if (idOffset < 1) {
          throw new ArgumentException("Invalid ID-offset", nameof(idOffset));
        }
        if (capacity < 0) {
          throw new ArgumentException("Invalid capacity", nameof(capacity));
        }

        _targetXmlPath = LantavoHelperListXml.GetXmlFilePath(listDirectory, listFileName);
        _enableRead = enableRead;
        _enableWrite = enableWrite;
        _idOffset = idOffset;
        _capacity = capacity;
        _readerWriterLock = readerWriterLock ?? throw new ArgumentNullException(nameof(readerWriterLock));
        // When reading is disabled or yields no data, a new header is made from the file name and
        // the list starts empty.
        var xml = ReadXmlFile();
        _xmlHeader = xml?.XmlHeader ?? LantavoHelperListXml.GetXmlHeader(listFileName, 3);
        _list = xml?.List?.ToList() ?? new List<LantavoHelperIdActive>();
      }

      #endregion Construction

      #region Methods

      private LantavoHelperListXml<LantavoHelperIdActive> ReadXmlFile() {
        return _enableRead ? LantavoHelperListXml.ReadXmlFile<LantavoHelperIdActive>(_targetXmlPath) : null;
      }
      /// <summary>
      /// Does nothing and returns false when writing is disabled, so the dirty flag then stays set;
      /// it is cleared only after a successful write.
      /// </summary>
      private bool WriteXmlFile() {
        if (_enableWrite) {
          var written = LantavoHelperListXml.WriteXmlFile(_targetXmlPath, _xmlHeader, _list);
          if (written) {
            _dirty = false;
          }
          return written;
        }
        return false;
      }

      public int ListCount {
        get {
          _readerWriterLock.EnterReadLock();
          try {
            return _list.Count;
          } finally {
            _readerWriterLock.ExitReadLock();
          }
        }
      }

      public LantavoHelperIdActive GetById(int id) {
        LantavoHelperIdActive listEntry = null;
        _readerWriterLock.EnterReadLock();
        try {
          listEntry = _list.FirstOrDefault(x => x.Id == id);
        } finally {
          _readerWriterLock.ExitReadLock();
        }

        // A new instance built from the found entry is returned rather than the stored one, so
        // callers do not hold the list's own object.
        return listEntry == null ? null : new LantavoHelperIdActive(listEntry);
      }
      public LantavoHelperIdActive GetByUniqueName(string uniqueName) {
        LantavoHelperIdActive listEntry = null;
        _readerWriterLock.EnterReadLock();
        try {
          // The unique name is matched case-insensitively, so Abc and ABC find the same entry.
          listEntry = _list.FirstOrDefault(x => string.Equals(x.UniqueName, uniqueName, StringComparison.OrdinalIgnoreCase));
        } finally {
          _readerWriterLock.ExitReadLock();
        }

        return listEntry == null ? null : new LantavoHelperIdActive(listEntry);
      }

      /// <summary>
      /// The upgradeable read lock keeps other upgradeable or write lock holders out between the
      /// failed lookup and the add, so two callers cannot create two entries for the same name.
      /// </summary>
      public LantavoHelperIdActive GetOrAddByUniqueName(string uniqueName) {
        _readerWriterLock.EnterUpgradeableReadLock();
        try {
          var id = GetByUniqueName(uniqueName);
          if (id == null) {
            // The new ID is at least offset plus count plus 1 (with offset 1000 and 5 entries it is 1006),
            // and always above every existing ID, so it stays unique after deletions.
            id = new LantavoHelperIdActive(Math.Max(_idOffset + ListCount, _list.Select(x => x.Id).DefaultIfEmpty(0).Max()) + 1, true, 0, uniqueName);
            // A further instance is passed in, so the object stored in the list is not the one
            // returned to the caller.
            UpdateOrAddEntryInList(new LantavoHelperIdActive(id));
          }
          return id;
        } finally {
          _readerWriterLock.ExitUpgradeableReadLock();
        }
      }

      public bool UpdateOrAddEntryInList(LantavoHelperIdActive listEntrySource) {
        if (listEntrySource == null) {
          throw new ArgumentNullException(nameof(listEntrySource));
        }

        bool contentHasChanged = false;
        _readerWriterLock.EnterUpgradeableReadLock();
        try {
          IEnumerable<LantavoHelperIdActive> existingListEntries;
          // A non-zero ID takes precedence over the unique name for finding the existing entry; an
          // entry with ID 0 and a blank name is rejected.
          if (listEntrySource.Id != 0) {
            existingListEntries = _list.Where(x => listEntrySource.Id == x.Id);
          } else if (!string.IsNullOrWhiteSpace(listEntrySource.UniqueName)) {
            existingListEntries = _list.Where(x => string.Equals(x.UniqueName, listEntrySource.UniqueName, StringComparison.OrdinalIgnoreCase));
          } else {
            throw new ArgumentException("ID or UniqueName is invalid", nameof(listEntrySource));
          }

          LantavoHelperIdActive existingListEntry;
          // Duplicate matches are an error here and leave the list unchanged.
          if (existingListEntries.Count() > 1) {
            throw new ArgumentException("More then one entry found", nameof(listEntrySource));
          } else {
            existingListEntry = existingListEntries.FirstOrDefault();
          }

          if (existingListEntry != null) {
            // Only the change itself takes the write lock, upgraded from the upgradeable read lock
            // held around the whole lookup.
            if (!existingListEntry.IsEqualTo(listEntrySource)) {
              _readerWriterLock.EnterWriteLock();
              try {
                existingListEntry.CopyFrom(listEntrySource);
              } finally {
                _readerWriterLock.ExitWriteLock();
              }
              contentHasChanged = true;
            }
            // Do nothing (aka return false), when element already existed at all and has the same information.
          } else {
            // The capacity check counts all entries, so with capacity 3 and three entries, adding
            // a fourth throws.
            if (_list.Count >= _capacity) {
              throw new OverflowException("The requested list-entry could not be put into the list because the list is full.");
            }

            _readerWriterLock.EnterWriteLock();
            try {
              _list.Add(new LantavoHelperIdActive(listEntrySource));
            } finally {
              _readerWriterLock.ExitWriteLock();
            }
            contentHasChanged = true;
          }
        } finally {
          _readerWriterLock.ExitUpgradeableReadLock();
        }

        // The dirty flag is set and ListChanged is raised after the lock is released, so handlers
        // run without holding it; saving is left to WriteIfDirty.
        if (contentHasChanged) {
          _dirty = true;
          OnListChanged();
        }
        return contentHasChanged;
      }
      public bool DeleteEntryFromList(LantavoHelperIdActive listEntrySource) {
        if (listEntrySource == null) {
          throw new ArgumentNullException(nameof(listEntrySource));
        }

        bool contentHasChanged = false;

        // Unlike the update path, the whole lookup and removal run under the write lock, so
        // readers wait until the entry is gone.
        _readerWriterLock.EnterWriteLock();
        try {
          IEnumerable<LantavoHelperIdActive> existingListEntries;
          if (listEntrySource.Id != 0) {
            existingListEntries = _list.Where(x => listEntrySource.Id == x.Id);
          } else if (!string.IsNullOrWhiteSpace(listEntrySource.UniqueName)) {
            existingListEntries = _list.Where(x => string.Equals(x.UniqueName, listEntrySource.UniqueName, StringComparison.OrdinalIgnoreCase));
          } else {
            throw new ArgumentException("ID or UniqueName is invalid", nameof(listEntrySource));
          }

          LantavoHelperIdActive existingListEntry;
          if (existingListEntries.Count() > 1) {
            throw new ArgumentException("More then one entry found", nameof(listEntrySource));
          } else {
            existingListEntry = existingListEntries.FirstOrDefault();
          }

          if (existingListEntry != null) {
            // Returns false when no matching entry exists, leaving the dirty flag and the event
            // untouched.
            contentHasChanged = _list.Remove(existingListEntry);
          }
        } finally {
          _readerWriterLock.ExitWriteLock();
        }

        if (contentHasChanged) {
          _dirty = true;
          OnListChanged();
        }

        return contentHasChanged;
      }

      /// <summary>
      /// An upgradeable read lock lets readers in, but keeps list changes and other file writes out
      /// while the file is written and the flag is cleared.
      /// </summary>
      public void WriteIfDirty() {
        _readerWriterLock.EnterUpgradeableReadLock();
        try {
          if (_dirty) {
            WriteXmlFile();
          }
        } finally {
          _readerWriterLock.ExitUpgradeableReadLock();
        }
      }

      #endregion Methods

      #region Members

      private readonly string _targetXmlPath;
      private readonly bool _enableWrite;
      private readonly bool _enableRead;
      private readonly List<LantavoHelperIdActive> _list;
      private readonly ReaderWriterLockSlim _readerWriterLock;
      private readonly LantavoHeader _xmlHeader;
      private readonly int _idOffset;
      private readonly int _capacity;
      /// <summary>
      /// Set by every successful change and cleared only by a successful file write.
      /// </summary>
      private bool _dirty;

      #endregion Members

      #region Events

      public event EventHandler<EventArgs> ListChanged;
      private void OnListChanged() {
        LantavoNewToolsPortable.Raise(ListChanged, this, EventArgs.Empty);
      }

      #endregion Events
    }
}
