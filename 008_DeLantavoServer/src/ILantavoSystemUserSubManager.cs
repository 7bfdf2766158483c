using System;
using System.Collections.ObjectModel;
using System.Threading;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Manages the system and user list of one kind of entries.
    /// </summary>
    /// <typeparam name="T">The type of the entries.</typeparam>
    public interface ILantavoSystemUserSubManager<T>
        where T : ILantavoListEntry
    {
        /// <summary>Gets the lock of the lists.</summary>
        ReaderWriterLockSlim ReaderWriterLock { get; }

        /// <summary>Gets whether the lists are loaded.</summary>
        bool Initialized { get; }

        /// <summary>Gets the entries; null before the lists are loaded.</summary>
        ReadOnlyCollection<T> ListOfEntries { get; }

        /// <summary>Occurs when the entries changed.</summary>
        event EventHandler<EventArgs> EntriesChanged;

        /// <summary>Loads the lists and checks them.</summary>
        void Initialize();

        /// <summary>Loads the lists.</summary>
        /// <param name="doCheckList">Whether the loaded lists are checked.</param>
        void Initialize(bool doCheckList);

        /// <summary>Adds an entry.</summary>
        /// <param name="entry">The entry.</param>
        bool AddEntry(T entry);

        /// <summary>Updates an entry.</summary>
        /// <param name="entry">The entry.</param>
        bool UpdateEntry(T entry);
    }
}
