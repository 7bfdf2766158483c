/*
 * Wraps a system/user entry list behind one reader/writer lock, which is either passed in and
 * shared or created here and then owned. Entries may only be read, added or updated once
 * Initialized is set and before the instance is disposed; Initialize hands off to an overload that
 * calls the abstract InitSystemList and the FinalizeInitialization hook. Change events from the
 * list are forwarded as EntriesChanged. Dispose detaches from the list, disposes it, and disposes
 * the lock only when this instance created it.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.ObjectModel;
using System.Threading;

namespace De.Lantavo.Server
{
    /// <summary>
    /// A sub manager managing a <code>ISystemUserList{T}</code>.
    /// </summary>
    /// <typeparam name="T">The type of entries stored within the list.</typeparam>
    public abstract partial class LantavoSystemUserSubManager<T> : IDisposable, ILantavoSystemUserSubManager<T>
        where T : ILantavoListEntry
    {
        #region Constants

        /// <summary>
        /// The sync root object.
        /// </summary>
        private static readonly object _syncRoot = new object();

        #endregion

        #region Properties

        /// <summary>
        /// The r/w-lock allowing thread-safe access onto <see cref="SystemUserList"/>.
        /// </summary>
        public ReaderWriterLockSlim ReaderWriterLock { get; }

        /// <summary>
        /// The entry list managed by this instance.
        /// </summary>
        public LantavoSystemUserList<T> SystemUserList { get; private set; }

        /// <summary>
        /// Indicates whether all entries are ready to use.
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// The list of entries.
        /// </summary>
        public ReadOnlyCollection<T> ListOfEntries
        {
            // Returns null both before initialization and after disposal; otherwise each call
            // builds a new combined, sorted snapshot of the system and user entries.
            get
            {
                if (Disposed || !Initialized)
                {
                    return null;
                }
                return SystemUserList.InnerList;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// True only when the constructor created the lock, which tells Dispose whether this
        /// instance may dispose it.
        /// </summary>
        private readonly bool _readerWriterLockIsLocal;
        private readonly int _version;
        private readonly string _listFileName = string.Empty;
        private readonly string _listDirectory = string.Empty;
        private readonly bool _enforceOneActiveItem;
        private readonly bool _userFileEnabled;

        #endregion

        #region Constructors / Initialization

        protected LantavoSystemUserSubManager(
            string listDirectory,
            string listFileName,
            int version,
            bool enforceOneActiveItem,
            ReaderWriterLockSlim readerWriterLock,
            bool userFileEnabled)
        {
            _listDirectory = listDirectory;
            _listFileName = listFileName;
            if (readerWriterLock != null)
            {
                ReaderWriterLock = readerWriterLock;
                _readerWriterLockIsLocal = false;
            }
            else
            {
                // SupportsRecursion lets one thread take the lock again while already holding it,
                // as happens when a method under the lock calls another that locks too.
                ReaderWriterLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
                _readerWriterLockIsLocal = true;
            }

            _version = version;
            _enforceOneActiveItem = enforceOneActiveItem;
            _userFileEnabled = userFileEnabled;
        }

        public void Initialize()
        {
            Initialize(true);
        }

        /// <summary>
        /// Derived managers add their fixed system entries here.
        /// </summary>
        protected abstract void InitSystemList();

        /// <summary>
        /// Empty by default; overrides should call the base first, as the stamp manager does.
        /// </summary>
        protected virtual void FinalizeInitialization()
        {
        }

        /// <summary>
        /// Subscriber exceptions are traced here, so they do not travel back into the list that
        /// raised the change.
        /// </summary>
        private void SystemUserList_SystemUserListChanged(object? sender, EventArgs e)
        {
            try
            {
                OnEntriesChanged(e);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Add a new entry to this instance.
        /// </summary>
        /// <param name="entry">The new entry.</param>
        /// <returns>Whether the operation was successful.</returns>
        public bool AddEntry(T entry)
        {
            // Initialized is checked before Disposed, so an instance that was never initialized
            // throws InvalidOperationException even after Dispose.
            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            if (Disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (entry is null)
            {
                throw new ArgumentNullException(nameof(entry));
            }

            // An upgradeable read lock admits one such holder at a time, so concurrent adds and
            // updates run one after another while plain readers go on.
            ReaderWriterLock.EnterUpgradeableReadLock();
            try
            {
                return SystemUserList.AddListEntry(entry);
            }
            finally
            {
                ReaderWriterLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Updates the specified entry.
        /// This entry will be linked to its storage file.
        /// </summary>
        /// <param name="entry">The entry to update</param>
        /// <returns>Whether the entry was actually updated.</returns>
        public bool UpdateEntry(T entry)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            if (Disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (entry is null)
            {
                throw new ArgumentNullException(nameof(entry));
            }

            // As in AddEntry, updates are serialized with each other but not with plain readers.
            ReaderWriterLock.EnterUpgradeableReadLock();
            try
            {
                return SystemUserList.UpdateListEntry(entry);
            }
            finally
            {
                ReaderWriterLock.ExitUpgradeableReadLock();
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Indicates that the list has been changed.
        /// </summary>
        public event EventHandler<EventArgs> EntriesChanged;

        /// <summary>
        /// Raises the <see cref="EntriesChanged"/> event.
        /// </summary>
        /// <param name="e">The passed event instance.</param>
        protected void OnEntriesChanged(EventArgs e)
        {
            // After disposal no event is raised.
            if (Disposed)
            {
                return;
            }
            LantavoNewToolsPortable.Raise(EntriesChanged, this, e);
        }

        /// <summary>
        /// Raises the <see cref="EntriesChanged"/> event.
        /// </summary>
        protected void OnEntriesChanged()
        {
            OnEntriesChanged(EventArgs.Empty);
        }

        #endregion

        #region Finalizers

        #region IDisposable Members

        protected bool Disposed { get; private set; }

        /// <summary>
        /// Detaches from the list before disposing it, so no late change reaches a disposed
        /// manager. A lock that was passed in belongs to the caller and is left open.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    if (SystemUserList != null)
                    {
                        SystemUserList.SystemUserListChanged -= SystemUserList_SystemUserListChanged;
                        SystemUserList.Dispose();
                    }
                    if (ReaderWriterLock is not null && _readerWriterLockIsLocal)
                    {
                        ReaderWriterLock.Dispose();
                    }
                }
                // Set even when disposing is false, so later calls see the instance as disposed.
                Disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #endregion
    }
}
