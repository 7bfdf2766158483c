/*
 * Keeps a persisted list of entries holding an ID, an active flag and an order, sorted by ID when
 * loaded from its XML file. Reads treat unknown IDs leniently: GetIsActive reports true and
 * GetOrder reports 0. SetIsActive adds or updates an entry; when anything changed, it writes the
 * whole list to the file at once and raises ListChanged. The caller supplies the
 * ReaderWriterLockSlim, which guards access to the list after construction.
 */
namespace De.Lantavo.Server {
    using De.Lantavo.Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    public sealed class LantavoIdActiveListXml {
      #region Construction

      public LantavoIdActiveListXml(string listDirectory, string listFileName, bool enableRead, bool enableWrite, ReaderWriterLockSlim readerWriterLock) {
        _readerWriterLock = readerWriterLock ?? throw new ArgumentNullException(nameof(readerWriterLock));
        _targetXmlPath = LantavoHelperListXml.GetXmlFilePath(listDirectory, listFileName);
        _enableRead = enableRead;
        _enableWrite = enableWrite;
        var xml = ReadXmlFile();
        // If reading is disabled or returns nothing, the header is created from the file name and
        // the list starts empty.
        _xmlHeader = xml?.XmlHeader ?? LantavoHelperListXml.GetXmlHeader(listFileName, 3);
        _list = xml?.List?.OrderBy(x => x.Id).ToList() ?? new List<LantavoHelperIdActive>();
      }

      #endregion Construction

      #region Methods

      private LantavoHelperListXml<LantavoHelperIdActive> ReadXmlFile() {
        return _enableRead? LantavoHelperListXml.ReadXmlFile<LantavoHelperIdActive>(_targetXmlPath) : null;
      }
      private bool WriteXmlFile() {
        return _enableWrite? LantavoHelperListXml.WriteXmlFile(_targetXmlPath, _xmlHeader, _list) : false;
      }

      public int IdActiveListCount {
        get {
          _readerWriterLock.EnterReadLock();
          try {
            return _list.Count;
          } finally {
            _readerWriterLock.ExitReadLock();
          }
        }
      }

      public bool GetIsActive(int id) {
        LantavoHelperIdActive listEntry = null;
        // An ID with no entry counts as active, so only entries stored with IsActive false turn
        // something off.
        bool result = true;
        _readerWriterLock.EnterReadLock();
        try {
          listEntry = _list.FirstOrDefault(x => x.Id == id);
          if (listEntry != null) {
            result = listEntry.IsActive;
          }
        } finally {
          _readerWriterLock.ExitReadLock();
        }

        return result;
      }
      public int GetOrder(int id) {
        LantavoHelperIdActive listEntry = null;
        int result = 0;
        _readerWriterLock.EnterReadLock();
        try {
          listEntry = _list.FirstOrDefault(x => x.Id == id);
          if (listEntry != null) {
            result = listEntry.Order;
          }
        } finally {
          _readerWriterLock.ExitReadLock();
        }

        return result;
      }

      /// <summary>
      /// Despite the name, this reports only whether an entry with the ID exists, whatever its
      /// IsActive value.
      /// </summary>
      public bool CheckIsActive(int id) {
        _readerWriterLock.EnterReadLock();
        try {
          return _list.FirstOrDefault(x => x.Id == id) != null;
        } finally {
          _readerWriterLock.ExitReadLock();
        }
      }
      /// <summary>
      /// Returns true only when the stored data changed; repeating a call with the same values
      /// returns false and writes nothing.
      /// </summary>
      public bool SetIsActive(int id, bool active, int order) {
        if (UpdateOrAddEntryInList(new LantavoHelperIdActive(id, active, order))) {
          return true;
        }
        return false;
      }

      private bool UpdateOrAddEntryInList(LantavoHelperIdActive listEntrySource) {
        if (listEntrySource == null) {
          throw new ArgumentNullException(nameof(listEntrySource));
        }

        bool contentHasChanged = false;
        _readerWriterLock.EnterUpgradeableReadLock();
        try {
          // Entries are matched by ID alone.
          var existingListEntries = _list.Where(x => listEntrySource.Id == x.Id);

          // Duplicate IDs are only traced, and the first match is the one updated.
          if (existingListEntries.Count() > 1) {
            LantavoTracer.TraceWarning("More then one entry found (ID={0})", listEntrySource.Id);
          }
          var existingListEntry = existingListEntries.FirstOrDefault();

          if (existingListEntry != null) {
            if (!existingListEntry.IsEqualTo(listEntrySource)) {
              existingListEntry.CopyFrom(listEntrySource);
              contentHasChanged = true;
            }
            // Do nothing (aka return false), when element exists and has the same information.
          } else {
            // A list already holding 2147483646 entries refuses further additions with
            // OverflowException.
            if (_list.Count >= 2147483646) {
              throw new OverflowException("The requested list-entry could not be put into the list because the list is full.");
            }
            _readerWriterLock.EnterWriteLock();
            try {
              // The passed instance itself is stored; SetIsActive creates a fresh one for each
              // call.
              _list.Add(listEntrySource);
            } finally {
              _readerWriterLock.ExitWriteLock();
            }
            contentHasChanged = true;
          }
        } finally {
          _readerWriterLock.ExitUpgradeableReadLock();
        }

        if (contentHasChanged) {
          // The whole list is written after every change; the result of the write is not passed
          // on, so the return value reflects only the in-memory change and ListChanged is raised
          // either way.
          _readerWriterLock.EnterUpgradeableReadLock();
          try {
            WriteXmlFile();
          } finally {
            _readerWriterLock.ExitUpgradeableReadLock();
          }
          OnListChanged();
        }
        return contentHasChanged;
      }

      #endregion Methods

      #region Members

      private readonly string _targetXmlPath;
      private readonly bool _enableWrite;
      private readonly bool _enableRead;
      private readonly List<LantavoHelperIdActive> _list;
      private readonly ReaderWriterLockSlim _readerWriterLock;
      private readonly LantavoHeader _xmlHeader;

      #endregion Members

      #region Events

      public event EventHandler<EventArgs> ListChanged;
      /// <summary>
      /// Both raising paths go through LantavoNewToolsPortable.Raise with this list as sender.
      /// </summary>
      private void OnListChanged(EventArgs e) {
        LantavoNewToolsPortable.Raise(ListChanged, this, e);
      }
      private void OnListChanged() {
        OnListChanged(EventArgs.Empty);
      }
      #endregion Events
    }
}
