/*
 * Holds the main groups of the page size groups, seeded by InitSystemList with six built-in
 * entries, and serves lookups to callers. ActiveListEntries filters the full list down to entries
 * that are both visible and active. FindActiveListEntryById searches that filtered set, while
 * FindAllListEntryById searches the full list. The reader-writer lock from the constructor is only
 * passed to the base class.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Keeps the main groups of the page size groups in "page_size_main_groups.xml" and offers them
    /// to the clients.
    /// </summary>
    public class LantavoPageSizeMainGroupSubManager : LantavoPresetSubManager<LantavoPageSizeMainGroup>, ILantavoListEntryProvider<LantavoPageSizeMainGroup>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoPageSizeMainGroupSubManager"/> class.
        /// </summary>
        /// <param name="databaseDirectory">The directory of the list files.</param>
        /// <param name="readerWriterLock">The lock shared with the other page size lists.</param>
        public LantavoPageSizeMainGroupSubManager(string databaseDirectory, ReaderWriterLockSlim readerWriterLock)
            : base(databaseDirectory, "page_size_main_groups.xml", false, readerWriterLock, true)
        {
        }

        /// <inheritdoc />
        public ReadOnlyObservableCollection<LantavoPageSizeMainGroup> ActiveListEntries
        {
            get
            {
                // Each get copies the matching entries into a new collection, so the result does
                // not follow later additions or removals. A null ListOfEntries gives an empty
                // collection.
                return new ReadOnlyObservableCollection<LantavoPageSizeMainGroup>(
                    new ObservableCollection<LantavoPageSizeMainGroup>((ListOfEntries ?? Enumerable.Empty<LantavoPageSizeMainGroup>()).Where(x => x.IsVisible && x.IsActive)));
            }
        }

        /// <inheritdoc />
        public LantavoPageSizeMainGroup FindActiveListEntryById(int id)
        {
            // Builds a whole new filtered collection on every call, and returns null for an id
            // that is missing, inactive or hidden. For example, id 1 gives null.
            return ActiveListEntries.FirstOrDefault(x => x.Id == id);
        }

        /// <inheritdoc />
        public LantavoPageSizeMainGroup FindAllListEntryById(int id)
        {
            // Also finds hidden and inactive entries, so id 1 returns "Unknown". It gives null
            // when ListOfEntries is null or no id matches.
            return ListOfEntries?.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Adds the built-in main groups.
        /// </summary>
        protected override void InitSystemList()
        {
            // SystemUserList has to exist before the built-in entries can be added.
            if (SystemUserList == null)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", nameof(SystemUserList)));
            }

            // The page size groups point at these Ids through MainGroupId 1 to 6, so the Ids must
            // stay as they are.
            SystemUserList.AddListEntry(new LantavoPageSizeMainGroup { Id = 1, DisplayName = "Unknown", IsActive = false, IsVisible = false, TagType = LantavoTagType.Invisible });
            SystemUserList.AddListEntry(new LantavoPageSizeMainGroup { Id = 2, DisplayName = "ISO", IsActive = true, TagType = LantavoTagType.System });
            SystemUserList.AddListEntry(new LantavoPageSizeMainGroup { Id = 3, DisplayName = "US", IsActive = true, TagType = LantavoTagType.System });
            SystemUserList.AddListEntry(new LantavoPageSizeMainGroup { Id = 4, DisplayName = "CHN", IsActive = true, TagType = LantavoTagType.System });
            SystemUserList.AddListEntry(new LantavoPageSizeMainGroup { Id = 5, DisplayName = "JIS", IsActive = true, TagType = LantavoTagType.System });
            SystemUserList.AddListEntry(new LantavoPageSizeMainGroup { Id = 6, DisplayName = "MS Forms", IsActive = true, TagType = LantavoTagType.System });
        }
    }
}
