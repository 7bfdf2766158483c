using System;
using System.Threading;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Keeps the page size groups in "page_size_groups.xml": the built-in groups of the page sizes of
    /// <see cref="LantavoPageSizeSubManager"/> (group 1 holds the hidden unknown size) and the
    /// groups users add.
    /// </summary>
    public class LantavoPageSizeGroupSubManager : LantavoPresetSubManager<LantavoPageSizeGroup>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoPageSizeGroupSubManager"/> class.
        /// </summary>
        /// <param name="databaseDirectory">The directory of the list files.</param>
        /// <param name="readerWriterLock">The lock shared with the other page size lists.</param>
        public LantavoPageSizeGroupSubManager(string databaseDirectory, ReaderWriterLockSlim readerWriterLock)
            : base(databaseDirectory, "page_size_groups.xml", false, readerWriterLock, true)
        {
        }

        /// <summary>
        /// Adds the built-in groups.
        /// </summary>
        protected override void InitSystemList()
        {
            if (SystemUserList == null)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", nameof(SystemUserList)));
            }

            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 1, DisplayName = "Unknown", MainGroupId = 1, IsActive = false, IsVisible = false, TagType = LantavoTagType.Invisible });
            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 2, DisplayName = "ISO A", MainGroupId = 2, IsActive = true, TagType = LantavoTagType.System });
            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 3, DisplayName = "ISO B", MainGroupId = 2, IsActive = true, TagType = LantavoTagType.System });
            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 4, DisplayName = "ISO C", MainGroupId = 2, IsActive = true, TagType = LantavoTagType.System });
            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 5, DisplayName = "ISO D", MainGroupId = 2, IsActive = true, TagType = LantavoTagType.System });
            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 6, DisplayName = "ANSI", MainGroupId = 3, IsActive = true, TagType = LantavoTagType.System });
            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 7, DisplayName = "Architectural", MainGroupId = 3, IsActive = true, TagType = LantavoTagType.System });
            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 8, DisplayName = "CHN A", MainGroupId = 4, IsActive = true, TagType = LantavoTagType.System });
            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 9, DisplayName = "JIS A", MainGroupId = 5, IsActive = true, TagType = LantavoTagType.System });
            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 10, DisplayName = "JIS B", MainGroupId = 5, IsActive = true, TagType = LantavoTagType.System });
            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 11, DisplayName = "JIS C", MainGroupId = 5, IsActive = true, TagType = LantavoTagType.System });
            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 12, DisplayName = "MS Forms", MainGroupId = 6, IsActive = true, TagType = LantavoTagType.System });
        }
    }
}
