using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Linq;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Loading the lists of <see cref="LantavoSystemUserSubManager{T}"/> and storing single entries.
    /// </summary>
    public abstract partial class LantavoSystemUserSubManager<T>
    {
        /// <summary>
        /// Creates the lists (the user list is read from its file), fills the system list, checks
        /// the lists when asked, and finishes with <see cref="FinalizeInitialization"/>.
        /// </summary>
        /// <param name="doCheckList">Whether the lists are checked after loading.</param>
        public virtual void Initialize(bool doCheckList)
        {
            if (Disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            lock (_syncRoot)
            {
                if (Initialized)
                {
                    throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonAlreadyInitialized, GetType().FullName));
                }

                SystemUserList = new LantavoSystemUserList<T>(_listDirectory, _listFileName, _version, _enforceOneActiveItem, ReaderWriterLock, _userFileEnabled);
                SystemUserList.SystemUserListChanged += SystemUserList_SystemUserListChanged;
                InitSystemList();
                if (doCheckList)
                {
                    SystemUserList.CheckList();
                }
                Initialized = true;
            }

            FinalizeInitialization();
        }

        /// <summary>
        /// Adds an entry without an id (0 or less) to the user list, or updates the stored entry of
        /// its id. The caller holds the write lock.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <returns>Whether a list changed, the position of the entry in the list, and the stored entry.</returns>
        protected (bool, int, T) AddUpdatePresetInternal(T entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException(nameof(entry));
            }

            bool updated = entry.Id <= 0 ? SystemUserList.AddListEntry(entry) : SystemUserList.UpdateListEntry(entry);
            var entries = SystemUserList.InnerList.ToList();
            int position = entries.FindIndex(x => x.Id == entry.Id);
            return (updated, position, position < 0 ? default : entries[position]);
        }
    }
}
