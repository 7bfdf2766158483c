/*
 * Fills SystemUserList with 28 built-in page sizes from the ISO A, B, C and D series, using one
 * AddListEntry call per size. Every entry carries TagType SystemBuildIn, a fixed Id, a GroupId for
 * its series, an IsActive flag and a ShortName. Its Width and Height repeat the numbers in its
 * DisplayName. Entries are added in ascending Id order, series by series, and within each series
 * from size 0 down to size 6. The method is one piece of the partial class
 * LantavoPageSizeSubManager, which derives from LantavoPresetSubManager<LantavoPageSize>, and it
 * writes into the SystemUserList that class can reach.
 */
using System.Collections.Concurrent;
using System.Xml.Serialization;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Server
{
    public partial class LantavoPageSizeSubManager:LantavoPresetSubManager<LantavoPageSize>
    {
        /// <summary>
        /// Builds every entry from literals, with no input and no checks, creating a new
        /// LantavoPageSize object per call. Ids here run from 2 to 29 with no gaps or repeats, so a
        /// size added to this method should take an Id that does not collide with them.
        /// </summary>
        void InitSystemListISO()
        {

            // The A series uses GroupId 2. Each later size is the previous one halved across its
            // long side: the new Width is the old Height divided by two with any half dropped, and
            // the new Height is the old Width. For example, A0 841x1189 gives A1 as 1189/2 = 594
            // by 841, and A1 gives A2 as 841/2 = 420 by 594.
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 2, DisplayName = "ISO A0 841x1189", GroupId = 2, IsActive = true,TagType=LantavoTagType.SystemBuildIn, ShortName = "A0", Width = 841, Height = 1189 });
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 3, DisplayName = "ISO A1 594x841", GroupId = 2, IsActive = true, TagType=LantavoTagType.SystemBuildIn, ShortName = "A1", Width = 594, Height = 841 });
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 4, DisplayName = "ISO A2 420x594", GroupId = 2, IsActive = true, TagType=LantavoTagType.SystemBuildIn, ShortName = "A2", Width = 420, Height = 594 });
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 5, DisplayName = "ISO A3 297x420", GroupId = 2, IsActive = true, TagType=LantavoTagType.SystemBuildIn, ShortName = "A3", Width = 297, Height = 420 });
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 6, DisplayName = "ISO A4 210x297", GroupId = 2, IsActive = true, TagType=LantavoTagType.SystemBuildIn, ShortName = "A4", Width = 210, Height = 297 });
            // A5 and A6 are the only A sizes with IsActive false; A0 through A4 are active.
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 7, DisplayName = "ISO A5 148x210", GroupId = 2, IsActive = false, TagType=LantavoTagType.SystemBuildIn, ShortName = "A5", Width = 148, Height = 210 });
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 8, DisplayName = "ISO A6 105x148", GroupId = 2, IsActive = false, TagType=LantavoTagType.SystemBuildIn, ShortName = "A6", Width = 105, Height = 148 });

            // The B series uses GroupId 3 and follows the same halving rule, so B0 1000x1414 gives
            // B1 707x1000 because 1414/2 = 707. Only B1 and B2 are active.
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 9, DisplayName = "ISO B0 1000x1414", GroupId = 3, IsActive = false, TagType = LantavoTagType.SystemBuildIn, ShortName = "B0", Width = 1000, Height = 1414 });
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 10, DisplayName = "ISO B1 707x1000", GroupId = 3, IsActive = true, TagType = LantavoTagType.SystemBuildIn, ShortName = "B1", Width = 707, Height = 1000 });
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 11, DisplayName = "ISO B2 500x707", GroupId = 3, IsActive = true, TagType = LantavoTagType.SystemBuildIn, ShortName = "B2", Width = 500, Height = 707 });
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 12, DisplayName = "ISO B3 353x500", GroupId = 3, IsActive = false, TagType = LantavoTagType.SystemBuildIn, ShortName = "B3", Width = 353, Height = 500 });
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 13, DisplayName = "ISO B4 250x353", GroupId = 3, IsActive = false, TagType = LantavoTagType.SystemBuildIn, ShortName = "B4", Width = 250, Height = 353 });
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 14, DisplayName = "ISO B5 176x250", GroupId = 3, IsActive = false, TagType = LantavoTagType.SystemBuildIn, ShortName = "B5", Width = 176, Height = 250 });
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 15, DisplayName = "ISO B6 125x176", GroupId = 3, IsActive = false, TagType = LantavoTagType.SystemBuildIn, ShortName = "B6", Width = 125, Height = 176 });

            // The C series uses GroupId 4, and every C entry is inactive. The halving rule still
            // holds, so C0's height 1297 halves to 648 for C1's width.
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 16, DisplayName = "ISO C0 917x1297", GroupId = 4, IsActive = false, TagType = LantavoTagType.SystemBuildIn, ShortName = "C0", Width = 917, Height = 1297 });
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 17, DisplayName = "ISO C1 648x917", GroupId = 4, IsActive = false, TagType = LantavoTagType.SystemBuildIn, ShortName = "C1", Width = 648, Height = 917 });
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 18, DisplayName = "ISO C2 458x648", GroupId = 4, IsActive = false, TagType = LantavoTagType.SystemBuildIn, ShortName = "C2", Width = 458, Height = 648 });
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 19, DisplayName = "ISO C3 324x458", GroupId = 4, IsActive = false, TagType = LantavoTagType.SystemBuildIn, ShortName = "C3", Width = 324, Height = 458 });
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 20, DisplayName = "ISO C4 229x324", GroupId = 4, IsActive = false, TagType = LantavoTagType.SystemBuildIn, ShortName = "C4", Width = 229, Height = 324 });
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 21, DisplayName = "ISO C5 162x229", GroupId = 4, IsActive = false, TagType = LantavoTagType.SystemBuildIn, ShortName = "C5", Width = 162, Height = 229 });
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 22, DisplayName = "ISO C6 114x162", GroupId = 4, IsActive = false, TagType = LantavoTagType.SystemBuildIn, ShortName = "C6", Width = 114, Height = 162 });

            // The D series uses GroupId 5 and is entirely inactive. Dropping the half matters
            // here: D1 545x771 gives D2 a width of 771/2 = 385.5, stored as 385.
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 23, DisplayName = "ISO D0 771x1091", GroupId = 5, IsActive = false, TagType = LantavoTagType.SystemBuildIn, ShortName = "D0", Width = 771, Height = 1091 });
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 24, DisplayName = "ISO D1 545x771", GroupId = 5, IsActive = false, TagType = LantavoTagType.SystemBuildIn, ShortName = "D1", Width = 545, Height = 771 });
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 25, DisplayName = "ISO D2 385x545", GroupId = 5, IsActive = false, TagType = LantavoTagType.SystemBuildIn, ShortName = "D2", Width = 385, Height = 545 });
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 26, DisplayName = "ISO D3 272x385", GroupId = 5, IsActive = false, TagType = LantavoTagType.SystemBuildIn, ShortName = "D3", Width = 272, Height = 385 });
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 27, DisplayName = "ISO D4 192x272", GroupId = 5, IsActive = false, TagType = LantavoTagType.SystemBuildIn, ShortName = "D4", Width = 192, Height = 272 });
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 28, DisplayName = "ISO D5 136x192", GroupId = 5, IsActive = false, TagType = LantavoTagType.SystemBuildIn, ShortName = "D5", Width = 136, Height = 192 });
            // D6 closes the list at Id 29, and its width of 96 is D5's height of 192 halved
            // exactly.
            SystemUserList.AddListEntry(new LantavoPageSize() { Id = 29, DisplayName = "ISO D6 96x136", GroupId = 5, IsActive = false, TagType = LantavoTagType.SystemBuildIn, ShortName = "D6", Width = 96, Height = 136 });
        }
    }
}
