using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Server
{
    /// <summary>
    ///     Class to manage page sizes.
    /// </summary>
    public sealed class LantavoPageSizeManager : ILantavoPageSizeManager, ILantavoPageSizeProvider, IDisposable
    {
        #region Fields

        private readonly LantavoPageSizeSubManager _pageSizeSubManager;

        private readonly LantavoPageSizeGroupSubManager _pageSizeGroupSubManager;

        private readonly LantavoPageSizeMainGroupSubManager _pageSizeMainGroupSubManager;

        private bool _initialized;

        private readonly ILantavoSessionManager _sessionManager;

        [SuppressMessage("Reliability", "CA2213:Disposable fields should be disposed", Justification = "Disposed at task stop.")]
        private readonly ReaderWriterLockSlim _readerWriterLock;

        private LantavoPageSizeGroupProviderInternal _pageSizeGroupProvider;

        private LantavoPageSizeProviderInternal _pageSizeProvider;

        private readonly ILantavoProviders _providers;

        private bool _disposed;

        private readonly object _syncRoot = new object();

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoPageSizeManager"/> class.
        /// </summary>
        [Inject]
        public LantavoPageSizeManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager, ILantavoProviders providers)
        {
            if (settingManager == null)
            {
                throw new ArgumentNullException(nameof(settingManager));
            }

            _sessionManager = sessionManager ?? throw new ArgumentNullException(nameof(sessionManager));

            _providers = providers ?? throw new ArgumentNullException(nameof(providers));

            // SupportsRecursion is required here. The provider classes take the read lock and then
            // read PageSizeHelperList, which takes it again, and the batch methods take the write
            // lock while holding the upgradeable lock. With the default NoRecursion policy the
            // nested read would throw LockRecursionException.
            _readerWriterLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

            // The three sub-managers share the manager's lock, so one lock guards all three lists
            // and their reads and writes are serialized together.
            _pageSizeSubManager = new LantavoPageSizeSubManager(settingManager.ServerSetting.DatabaseDirectory, _readerWriterLock);
            _pageSizeGroupSubManager = new LantavoPageSizeGroupSubManager(settingManager.ServerSetting.DatabaseDirectory, _readerWriterLock);
            _pageSizeMainGroupSubManager = new LantavoPageSizeMainGroupSubManager(settingManager.ServerSetting.DatabaseDirectory, _readerWriterLock);
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <exception cref="System.ObjectDisposedException"> Thrown when the specified instance has already been disposed. </exception>
        /// <exception cref="InvalidOperationException">Thrown when the was already initialized</exception>
        public void Initialize()
        {
            // _syncRoot guards only Initialize and Dispose against each other. The data itself is
            // protected by _readerWriterLock.
            lock (_syncRoot)
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                if (_initialized)
                {
                    throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonAlreadyInitialized, GetType().FullName));
                }

                // Order matters: the sub-managers load their lists before the providers are built
                // and before this instance is published through _providers, so that no consumer
                // sees the providers while the lists are still empty.
                _pageSizeSubManager.Initialize(false);
                _pageSizeGroupSubManager.Initialize();
                _pageSizeMainGroupSubManager.Initialize();

                _pageSizeGroupProvider = new LantavoPageSizeGroupProviderInternal(this, _readerWriterLock);
                _pageSizeProvider = new LantavoPageSizeProviderInternal(this, _readerWriterLock);

                // The manager registers itself as the page size provider, so consumers reach the
                // three provider properties through _providers.
                _providers.PageSizeProvider = this;

                // Set last, so the guards in the list properties and in the batch methods keep
                // rejecting calls until every step above has finished.
                _initialized = true;
            }
        }

        /// <summary>
        ///     Occurs when page sizes are changed.
        /// </summary>
        [SuppressMessage("Design", "CA1003:Use generic event handler instances", Justification = "PageSizeChanged.")]
        public event EventHandler<EventArgs> PageSizesChanged;

        /// <summary>
        ///     Occurs when any pagesize list is changed.
        /// </summary>
        [SuppressMessage("Design", "CA1003:Use generic event handler instances", Justification = "PageSizeChanged.")]
        public event EventHandler<EventArgs> PageSizeAnyListChanged;

        /// <summary>
        ///     Occurs when page size group is changed.
        /// </summary>
        [SuppressMessage("Design", "CA1003:Use generic event handler instances", Justification = "PageSizeGroupChanged.")]
        public event EventHandler<EventArgs> PageSizeGroupsChanged;

        /// <summary>
        ///     Occurs when page size main group is changed.
        /// </summary>
        [SuppressMessage("Design", "CA1003:Use generic event handler instances", Justification = "PageSizeMainGroupChanged.")]
        public event EventHandler<EventArgs> PageSizeMainGroupsChanged;

        /// <summary>
        ///     Raise the PageSizeChanged event.
        /// </summary>
        /// <param name="e">EventArgs</param>
        private void OnPageSizesChanged(EventArgs e)
        {
            // After disposal the events are dropped silently instead of throwing, because they can
            // fire from a batch already running when Dispose is called.
            if (_disposed)
            {
                return;
            }

            // Local listeners run before connected clients are notified, and both happen while the
            // caller still holds the lock.
            PageSizesChanged.Raise(this, e);

            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.PageSizes);
        }

        /// <summary>
        ///     Raise the PageSizeAnyListChanged event.
        /// </summary>
        /// <param name="e">EventArgs</param>
        private void OnPageSizeAnyListChanged(EventArgs e)
        {
            if (_disposed)
            {
                return;
            }

            PageSizeAnyListChanged.Raise(this, e);
        }

        /// <summary>
        ///     Raise the PageSizeGroupChanged event.
        /// </summary>
        /// <param name="e">EventArgs</param>
        private void OnPageSizeGroupsChanged(EventArgs e)
        {
            if (_disposed)
            {
                return;
            }

            PageSizeGroupsChanged.Raise(this, e);

            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.PageSizeGroups);
        }

        /// <summary>
        ///     Raise the OnPageSizeMainGroupChanged event.
        /// </summary>
        /// <param name="e">EventArgs</param>
        private void OnPageSizeMainGroupsChanged(EventArgs e)
        {
            if (_disposed)
            {
                return;
            }

            PageSizeMainGroupsChanged.Raise(this, e);

            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.PageSizeMainGroups);
        }
        
        /// <summary>
        /// Raises the OnChanged event.
        /// </summary>
        private void OnChanged(LantavoUpdateFlagField changed, EventArgs e)
        {
            // The main groups, groups and page sizes are notified in that order, the same
            // parent-to-child order in which the entries were written, so listeners of a child
            // list see the parent list already updated.
            if (changed.HasFlag(LantavoUpdateFlagField.PageSizeMainGroupsChanged))
            {
                OnPageSizeMainGroupsChanged(e);
            }

            if (changed.HasFlag(LantavoUpdateFlagField.PageSizeGroupsChanged))
            {
                OnPageSizeGroupsChanged(e);
            }

            if (changed.HasFlag(LantavoUpdateFlagField.PageSizesChanged))
            {
                OnPageSizesChanged(e);
            }

            // if any list was changed, also trigger the PageSizeAnyListChanged event
            if (changed != 0)
            {
                OnPageSizeAnyListChanged(e);
            }
        }

        /// <summary>
        /// Gets the lantavo list entries of type <see cref="LantavoPageSizeMainGroup"/>
        /// </summary>
        /// <value>
        /// The lantavo list entries.
        /// </value>
        public ReadOnlyCollection<LantavoPageSizeMainGroup> PageSizeMainGroupList
        {
            get
            {
                return _pageSizeMainGroupSubManager.ListOfEntries;
            }
        }

        /// <summary>
        /// Gets the page size helper list.
        /// </summary>
        /// <value>
        /// The page size helper list.
        /// </value>
        /// <exception cref="System.InvalidOperationException"> Singleton instance not initialized</exception>
        public ReadOnlyCollection<LantavoPageSizeHelper> PageSizeHelperList
        {
            get
            {
                // Without initialization the sub-managers hold no loaded lists and the providers
                // are null, so reads are rejected instead of returning an empty result.
                if (!_initialized)
                {
                    throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
                }

                _readerWriterLock.EnterReadLock();
                try
                {
                    var pageSizeHelperList = new List<LantavoPageSizeHelper>();

                    // A helper is built only when its group and the group's main group both exist.
                    // A page size with a missing parent is traced and left out, so the result can
                    // be shorter than the stored list.
                    foreach (var pageSize in _pageSizeSubManager.ListOfEntries)
                    {
                        var pageSizeGroup = _pageSizeGroupSubManager.ListOfEntries.FirstOrDefault(x => pageSize.GroupId == x.Id);
                        if (pageSizeGroup != null)
                        {
                            var pageSizeMainGroup = _pageSizeMainGroupSubManager.ListOfEntries.FirstOrDefault(x => pageSizeGroup.MainGroupId == x.Id);

                            if (pageSizeMainGroup != null)
                            {
                                var pageSizeHelper = new LantavoPageSizeHelper(pageSize, pageSizeGroup, pageSizeMainGroup);

                                if (pageSizeHelper?.PageSizeGroupHelper?.PageSizeMainGroup != null)
                                {
                                    // Every helper level gets the manager's lock, so later access
                                    // through the helper takes the same lock as the manager.
                                    pageSizeHelper.ReaderWriterLock = _readerWriterLock;

                                    pageSizeHelper.PageSizeGroupHelper.ReaderWriterLock = _readerWriterLock;

                                    pageSizeHelper.PageSizeGroupHelper.PageSizeMainGroup.ReaderWriterLock = _readerWriterLock;

                                    pageSizeHelperList.Add(pageSizeHelper);
                                }
                                else
                                {
                                    LantavoTracer.TraceError("LantavoPageSizeHelper incorrect.");
                                }
                            }
                            else
                            {
                                LantavoTracer.TraceError("LantavoPageSizeHelper incorrect (pageSizeMainGroup == null).");
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceError("LantavoPageSizeHelper incorrect (pageSizeGroup == null).");
                        }
                    }

                    // The list is rebuilt on every call. Each call allocates new helper objects,
                    // and a snapshot taken earlier does not show later changes.
                    return pageSizeHelperList.AsReadOnly();
                }
                finally
                {
                    _readerWriterLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Gets the page size group helper list.
        /// </summary>
        /// <value>
        /// The page size group helper list.
        /// </value>
        /// <exception cref="System.InvalidOperationException"> Singleton instance not initialized</exception>
        public ReadOnlyCollection<LantavoPageSizeGroupHelper> PageSizeGroupHelperList
        {
            get
            {
                if (!_initialized)
                {
                    throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
                }

                _readerWriterLock.EnterReadLock();
                try
                {
                    var pageSizeGroupHelperList = new List<LantavoPageSizeGroupHelper>();

                    foreach (var pageSizeGroup in _pageSizeGroupSubManager.ListOfEntries)
                    {
                        // A group whose main group is missing is skipped without a trace entry,
                        // unlike the page size path above.
                        var pageSizeMainGroup = _pageSizeMainGroupSubManager.ListOfEntries.FirstOrDefault(x => pageSizeGroup.MainGroupId == x.Id);
                        if (pageSizeMainGroup != null)
                        {
                            var pageSizeGroupHelper = new LantavoPageSizeGroupHelper(pageSizeGroup, pageSizeMainGroup);

                            if (pageSizeGroupHelper?.PageSizeMainGroup != null)
                            {
                                pageSizeGroupHelper.ReaderWriterLock = _readerWriterLock;

                                pageSizeGroupHelper.PageSizeMainGroup.ReaderWriterLock = _readerWriterLock;

                                pageSizeGroupHelperList.Add(pageSizeGroupHelper);
                            }
                            else
                            {
                                LantavoTracer.TraceError("LantavoPageSizeGroupHelper incorrect.");
                            }
                        }
                    }

                    return pageSizeGroupHelperList.AsReadOnly();
                }
                finally
                {
                    _readerWriterLock.ExitReadLock();
                }
            }
        }

        #region AddUpdatePageSizeHelper

        /// <summary>
        /// Adds the update page size helper.
        /// </summary>
        /// <param name="entries">The entries.</param>
        /// <exception cref="System.InvalidOperationException">
        /// Singleton instance not initialized
        /// or
        /// Syntax error
        /// </exception>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown when the specified instance has already been disposed.
        /// </exception>
        /// <exception cref="System.ArgumentNullException">Client has no SoftwareId</exception>
        [CLSCompliant(false)]
        public IEnumerable<(string name, int index, bool successful)> AddUpdatePageSizeHelper(IEnumerable<LantavoPageSizeHelper> entries)
        {
            // Initialization is checked before disposal, so a disposed instance that was never
            // initialized reports the not-initialized error.
            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (entries == null)
            {
                throw new ArgumentNullException(nameof(entries));
            }

            // An upgradeable read lock is held for the whole batch: the match lookups read the
            // lists, and the Add or Update helpers upgrade to the write lock for each write. Only
            // one thread at a time can hold the upgradeable lock, so two batches cannot interleave
            // their duplicate checks. OnChanged also runs inside the lock, so event handlers and
            // client notifications run while it is held.
            _readerWriterLock.EnterUpgradeableReadLock();
            try
            {
                var subResults = new List<(string Context, int Id, bool PageSizeListChanged)>();

                var changed = AddUpdatePageSizeHelperListInternal(entries, subResults);

                // Events are raised once per batch with the merged flags, not once per entry. If
                // an entry throws, the exception leaves before this line, so entries already
                // written in the same batch raise no event.
                OnChanged(changed, EventArgs.Empty);

                // The list is complete at this point because every entry has already been
                // processed.
                return subResults;
            }
            finally
            {
                _readerWriterLock.ExitUpgradeableReadLock();
            }
        }

        #endregion AddUpdatePageSizeHelper

        #region AddUpdatePageSizeGroupHelper

        /// <summary>
        /// Adds the update page size group helper.
        /// </summary>
        /// <param name="entries">The entries.</param>
        /// <exception cref="System.InvalidOperationException">
        /// Singleton instance not initialized
        /// or
        /// Syntax error
        /// </exception>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown when the specified instance has already been disposed.
        /// </exception>
        /// <exception cref="System.ArgumentNullException">Client has no SoftwareId</exception>
        [CLSCompliant(false)]
        public IEnumerable<(string name, int index, bool successful)> AddUpdatePageSizeGroupHelper(IEnumerable<LantavoPageSizeGroupHelper> entries)
        {
            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (entries == null)
            {
                throw new ArgumentNullException(nameof(entries));
            }

            _readerWriterLock.EnterUpgradeableReadLock();
            try
            {
                var subResults = new List<(string Context, int Id, bool PageSizeListChanged)>();

                var changed = AddUpdatePageSizeGroupHelperListInternal(entries, subResults);

                OnChanged(changed, EventArgs.Empty);

                return subResults;
            }
            finally
            {
                _readerWriterLock.ExitUpgradeableReadLock();
            }
        }

        #endregion AddUpdatePageSizeGroupHelper

        #region AddUpdatePageSizeMainGroup

        /// <summary>
        /// Add or update lantavo page size main group helper.
        /// </summary>
        /// <param name="entries">The entries.</param>
        /// <exception cref="System.InvalidOperationException">
        /// Singleton instance not initialized
        /// or
        /// Syntax error
        /// </exception>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown when the specified instance has already been disposed.
        /// </exception>
        /// <exception cref="System.ArgumentNullException">Client has no SoftwareId</exception>
        [CLSCompliant(false)]
        public IEnumerable<(string name, int index, bool successful)> AddUpdatePageSizeMainGroup(IEnumerable<LantavoPageSizeMainGroup> entries)
        {
            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (entries == null)
            {
                throw new ArgumentNullException(nameof(entries));
            }

            _readerWriterLock.EnterUpgradeableReadLock();
            try
            {
                var subResults = new List<(string Context, int Id, bool PageSizeListChanged)>();

                var changed = AddUpdatePageSizeMainGroupHelperListInternal(entries, subResults);

                OnChanged(changed, EventArgs.Empty);

                return subResults;
            }
            finally
            {
                _readerWriterLock.ExitUpgradeableReadLock();
            }
        }

        #endregion AddUpdatePageSizeMainGroup

        #region Private AddUpdate/Add/Update

        /// <summary>
        /// Adds the page size internal.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <returns>True if entry was added.</returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        private bool AddPageSizeInternal(LantavoPageSizeHelper entry)
        {
            bool result;

            _readerWriterLock.EnterWriteLock();
            try
            {
                // SingleOrDefault throws InvalidOperationException when more than one stored entry
                // is value-equal to the request, so the list is expected to hold at most one such
                // entry. The boolean arguments are passed to ValueEquals unchanged.
                var found = _pageSizeSubManager.ListOfEntries.SingleOrDefault(item => entry.ValueEquals(item, true, false));

                if (found != null)
                {
                    // A matching entry already exists. The request takes its Id and TagType so the
                    // caller ends up pointing at the stored entry, and false tells the caller that
                    // nothing was added.
                    entry.TagType = found.TagType;

                    entry.Id = found.Id;

                    result = false;
                }
                else
                {
                    entry.TagType = LantavoTagType.Custom;

                    // A fresh LantavoPageSize is filled from the helper and passed to the
                    // sub-manager, so the stored object is a separate instance and not the helper
                    // the client sent. After AddEntry, its content, including any Id the
                    // sub-manager assigned, is copied back into the request.
                    var newEntry = new LantavoPageSize();
                    newEntry.CopyContentFrom(entry, false);

                    var lantavoPageSizeAdded = _pageSizeSubManager.AddEntry(newEntry);

                    entry.CopyContentFrom(newEntry, false);

                    result = lantavoPageSizeAdded;
                }
            }
            catch (ArgumentNullException)
            {
                throw new ArgumentNullException(nameof(entry));
            }
            finally
            {
                _readerWriterLock.ExitWriteLock();
            }

            return result;
        }

        /// <summary>
        /// Adds the page size group internal.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <returns>True if entry was added.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        private bool AddPageSizeGroupInternal(LantavoPageSizeGroupHelper entry)
        {
            bool result;

            _readerWriterLock.EnterWriteLock();
            try
            {
                var found = _pageSizeGroupSubManager.ListOfEntries.SingleOrDefault(item => entry.ValueEquals(item, true, false));

                if (found != null)
                {
                    entry.TagType = found.TagType;

                    entry.Id = found.Id;

                    result = false;
                }
                else
                {
                    entry.TagType = LantavoTagType.Custom;

                    // Same pattern as for page sizes: a separate LantavoPageSizeGroup instance is
                    // stored, and its content, including the assigned Id, is copied back into the
                    // request helper.
                    var newEntry = new LantavoPageSizeGroup();
                    newEntry.CopyContentFrom(entry, false);

                    var lantavoPageSizeAdded = _pageSizeGroupSubManager.AddEntry(newEntry);

                    entry.CopyContentFrom(newEntry, false);
                    result = lantavoPageSizeAdded;
                }
            }
            catch (ArgumentNullException)
            {
                throw new ArgumentNullException(nameof(entry));
            }
            finally
            {
                _readerWriterLock.ExitWriteLock();
            }

            return result;
        }

        /// <summary>
        /// Adds the page size main group internal.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <returns>True if entry was added.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        private bool AddPageSizeMainGroupInternal(LantavoPageSizeMainGroup entry)
        {
            _readerWriterLock.EnterWriteLock();
            try
            {
                var found = _pageSizeMainGroupSubManager.ListOfEntries.SingleOrDefault(item => entry.ValueEquals(item, true, false));

                if (found != null)
                {
                    entry.TagType = found.TagType;

                    entry.Id = found.Id;

                    return false;
                }

                entry.TagType = LantavoTagType.Custom;

                // Unlike the page size and group paths, the main group object passed in is handed
                // directly to AddEntry, with no copy made first, and any Id the sub-manager
                // assigns is set on that same object.
                return _pageSizeMainGroupSubManager.AddEntry(entry);
            }
            catch (ArgumentNullException)
            {
                throw new ArgumentNullException(nameof(entry));
            }
            finally
            {
                _readerWriterLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Updates the page size internal.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <returns>True if entry was updated.</returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.ArgumentException">The specified listEntry is not in the list.;listEntry</exception>
        private bool UpdatePageSizeInternal(LantavoPageSize entry)
        {
            _readerWriterLock.EnterWriteLock();
            try
            {
                return _pageSizeSubManager.UpdateEntry(entry);
            }
            catch (ArgumentNullException)
            {
                throw new ArgumentNullException(nameof(entry));
            }
            catch (ArgumentException e)
            {
                throw new ArgumentException("The specified listEntry is not in the list.", nameof(entry), e);
            }
            finally
            {
                _readerWriterLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Updates the page size group internal.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <returns>True if entry was updated.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException">The specified listEntry is not in the list.</exception>
        private bool UpdatePageSizeGroupInternal(LantavoPageSizeGroup entry)
        {
            _readerWriterLock.EnterWriteLock();
            try
            {
                return _pageSizeGroupSubManager.UpdateEntry(entry);
            }
            catch (ArgumentNullException)
            {
                throw new ArgumentNullException(nameof(entry));
            }
            catch (ArgumentException e)
            {
                throw new ArgumentException("The specified listEntry is not in the list.", nameof(entry), e);
            }
            finally
            {
                _readerWriterLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Updates the page size main group internal.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <returns>True if entry was updated.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException">The specified listEntry is not in the list.</exception>
        private bool UpdatePageSizeMainGroupInternal(LantavoPageSizeMainGroup entry)
        {
            _readerWriterLock.EnterWriteLock();
            try
            {
                return _pageSizeMainGroupSubManager.UpdateEntry(entry);
            }
            catch (ArgumentNullException)
            {
                throw new ArgumentNullException(nameof(entry));
            }
            catch (ArgumentException e)
            {
                throw new ArgumentException("The specified listEntry is not in the list.", nameof(entry), e);
            }
            finally
            {
                _readerWriterLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Add or update lantavo page size helper.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <param name="subResults">The sub results.</param>
        /// <returns>
        /// A flag field which of the lists was changed.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">entry</exception>
        /// <exception cref="System.ArgumentException">The requested property PageSizeGroupHelper is null. - entry</exception>
        /// <exception cref="System.InvalidOperationException">$pageSizeHelperEntry has an invalid id (entry.Id).</exception>
        private LantavoUpdateFlagField AddUpdatePageSizeHelperInternal(LantavoPageSizeHelper entry, List<(string Context, int Id, bool PageSizeListChanged)> subResults)
        {
            if (entry == null)
            {
                throw new ArgumentNullException(nameof(entry));
            }

            // A page size helper must carry its group, because the group decides the page size's
            // GroupId.
            var entryPageSizeGroupHelper = entry.PageSizeGroupHelper ?? throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("The requested property {0} is null.", nameof(LantavoPageSizeHelper.PageSizeGroupHelper)), nameof(entry));

            var changed = default(LantavoUpdateFlagField);

            // save id of entry for subResults
            var subResultId = entry.Id;

            // Groups are resolved before the page size itself because the page size needs the
            // group's final Id. This call may add, reuse or update the group and writes the chosen
            // Id back into entryPageSizeGroupHelper. Any change it makes is merged into the flags
            // returned to the caller.
            changed |= AddUpdatePageSizeGroupHelperInternal(entryPageSizeGroupHelper, subResults);

            // The group is added or updated before this point, so its Id should now be positive; a
            // zero or negative Id here means the group step produced no usable id, and the page
            // size cannot be linked, so the whole call stops with an exception instead of storing
            // a page size with a dangling GroupId.
            if (entryPageSizeGroupHelper.Id <= 0)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} has an invalid id ({1}).", "pageSizeGroupHelperEntry", entryPageSizeGroupHelper.Id));
            }

            entry.GroupId = entryPageSizeGroupHelper.Id;

            // if entry.Id is negativ, try to find entry with the right tag type and same displayname or content.
            if (entry.Id <= 0)
            {
                // control entry in the main list first
                var foundInControlEntry = _pageSizeSubManager.ListOfEntries.FirstOrDefault(item => !item.IsVisible && item.TagType == LantavoTagType.Custom && (string.Equals(entry.DisplayName, item.DisplayName, StringComparison.OrdinalIgnoreCase) || entry // use displayname or content to find PageSize
                                                                                                                                                                                                                                                                      .ContentEquals(item)));

                if (foundInControlEntry != null)
                {
                    entry.TagType = foundInControlEntry.TagType;

                    entry.Id = foundInControlEntry.Id;
                }
            }

            // Reached with a non-positive Id only when no hidden custom entry matched. A visible
            // entry with the same name or content is reused by copying its content into the
            // request; only when none exists is a new Custom page size added.
            if (entry.Id <= 0)
            {
                var foundInMain = _pageSizeSubManager.ListOfEntries.FirstOrDefault(item => item.IsVisible && (string.Equals(entry.DisplayName, item.DisplayName, StringComparison.OrdinalIgnoreCase) || entry // use displayname or content to find PageSize
                                                                                                                                                                                                            .ContentEquals(item)));

                if (foundInMain == null)
                {
                    entry.TagType = LantavoTagType.Custom;

                    // AddPageSizeInternal searches once more under the write lock and may still
                    // return false when an equal entry is found there. In that case only the Id
                    // and TagType are copied and no change flag is set.
                    if (AddPageSizeInternal(entry))
                    {
                        changed |= LantavoUpdateFlagField.PageSizesChanged;
                    }
                }
                else
                {
                    // The request takes over the stored values of the visible match, including its
                    // Id, so the caller sees the existing entry. Nothing is written, so the
                    // PageSizesChanged flag stays clear.
                    entry.CopyContentFrom(foundInMain, false);
                }
            }
            else
            {
                // For an entry that already has an Id, the update is refused when another visible
                // entry, meaning one with a different Id or TagType, already has the same name or
                // content. Without this check an update could create two visible page sizes that
                // users cannot tell apart.
                var found = _pageSizeSubManager.ListOfEntries.FirstOrDefault(item => item.IsVisible && !entry.IsSameIdAndTagType(item) && (string.Equals(entry.DisplayName, item.DisplayName, StringComparison.OrdinalIgnoreCase) || entry // use displayname or content to find PageSize
                                                                                                                                                                                                                          .ContentEquals(item)));

                if (found == null)
                {
                    // Only the UpdateEntry result sets the flag, so an update that stores
                    // identical values is not reported as a change and raises no events.
                    if (UpdatePageSizeInternal(entry))
                    {
                        changed |= LantavoUpdateFlagField.PageSizesChanged;
                    }
                }
                else
                {
                    // The conflicting entry's content replaces the request, and the stored entry
                    // with the request's Id is left unchanged.
                    entry.CopyContentFrom(found, false);
                }
            }

            // Each page size adds one row, after the rows its group and main group added, with
            // true only when this call changed the page size list.
            subResults?.Add((nameof(LantavoPageSizeHelper), subResultId, changed.HasFlag(LantavoUpdateFlagField.PageSizesChanged)));

            return changed;
        }

        /// <summary>
        /// Add or update lantavo page size group helper.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <param name="subResults">The sub results.</param>
        /// <returns>
        /// A flag field which of the lists was changed.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">entry</exception>
        /// <exception cref="System.ArgumentException">The requested property PageSizeMainGroup is null. - entry</exception>
        /// <exception cref="System.InvalidOperationException">$pageSizeMainGroupEntry has an invalid id (entry.Id).</exception>
        private LantavoUpdateFlagField AddUpdatePageSizeGroupHelperInternal(LantavoPageSizeGroupHelper entry, List<(string Context, int Id, bool PageSizeListChanged)> subResults)
        {
            if (entry == null)
            {
                throw new ArgumentNullException(nameof(entry));
            }

            // A group helper must carry its main group, because the main group supplies
            // MainGroupId.
            var entryPageSizeMainGroupHelper = entry.PageSizeMainGroup ?? throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("The requested property {0} is null.", nameof(LantavoPageSizeGroupHelper.PageSizeMainGroup)), nameof(entry));

            var changed = default(LantavoUpdateFlagField);

            // save id of entry for subResults
            var subResultId = entry.Id;

            // The main group is resolved first for the same reason: its final Id must be known
            // before MainGroupId can be set. The recursive call also adds its own row to
            // subResults, so one group entry can add two rows.
            changed |= AddUpdatePageSizeMainGroupHelperInternal(entryPageSizeMainGroupHelper, subResults);

            if (entryPageSizeMainGroupHelper.Id <= 0)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} has an invalid id ({1}).", "pageSizeMainGroupEntry", entryPageSizeMainGroupHelper.Id));
            }

            entry.MainGroupId = entryPageSizeMainGroupHelper.Id;

            // if entry.Id is negativ, try to find entry with the right tag type and same displayname or content.
            if (entry.Id <= 0)
            {
                // control entry in the main list first
                var foundInControlEntry = _pageSizeGroupSubManager.ListOfEntries.FirstOrDefault(item => !item.IsVisible && (item.TagType == LantavoTagType.Custom && string.Equals(entry.DisplayName, item.DisplayName, StringComparison.OrdinalIgnoreCase) || entry // use displayname or content to find PageSizeGroup
                                                                                                                                                                                                                                            .ContentEquals(item)));

                if (foundInControlEntry != null)
                {
                    entry.TagType = foundInControlEntry.TagType;

                    entry.Id = foundInControlEntry.Id;
                }
            }

            if (entry.Id <= 0)
            {
                var foundInMain = _pageSizeGroupSubManager.ListOfEntries.FirstOrDefault(item => item.IsVisible && (string.Equals(entry.DisplayName, item.DisplayName, StringComparison.OrdinalIgnoreCase) || entry // use displayname or content to find PageSizeGroup
                                                                                                                                                                                                                  .ContentEquals(item)));

                if (foundInMain == null)
                {
                    entry.TagType = LantavoTagType.Custom;

                    if (AddPageSizeGroupInternal(entry))
                    {
                        changed |= LantavoUpdateFlagField.PageSizeGroupsChanged;
                    }
                }
                else
                {
                    entry.CopyContentFrom(foundInMain, false);
                }
            }
            else
            {
                var found = _pageSizeGroupSubManager.ListOfEntries.FirstOrDefault(item => item.IsVisible && !entry.IsSameIdAndTagType(item) && (string.Equals(entry.DisplayName, item.DisplayName, StringComparison.OrdinalIgnoreCase) || entry // use displayname or content to find PageSizeGroup
                                                                                                                                                                                                                               .ContentEquals(item)));

                if (found == null)
                {
                    if (UpdatePageSizeGroupInternal(entry))
                    {
                        changed |= LantavoUpdateFlagField.PageSizeGroupsChanged;
                    }
                }
                else
                {
                    entry.CopyContentFrom(found, false);
                }
            }

            subResults?.Add((nameof(LantavoPageSizeGroupHelper), subResultId, changed.HasFlag(LantavoUpdateFlagField.PageSizeGroupsChanged)));

            return changed;
        }

        /// <summary>
        /// Add or update lantavo page size main group.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <param name="subResults">The sub results.</param>
        /// <returns>
        /// A flag field which of the lists was changed.
        /// </returns>
        /// <exception cref="ArgumentNullException">entry</exception>
        private LantavoUpdateFlagField AddUpdatePageSizeMainGroupHelperInternal(LantavoPageSizeMainGroup entry, List<(string Context, int Id, bool PageSizeListChanged)> subResults)
        {
            if (entry == null)
            {
                throw new ArgumentNullException(nameof(entry));
            }

            var changed = default(LantavoUpdateFlagField);

            // save id of entry for subResults
            var subResultId = entry.Id;

            // if entry.Id is negativ, try to find entry with the right tag type and same displayname or content.
            if (entry.Id <= 0)
            {
                // control entries also
                var found = _pageSizeMainGroupSubManager.ListOfEntries.FirstOrDefault(item => !item.IsVisible && (item.TagType == LantavoTagType.Custom && string.Equals(entry.DisplayName, item.DisplayName, StringComparison.OrdinalIgnoreCase) || entry // use displayname or content to find PageSizeMainGroup
                                                                                                                                                                                                                                               .ContentEquals(item)));

                if (found != null)
                {
                    entry.TagType = found.TagType;

                    entry.Id = found.Id;
                }
            }

            if (entry.Id <= 0)
            {
                var found = _pageSizeMainGroupSubManager.ListOfEntries.FirstOrDefault(item => item.IsVisible && (string.Equals(entry.DisplayName, item.DisplayName, StringComparison.OrdinalIgnoreCase) || entry // use displayname or content to find PageSizeMainGroup
                                                                                                                                                                                                                  .ContentEquals(item)));

                if (found == null)
                {
                    entry.TagType = LantavoTagType.Custom;

                    if (AddPageSizeMainGroupInternal(entry))
                    {
                        changed |= LantavoUpdateFlagField.PageSizeMainGroupsChanged;
                    }
                }
                else
                {
                    entry.CopyContentFrom(found, false);
                }
            }
            else
            {
                var found = _pageSizeMainGroupSubManager.ListOfEntries.FirstOrDefault(item => item.IsVisible && !entry.IsSameIdAndTagType(item) && (string.Equals(entry.DisplayName, item.DisplayName, StringComparison.OrdinalIgnoreCase) || entry // use displayname or content to find PageSizeMainGroup
                                                                                                                                                                                                                               .ContentEquals(item)));

                if (found == null)
                {
                    if (UpdatePageSizeMainGroupInternal(entry))
                    {
                        changed |= LantavoUpdateFlagField.PageSizeMainGroupsChanged;
                    }
                }
                else
                {
                    entry.CopyContentFrom(found, false);
                }
            }

            subResults?.Add((nameof(LantavoPageSizeMainGroup), subResultId, changed.HasFlag(LantavoUpdateFlagField.PageSizeMainGroupsChanged)));

            return changed;
        }

        #endregion Private AddUpdate/Add/Update

        #region Private AddUpdateListInternal

        /// <summary>
        /// Add or update lantavo page size helper.
        /// </summary>
        /// <param name="entries">The entries.</param>
        /// <param name="subResults">The sub results.</param>
        /// <returns>
        /// A flag field which of the lists was changed.
        /// </returns>
        [SuppressMessage("Usage", "CA1806:Do not ignore method results", Justification = "n.a.")]
        private LantavoUpdateFlagField AddUpdatePageSizeHelperListInternal(IEnumerable<LantavoPageSizeHelper> entries, List<(string Context, int Id, bool PageSizeListChanged)> subResults)
        {
            var changed = default(LantavoUpdateFlagField);

            foreach (var entry in entries)
            {
                changed |= AddUpdatePageSizeHelperInternal(entry, subResults);
            }

            return changed;
        }

        /// <summary>
        /// Add or update lantavo page size group helper.
        /// </summary>
        /// <param name="entries">The entries.</param>
        /// <param name="subResults">The sub results.</param>
        /// <returns>
        /// A flag field which of the lists was changed.
        /// </returns>
        [SuppressMessage("Usage", "CA1806:Do not ignore method results", Justification = "n.a.")]
        private LantavoUpdateFlagField AddUpdatePageSizeGroupHelperListInternal(IEnumerable<LantavoPageSizeGroupHelper> entries, List<(string Context, int Id, bool PageSizeListChanged)> subResults)
        {
            var changed = default(LantavoUpdateFlagField);

            foreach (var entry in entries)
            {
                changed |= AddUpdatePageSizeGroupHelperInternal(entry, subResults);
            }

            return changed;
        }

        /// <summary>
        /// Add or update lantavo page size main group helper.
        /// </summary>
        /// <param name="entries">The entries.</param>
        /// <param name="subResults">The sub results.</param>
        /// <returns>
        /// A flag field which of the lists was changed.
        /// </returns>
        [SuppressMessage("Usage", "CA1806:Do not ignore method results", Justification = "n.a.")]
        private LantavoUpdateFlagField AddUpdatePageSizeMainGroupHelperListInternal(IEnumerable<LantavoPageSizeMainGroup> entries, List<(string Context, int Id, bool PageSizeListChanged)> subResults)
        {
            var changed = default(LantavoUpdateFlagField);

            foreach (var entry in entries)
            {
                changed |= AddUpdatePageSizeMainGroupHelperInternal(entry, subResults);
            }

            return changed;
        }

        #endregion Private AddUpdateListInternal

        #endregion Methods

        #region IDisposable Implementation

        private void Dispose(bool disposing)
        {
            lock (_syncRoot)
            {
                if (!_disposed)
                {
                    if (disposing)
                    {
                        // The sub-managers are disposed before the lock they share, so none of
                        // them can still be using it when it is disposed.
                        _pageSizeSubManager?.Dispose();
                        _pageSizeGroupSubManager?.Dispose();
                        _pageSizeMainGroupSubManager?.Dispose();

                        _readerWriterLock?.Dispose();
                    }

                    // The flag is set even when disposing is false, so a second call to Dispose
                    // does nothing.
                    _disposed = true;
                }
            }
        }

        /// <summary>
        ///     Performs application-defined tasks associated with freeing, releasing, or
        ///     resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Implementation

        #region ILantavoPageSizeProvider Implementation

        /// <summary>
        /// Gets the page size helper provider.
        /// </summary>
        /// <value>
        /// The page size helper provider.
        /// </value>
        public ILantavoListEntryProvider<LantavoPageSizeHelper> PageSizeHelperProvider
        {
            get
            {
                // This is null until Initialize has run.
                return _pageSizeProvider;
            }
        }

        /// <summary>
        /// Gets the page size group helper provider.
        /// </summary>
        /// <value>
        /// The page size group helper provider.
        /// </value>
        public ILantavoListEntryProvider<LantavoPageSizeGroupHelper> PageSizeGroupHelperProvider
        {
            get
            {
                return _pageSizeGroupProvider;
            }
        }

        /// <summary>
        /// Gets the page size main group provider.
        /// </summary>
        /// <value>
        /// The page size main group provider.
        /// </value>
        public ILantavoListEntryProvider<LantavoPageSizeMainGroup> PageSizeMainGroupProvider
        {
            get
            {
                // The main group sub-manager serves as its own provider, while page sizes and
                // groups go through wrappers that build helper objects.
                return _pageSizeMainGroupSubManager;
            }
        }

        #endregion ILantavoPageSizeProvider Implementation

        #region LantavoPageSizeGroupProviderInternal

        /// <summary>
        /// Exposes groups as helpers built from the manager's joined lists, and takes the shared
        /// lock for reading around each query.
        /// </summary>
        private sealed class LantavoPageSizeGroupProviderInternal : ILantavoListEntryProvider<LantavoPageSizeGroupHelper>
        {
            #region Fields

            private readonly LantavoPageSizeManager _manager;

            private readonly ReaderWriterLockSlim _readerWriterLock;

            #endregion Fields

            #region Constructor

            public LantavoPageSizeGroupProviderInternal(LantavoPageSizeManager manager, ReaderWriterLockSlim readerWriterLock)
            {
                _manager = manager ?? throw new ArgumentNullException(nameof(manager));

                _readerWriterLock = readerWriterLock ?? throw new ArgumentNullException(nameof(readerWriterLock));
            }

            #endregion Constructor

            #region IPageSizeGroupListProvider Members

            /// <summary>
            /// Gets the active predefined page size groups.
            /// </summary>
            /// <value>
            /// The active predefined page size groups.
            /// </value>
            public ReadOnlyObservableCollection<LantavoPageSizeGroupHelper> ActiveListEntries
            {
                get
                {
                    _readerWriterLock.EnterReadLock();
                    try
                    {
                        // The collection is a snapshot copied into a new ObservableCollection, so
                        // it never raises change notifications for later edits. Only entries that
                        // are both active and visible are included.
                        return new ReadOnlyObservableCollection<LantavoPageSizeGroupHelper>(new ObservableCollection<LantavoPageSizeGroupHelper>(_manager.PageSizeGroupHelperList.Where(x => x.IsActive && x.IsVisible)));
                    }
                    finally
                    {
                        _readerWriterLock.ExitReadLock();
                    }
                }
            }

            /// <summary>
            /// Finds a page size group helper by id.
            /// </summary>
            /// <param name="id">The id.</param>
            /// <returns>
            /// Found page size group helper entry, otherwise null.
            /// </returns>
            public LantavoPageSizeGroupHelper FindActiveListEntryById(int id)
            {
                _readerWriterLock.EnterReadLock();
                try
                {
                    // Every lookup builds the full helper list and then searches it, so the cost
                    // grows with the number of stored entries.
                    return _manager.PageSizeGroupHelperList.FirstOrDefault(x => x.Id == id && x.IsVisible && x.IsActive);
                }
                finally
                {
                    _readerWriterLock.ExitReadLock();
                }
            }

            /// <summary>
            /// Finds a page size group helper by id.
            /// </summary>
            /// <param name="id">The id.</param>
            /// <returns>
            /// Found page size group helper entry, otherwise null.
            /// </returns>
            public LantavoPageSizeGroupHelper FindAllListEntryById(int id)
            {
                _readerWriterLock.EnterReadLock();
                try
                {
                    // Unlike FindActiveListEntryById, hidden and inactive entries are returned as
                    // well. Entries whose parent is missing are not, because the helper list
                    // leaves them out.
                    return _manager.PageSizeGroupHelperList.FirstOrDefault(x => x.Id == id);
                }
                finally
                {
                    _readerWriterLock.ExitReadLock();
                }
            }

            #endregion IPageSizeGroupListProvider Members
        }

        #endregion LantavoPageSizeGroupProviderInternal

        #region LantavoPageSizeProviderInternal

        /// <summary>
        /// Exposes page sizes as helpers with their group and main group attached, under the shared
        /// read lock.
        /// </summary>
        private sealed class LantavoPageSizeProviderInternal : ILantavoListEntryProvider<LantavoPageSizeHelper>
        {
            #region Fields

            private readonly LantavoPageSizeManager _manager;

            private readonly ReaderWriterLockSlim _readerWriterLock;

            #endregion Fields

            #region Constructor

            public LantavoPageSizeProviderInternal(LantavoPageSizeManager manager, ReaderWriterLockSlim readerWriterLock)
            {
                _manager = manager ?? throw new ArgumentNullException(nameof(manager));

                _readerWriterLock = readerWriterLock ?? throw new ArgumentNullException(nameof(readerWriterLock));
            }

            #endregion Constructor

            #region IPageSizeListProvider Members

            /// <summary>
            /// Gets the active predefined page sizes.
            /// </summary>
            /// <value>
            /// The active predefined page sizes.
            /// </value>
            public ReadOnlyObservableCollection<LantavoPageSizeHelper> ActiveListEntries
            {
                get
                {
                    _readerWriterLock.EnterReadLock();
                    try
                    {
                        // Only active, visible entries are included, copied into a snapshot that
                        // never reflects later edits.
                        return new ReadOnlyObservableCollection<LantavoPageSizeHelper>(new ObservableCollection<LantavoPageSizeHelper>(_manager.PageSizeHelperList.Where(x => x.IsActive && x.IsVisible)));
                    }
                    finally
                    {
                        _readerWriterLock.ExitReadLock();
                    }
                }
            }

            /// <summary>
            /// Finds a page size helper by id.
            /// </summary>
            /// <param name="id">The id.</param>
            /// <returns>
            /// Found page size helper entry, otherwise null.
            /// </returns>
            public LantavoPageSizeHelper FindActiveListEntryById(int id)
            {
                _readerWriterLock.EnterReadLock();
                try
                {
                    return _manager.PageSizeHelperList.FirstOrDefault(x => x.Id == id && x.IsVisible && x.IsActive);
                }
                finally
                {
                    _readerWriterLock.ExitReadLock();
                }
            }

            /// <summary>
            /// Finds a page size helper by id.
            /// </summary>
            /// <param name="id">The id.</param>
            /// <returns>
            /// Found page size helper entry, otherwise null.
            /// </returns>
            public LantavoPageSizeHelper FindAllListEntryById(int id)
            {
                _readerWriterLock.EnterReadLock();
                try
                {
                    // Hidden and inactive entries are included, but a page size whose group or
                    // main group is missing cannot be found here.
                    return _manager.PageSizeHelperList.FirstOrDefault(x => x.Id == id);
                }
                finally
                {
                    _readerWriterLock.ExitReadLock();
                }
            }

            #endregion IPageSizeListProvider Members
        }

        #endregion LantavoPageSizeProviderInternal

        #region Internal types

        /// <summary>
        /// The values are separate bits, so a batch can report several changed lists at once; for
        /// example, a new page size in a new group gives 1 | 2 = 3.
        /// </summary>
        [Flags]
        private enum LantavoUpdateFlagField
        {
            PageSizesChanged = 1,
            PageSizeGroupsChanged = 2,
            PageSizeMainGroupsChanged = 4
        }

        #endregion Internal types
    }
}
