/*
 * Manages a generic list of preset entries: adds or updates them under a write lock, tells every
 * client session about changes, and answers read-locked lookups on the list held by the base
 * sub-manager. The add/update paths first check that the manager is not disposed and is
 * initialized, then call AddUpdatePresetInternal while holding the write lock. Only after
 * releasing the lock do they raise OnEntriesChanged and send Changes through the session manager.
 * Lookups read SystemUserList.InnerList under the read lock, filtering to visible and active
 * entries where the method requires it. Subclasses can override CheckPresetActivation to report
 * further changes at the end of a batch.
 */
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
    /// Helper class for managing <see cref="T"/> entries, which are visible to all <see cref="LantavoUser"/> independent of its Owner.
    /// </summary>
    public abstract class LantavoPresetManager<T> : LantavoPresetSubManager<T>, ILantavoListEntryProvider<T>, ILantavoPresetManager<T> where T : ILantavoListEntry
    {
        /// <summary>
        /// Change that should be send to <see cref="ILantavoSessionManager"/> when the list is changed
        /// </summary>
        protected LantavoChanges Changes { get; }

        /// <summary>
        /// <see cref="ILantavoSessionManager"/> referenced by this manager
        /// </summary>
        protected ILantavoSessionManager SessionManager { get; }

        /// <summary>
        /// Stays null when the instance is built through the directory-taking constructor; only the
        /// constructor that takes a setting manager assigns it.
        /// </summary>
        protected ILantavoSettingManager SettingManager { get; }

        #region Construction, Initialization and Disposal

        /// <summary>
        /// Creates a new instance of <see cref="LantavoPresetManager{t}"/>
        /// </summary>
        /// <inheritdoc/>
        protected LantavoPresetManager(LantavoChanges changes, string listDirectory, string listFileName,
                                   ILantavoSessionManager sessionManager, bool enforceOneActiveItem, ReaderWriterLockSlim readerWriterLock, bool userFileEnabled)
                                   : base(listDirectory, listFileName, enforceOneActiveItem, readerWriterLock, userFileEnabled)
        {
            // Unlike sessionManager, changes is stored without a null check.
            Changes = changes;
            SessionManager = sessionManager ?? throw new ArgumentNullException(nameof(sessionManager));
            // The settingManager constructor chains here and then overwrites this null after this
            // body has run.
            SettingManager = null;
        }

        /// <summary>
        /// The null-conditional passes a null directory down instead of throwing
        /// NullReferenceException here, so the ArgumentNullException for settingManager is raised
        /// only in the body, after the chained constructors have run.
        /// </summary>
        protected LantavoPresetManager(LantavoChanges changes, string listFileName,
                                   ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager, bool enforceOneActiveItem = false, ReaderWriterLockSlim readerWriterLock = null, bool userFileEnabled = true)
                                   : this(changes, settingManager?.ServerSetting.DatabaseDirectory, listFileName,
                                       sessionManager, enforceOneActiveItem, readerWriterLock, userFileEnabled)
        {
            SettingManager = settingManager ?? throw new ArgumentNullException(nameof(settingManager));
        }

        #endregion

        #region Presets
        /// <inheritdoc/>
        public virtual IEnumerable<(string name, int index, bool successful)> AddUpdatePresets(IEnumerable<T> entries)
        {
            if (Disposed) throw new ObjectDisposedException(GetType().FullName);
            if (!Initialized) throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));

            // A null sequence returns null without taking the lock or notifying anyone.
            if (entries != null)
            {
                var info = new List<(string, int, bool)>();
                var activationSettingsChanged = false;

                ReaderWriterLock.EnterWriteLock();

                try
                {
                    foreach (var t in entries)
                    {
                        // The first tuple item is the updated flag. For two entries where only the
                        // first is updated, info becomes [(T, p1, true), (T, p2, false)], and a
                        // notification follows.
                        var (updated, position, _) = AddUpdatePresetInternal(t);
                        // The recorded name is the type name of T, not a per-entry name.
                        info.Add((typeof(T).Name, position, updated));

                        // Once any entry reports an update, the flag stays true for the rest of
                        // the batch.
                        activationSettingsChanged = activationSettingsChanged || updated;
                    }

                    // Runs once per non-null batch, after all entries are processed and still
                    // under the write lock, even when no entry changed.
                    activationSettingsChanged |= CheckPresetActivation();
                }
                finally
                {
                    ReaderWriterLock.ExitWriteLock();
                }

                // Notification happens after the write lock is released, so OnEntriesChanged
                // handlers and the session manager do not run while the lock is held.
                if (activationSettingsChanged)
                {
                    OnEntriesChanged();
                    SessionManager.AddChangeInfoToAllClients(Changes);
                }

                // The list holds one tuple per input entry, in input order.
                return info;
            }

            return null;
        }

        /// <inheritdoc/>
        public virtual T AddUpdatePreset(T preset)
        {
            if (Disposed) throw new ObjectDisposedException(GetType().FullName);
            if (!Initialized) throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));

            (bool, int, T) result;

            if (preset != null)
            {
                ReaderWriterLock.EnterWriteLock();

                try
                {
                    result = AddUpdatePresetInternal(preset);
                }
                finally
                {
                    ReaderWriterLock.ExitWriteLock();
                }
            }
            else
            {
                // For a null preset, Item3 is default, so the method returns default without
                // notifying.
                result = default;
            }

            // When no entry comes back, the updated flag is ignored and nothing is broadcast.
            if (result.Item3 != null)
            {
                if (result.Item1)
                {
                    OnEntriesChanged();
                    SessionManager.AddChangeInfoToAllClients(Changes);
                }

                return result.Item3;
            }
            
            return default;
        }

        /// <inheritdoc/>
        public ReadOnlyCollection<T> Presets => Disposed || !Initialized ? default : ListOfEntries;

        /// <inheritdoc/>
        public ReadOnlyObservableCollection<T> ActiveListEntries
        {
            get
            {
                // Returns default instead of throwing when the manager is disposed or not
                // initialized, unlike the find methods.
                if (Disposed || !Initialized) return default;

                ReaderWriterLock.EnterReadLock();

                try
                {
                    // The ObservableCollection constructor copies the filtered entries, so the
                    // result is a snapshot taken under the read lock and does not follow later
                    // list changes.
                    return new ReadOnlyObservableCollection<T>(
                        new ObservableCollection<T>(
                            SystemUserList.InnerList.Where(x => x.IsVisible && x.IsActive)));
                }
                finally
                {
                    ReaderWriterLock.ExitReadLock();
                }
            }
        }

        /// <inheritdoc/>
        public T FindActiveListEntryById(int id)
        {
            if (Disposed) throw new ObjectDisposedException(GetType().FullName);
            if (!Initialized) throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));

            ReaderWriterLock.EnterReadLock();

            try
            {
                // Matches only entries that are both visible and active, and returns the first one
                // with the given DataContextId, or default if none matches.
                return SystemUserList.InnerList.Where(x => x.IsVisible && x.IsActive).FirstOrDefault(s => s.DataContextId == id);
            }
            finally
            {
                ReaderWriterLock.ExitReadLock();
            }
        }

        /// <inheritdoc/>
        public T FindAllListEntryById(int id)
        {
            if (Disposed) throw new ObjectDisposedException(GetType().FullName);
            if (!Initialized) throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));

            ReaderWriterLock.EnterReadLock();

            try
            {
                // Has no visibility or activity filter, so hidden and inactive entries are found
                // as well.
                return SystemUserList.InnerList.FirstOrDefault(s => s.DataContextId == id);
            }
            finally
            {
                ReaderWriterLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Override to implement higher level behavior; E.g.: when new preset conditions are met,
        /// that are not handle by the boolean IsActive.
        /// </summary>
        protected virtual bool CheckPresetActivation() { return false; }

        #endregion Presets
    }
}
