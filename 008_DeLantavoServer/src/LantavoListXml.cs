namespace De.Lantavo.Server
{
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Generic class for saving a list of <see cref="ILantavoListEntry"/> and preset classes to XML files and reading them again from there.
    /// </summary>
    /// <typeparam name="T">Type of the entry class</typeparam>
    public partial class LantavoListXml<T>
        : ILantavoList<T>
        where T : ILantavoListEntry
    {
        /// <summary>
        /// The list is kept sorted by Id. The read and write flags let one instance work as memory
        /// only, as read only or as fully persisted.
        /// </summary>
        private readonly string _targetXmlPath;
        private readonly bool _enableWrite;
        private readonly bool _enableRead;
        private readonly List<T> _list;
        private readonly int _baseId;
        private readonly int _maximumCountEntries;
        private readonly bool _ignoreIsActive;
        private readonly LantavoHeader _xmlHeader;
        /// <summary>
        /// Guarded by the shared lock like the list, because the lock may be shared with other
        /// instances.
        /// </summary>
        private bool _locked;

        /// <summary>
        /// Gets the shared reader writer lock used for all entries with the same xml content
        /// </summary>
        protected ReaderWriterLockSlim ReaderWriterLock { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoListXml{T}"/> class.
        /// </summary>
        public LantavoListXml(
            string listDirectory,
            string listFileName,
            int version,
            bool enableRead,
            bool enableWrite,
            int baseId,
            int maximumCountEntries,
            bool ignoreIsActive,
            ReaderWriterLockSlim readerWriterLock)
        {
            this._targetXmlPath = LantavoHelperListXml.GetXmlFilePath(listDirectory, listFileName);

            // baseId and maximumCountEntries must both be at least 1.
            if (baseId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(baseId));
            }

            if (maximumCountEntries <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maximumCountEntries));
            }

            this._enableRead = enableRead;
            this._enableWrite = enableWrite;
            this._baseId = baseId;
            this._maximumCountEntries = maximumCountEntries;
            this._ignoreIsActive = ignoreIsActive;
            this.ReaderWriterLock = readerWriterLock ?? throw new ArgumentNullException(nameof(readerWriterLock));

            LantavoHelperListXml<T> xmlList = this.ReadXmlFile();

            // _xmlHeader is assigned and read in this constructor only, single thread -> as writing to
            // _xmlHeader is in a write lock, we know a current write cannot happen
            // Locking _xmlHeader too, therefore, would just be redundant!
            this._xmlHeader = xmlList?.XmlHeader ?? LantavoHelperListXml.GetXmlHeader(listFileName, version);
            // With reading disabled, or a missing or unreadable file, the list starts empty and a
            // new header is built from the file name and version.
            this._list = xmlList?.List?.OrderBy(id => id.Id).ToList() ?? new List<T>();

            // Set reader writer lock after items are read because each item might have a different lock after reading!
            foreach (T item in this._list)
            {
                // Deserialized items do not come with this lock. Every entry must use the shared
                // one so entry access and list access exclude each other.
                item.ReaderWriterLock = this.ReaderWriterLock;
            }
        }

        private LantavoHelperListXml<T> ReadXmlFile()
        {
            if (this._enableRead)
            {
                return LantavoHelperListXml.ReadXmlFile<T>(this._targetXmlPath);
            }

            return null;
        }

        private bool WriteXmlFile()
        {
            // With writing disabled this returns false without touching the disk.
            return this._enableWrite
                   && LantavoHelperListXml.WriteXmlFile(this._targetXmlPath, this._xmlHeader, this._list);
        }

        #region ILantavoList<> Members

        /// <summary>
        /// Gets or sets a value indicating whether the list is locked or not.
        /// </summary>
        public bool Locked
        {
            get
            {
                this.ReaderWriterLock.EnterReadLock();

                try
                {
                    return this._locked;
                }
                finally
                {
                    this.ReaderWriterLock.ExitReadLock();
                }
            }

            set
            {
                this.ReaderWriterLock.EnterWriteLock();

                try
                {
                    this._locked = value;
                }
                finally
                {
                    this.ReaderWriterLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current list is empty.
        /// </summary>
        public bool ListIsEmpty
        {
            get
            {
                this.ReaderWriterLock.EnterReadLock();

                try
                {
                    return this._list.Count == 0;
                }
                finally
                {
                    this.ReaderWriterLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Gets the list of content.
        /// </summary>
        public IList<T> List
        {
            get
            {
                this.ReaderWriterLock.EnterReadLock();

                try
                {
                    // A copy is returned, so callers can enumerate it without holding the lock.
                    // Changing the copy does not change the stored list.
                    return new List<T>(this._list);
                }
                finally
                {
                    this.ReaderWriterLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Returns a single element by its identifier.
        /// </summary>
        public T GetListElement(int id)
        {
            this.ReaderWriterLock.EnterReadLock();

            try
            {
                // Throws when no entry has the id or when more than one has it.
                return this._list.Single(p => p.Id == id);
            }
            finally
            {
                this.ReaderWriterLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Gets the list element or the default value.
        /// </summary>
        public T GetListElementOrDefault(int index)
        {
            this.ReaderWriterLock.EnterReadLock();

            try
            {
                // Matches on Index, not Id. Returns the default when nothing matches, and throws
                // when more than one entry has the index.
                return this._list.SingleOrDefault(p => p.Index == index);
            }
            finally
            {
                this.ReaderWriterLock.ExitReadLock();
            }
        }

        #endregion

        #region ILantavoList Members

        /// <summary>
        /// Occurs when content of the list changes.
        /// </summary>
        public event EventHandler<EventArgs> ListChanged;

        private void OnListChanged(EventArgs e)
        {
            LantavoNewToolsPortable.Raise(ListChanged, this, e);
        }

        private void OnListChanged()
        {
            this.OnListChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Check if the current list is valid.
        /// </summary>
        public virtual void CheckList()
        {
        }
        #endregion
    }
}
