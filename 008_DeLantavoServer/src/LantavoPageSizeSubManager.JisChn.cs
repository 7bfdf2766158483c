/*
 * Seeds the system-tagged JIS and CHN page-size presets into SystemUserList, one entry per size,
 * through two private methods of this partial class. Each entry has a fixed Id, a display name
 * that repeats its width and height, a GroupId for its series, an active flag and a short name
 * made of the series letters and size number. The CHN entries take Ids 41 to 45 and the JIS
 * entries 46 to 60, so together they fill 41 to 60 with no gaps or overlaps. Neither method is
 * called here, so the caller decides when and in which order they run.
 */
using De.Lantavo.Common.Model;

namespace De.Lantavo.Server
{
    public partial class LantavoPageSizeSubManager : LantavoPresetSubManager<LantavoPageSize>
    {
        /// <summary>
        /// Puts each JIS series in its own group: A in 9, B in 10 and C in 11. Within a series,
        /// each smaller size takes the previous size's width as its height. For example, A0
        /// 841x1189 is followed by A1 594x841. A new size must keep its Width and Height equal to
        /// the numbers in its DisplayName.
        /// </summary>
        private void InitSystemListJIS()
        {
            // Every A-series entry starts with IsActive false.
            SystemUserList.AddListEntry(new LantavoPageSize { Id = 46, DisplayName = "JIS A0 841x1189", Width = 841, Height = 1189, GroupId = 9, IsActive = false, TagType = Common.LantavoTagType.System, ShortName = "JA0" });
            SystemUserList.AddListEntry(new LantavoPageSize { Id = 47, DisplayName = "JIS A1 594x841", Width = 594, Height = 841, GroupId = 9, IsActive = false, TagType = Common.LantavoTagType.System, ShortName = "JA1" });
            SystemUserList.AddListEntry(new LantavoPageSize { Id = 48, DisplayName = "JIS A2 420x594", Width = 420, Height = 594, GroupId = 9, IsActive = false, TagType = Common.LantavoTagType.System, ShortName = "JA2" });
            SystemUserList.AddListEntry(new LantavoPageSize { Id = 49, DisplayName = "JIS A3 297x420", Width = 297, Height = 420, GroupId = 9, IsActive = false, TagType = Common.LantavoTagType.System, ShortName = "JA3" });
            SystemUserList.AddListEntry(new LantavoPageSize { Id = 50, DisplayName = "JIS A4 210x297", Width = 210, Height = 297, GroupId = 9, IsActive = false, TagType = Common.LantavoTagType.System, ShortName = "JA4" });
            // In group 10 only B0 starts inactive, and B1 to B4 start active. This differs from
            // the A and C series, where every entry starts inactive.
            SystemUserList.AddListEntry(new LantavoPageSize { Id = 51, DisplayName = "JIS B0 1030x1456", Width = 1030, Height = 1456, GroupId = 10, IsActive = false, TagType = Common.LantavoTagType.System, ShortName = "JB0" });
            SystemUserList.AddListEntry(new LantavoPageSize { Id = 52, DisplayName = "JIS B1 728x1030", Width = 728, Height = 1030, GroupId = 10, IsActive = true, TagType = Common.LantavoTagType.System, ShortName = "JB1" });
            SystemUserList.AddListEntry(new LantavoPageSize { Id = 53, DisplayName = "JIS B2 515x728", Width = 515, Height = 728, GroupId = 10, IsActive = true, TagType = Common.LantavoTagType.System, ShortName = "JB2" });
            SystemUserList.AddListEntry(new LantavoPageSize { Id = 54, DisplayName = "JIS B3 364x515", Width = 364, Height = 515, GroupId = 10, IsActive = true, TagType = Common.LantavoTagType.System, ShortName = "JB3" });
            SystemUserList.AddListEntry(new LantavoPageSize { Id = 55, DisplayName = "JIS B4 257x364", Width = 257, Height = 364, GroupId = 10, IsActive = true, TagType = Common.LantavoTagType.System, ShortName = "JB4" });
            // The C series follows the same width-to-height chain, for example C0 917x1297
            // followed by C1 648x917, and all its entries start inactive.
            SystemUserList.AddListEntry(new LantavoPageSize { Id = 56, DisplayName = "JIS C0 917x1297", Width = 917, Height = 1297, GroupId = 11, IsActive = false, TagType = Common.LantavoTagType.System, ShortName = "JC0" });
            SystemUserList.AddListEntry(new LantavoPageSize { Id = 57, DisplayName = "JIS C1 648x917", Width = 648, Height = 917, GroupId = 11, IsActive = false, TagType = Common.LantavoTagType.System, ShortName = "JC1" });
            SystemUserList.AddListEntry(new LantavoPageSize { Id = 58, DisplayName = "JIS C2 458x648", Width = 458, Height = 648, GroupId = 11, IsActive = false, TagType = Common.LantavoTagType.System, ShortName = "JC2" });
            SystemUserList.AddListEntry(new LantavoPageSize { Id = 59, DisplayName = "JIS C3 324x458", Width = 324, Height = 458, GroupId = 11, IsActive = false, TagType = Common.LantavoTagType.System, ShortName = "JC3" });
            SystemUserList.AddListEntry(new LantavoPageSize { Id = 60, DisplayName = "JIS C4 229x324", Width = 229, Height = 324, GroupId = 11, IsActive = false, TagType = Common.LantavoTagType.System, ShortName = "JC4" });
        }

        private void InitSystemListCHN()
        {
            // All five CHN sizes share group 8 and start active, and their short names start with
            // C. Their Ids 41 to 45 sit just below the JIS range, so a new Id in either method
            // must not reuse one from the other. The sizes follow the same chain, for example A2
            // 440x620 followed by A3 310x440.
            SystemUserList.AddListEntry(new LantavoPageSize { Id = 41, DisplayName = "CHN A0 880x1230", Width = 880, Height = 1230, GroupId = 8, IsActive = true, TagType = Common.LantavoTagType.System, ShortName = "CA0" });
            SystemUserList.AddListEntry(new LantavoPageSize { Id = 42, DisplayName = "CHN A1 620x880", Width = 620, Height = 880, GroupId = 8, IsActive = true, TagType = Common.LantavoTagType.System, ShortName = "CA1" });
            SystemUserList.AddListEntry(new LantavoPageSize { Id = 43, DisplayName = "CHN A2 440x620", Width = 440, Height = 620, GroupId = 8, IsActive = true, TagType = Common.LantavoTagType.System, ShortName = "CA2" });
            SystemUserList.AddListEntry(new LantavoPageSize { Id = 44, DisplayName = "CHN A3 310x440", Width = 310, Height = 440, GroupId = 8, IsActive = true, TagType = Common.LantavoTagType.System, ShortName = "CA3" });
            SystemUserList.AddListEntry(new LantavoPageSize { Id = 45, DisplayName = "CHN A4 220x310", Width = 220, Height = 310, GroupId = 8, IsActive = true, TagType = Common.LantavoTagType.System, ShortName = "CA4" });
        }
    }
}
