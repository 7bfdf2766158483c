using De.Lantavo.Common.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Presets guarded by a reader/writer lock that callers share.
    /// </summary>
    public interface ILantavoPresetManager<T> where T : ILantavoListEntry
    {
        /// <summary>
        /// Take the read lock for Presets and the write lock for changes.
        /// </summary>
        ReaderWriterLockSlim ReaderWriterLock { get; }
        /// <summary>
        /// Read-only copy of the current presets.
        /// </summary>
        ReadOnlyCollection<T> Presets { get; }

        /// <summary>
        /// Loads the presets; the overload can also check the list.
        /// </summary>
        void Initialize();

        /// <summary>
        /// When doCheckList is true, the loaded list is also checked.
        /// </summary>
        void Initialize(bool doCheckList);

        /// <summary>
        /// Adds or updates the multiple presets to the server.
        /// </summary>
        /// <param name="entries">The entries.</param>
        /// <remarks>After this operation the preset changed event is fired.</remarks>
        IEnumerable<(string name, int index, bool successful)> AddUpdatePresets(IEnumerable<T> entries);
    }
}
