/*
 * Adds eleven fixed US page-size presets to the shared system list: five ANSI sizes, E down to A,
 * then six Architectural sizes, E down to A. Each preset is built in full and passed to
 * SystemUserList.AddListEntry, marked active and tagged as a system entry. Within each series the
 * sizes go from largest to smallest. Every size is portrait, with width less than height, and
 * stores the inch figures from its display name times 25.4.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

#pragma warning disable CA1305

namespace De.Lantavo.Server
{
    public partial class LantavoPageSizeSubManager : LantavoPresetSubManager<LantavoPageSize>
    {
        /// <summary>
        /// Ids 30 to 40 are used here in order with no gaps. GroupId 6 marks the ANSI series and 7
        /// the Architectural series, so entries in the same series share a group value.
        /// </summary>
        private void InitSystemListUS()
        {
            // For example, 34 in × 25.4 = 863.6 and 44 in × 25.4 = 1117.6, which gives this
            // sheet's width and height. ANSI short names take the prefix E.
            SystemUserList.AddListEntry(new LantavoPageSize
            {
                Id = 30,
                DisplayName = "ANSI E 34x44",
                Width = 863.6,
                Height = 1117.6,
                GroupId = 6,
                IsActive = true,
                TagType = LantavoTagType.System,
                ShortName = "EE",
            });
            SystemUserList.AddListEntry(new LantavoPageSize
            {
                Id = 31,
                DisplayName = "ANSI D 22x34",
                Width = 558.8,
                Height = 863.6,
                GroupId = 6,
                IsActive = true,
                TagType = LantavoTagType.System,
                ShortName = "ED",
            });
            SystemUserList.AddListEntry(new LantavoPageSize
            {
                Id = 32,
                DisplayName = "ANSI C 17x22",
                Width = 431.8,
                Height = 558.8,
                GroupId = 6,
                IsActive = true,
                TagType = LantavoTagType.System,
                ShortName = "EC",
            });
            // ANSI B is exactly twice ANSI A. Its width of 279.4 equals A's height, and its height
            // of 431.8 is A's width of 215.9 doubled.
            SystemUserList.AddListEntry(new LantavoPageSize
            {
                Id = 33,
                DisplayName = "ANSI B 11x17",
                Width = 279.4,
                Height = 431.8,
                GroupId = 6,
                IsActive = true,
                TagType = LantavoTagType.System,
                ShortName = "EB",
            });
            // 8.5 in × 25.4 = 215.9 and 11 in × 25.4 = 279.4.
            SystemUserList.AddListEntry(new LantavoPageSize
            {
                Id = 34,
                DisplayName = "ANSI A 8.5x11",
                Width = 215.9,
                Height = 279.4,
                GroupId = 6,
                IsActive = true,
                TagType = LantavoTagType.System,
                ShortName = "EA",
            });
            // The Architectural series starts here under GroupId 7, with the short-name prefix A.
            // 36 × 48 inches gives 914.4 by 1219.2.
            SystemUserList.AddListEntry(new LantavoPageSize
            {
                Id = 35,
                DisplayName = "Arch. E 36x48",
                Width = 914.4,
                Height = 1219.2,
                GroupId = 7,
                IsActive = true,
                TagType = LantavoTagType.System,
                ShortName = "AE",
            });
            // E1 falls between E and D in size. Its short name has a digit, so not every ShortName
            // here is two characters long.
            SystemUserList.AddListEntry(new LantavoPageSize
            {
                Id = 36,
                DisplayName = "Arch. E1 30x42",
                Width = 762.0,
                Height = 1066.8,
                GroupId = 7,
                IsActive = true,
                TagType = LantavoTagType.System,
                ShortName = "AE1",
            });
            SystemUserList.AddListEntry(new LantavoPageSize
            {
                Id = 37,
                DisplayName = "Arch. D 24x36",
                Width = 609.6,
                Height = 914.4,
                GroupId = 7,
                IsActive = true,
                TagType = LantavoTagType.System,
                ShortName = "AD",
            });
            SystemUserList.AddListEntry(new LantavoPageSize
            {
                Id = 38,
                DisplayName = "Arch. C 18x24",
                Width = 457.2,
                Height = 609.6,
                GroupId = 7,
                IsActive = true,
                TagType = LantavoTagType.System,
                ShortName = "AC",
            });
            SystemUserList.AddListEntry(new LantavoPageSize
            {
                Id = 39,
                DisplayName = "Arch. B 12x18",
                Width = 304.8,
                Height = 457.2,
                GroupId = 7,
                IsActive = true,
                TagType = LantavoTagType.System,
                ShortName = "AB",
            });
            // This is the smallest preset and the last one added. Its height of 304.8 is Arch. B's
            // width, so it is Arch. B halved across its long side.
            SystemUserList.AddListEntry(new LantavoPageSize
            {
                Id = 40,
                DisplayName = "Arch. A 9x12",
                Width = 228.6,
                Height = 304.8,
                GroupId = 7,
                IsActive = true,
                TagType = LantavoTagType.System,
                ShortName = "AA",
            });

        }

    }
}
