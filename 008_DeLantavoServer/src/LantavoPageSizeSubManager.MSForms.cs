/*
 * Fills the page-size preset list with a fixed catalogue of named paper, sheet and envelope
 * formats, one AddListEntry call per format. This partial half of the class holds only the private
 * method that does the filling. It reads no input and returns nothing, and its sole effect is on
 * SystemUserList. Each call builds a fresh LantavoPageSize through an object initializer, so every
 * property shown is assigned after the default constructor runs. Entries are added strictly in
 * source order, so the Nth call, counting from zero, carries Id 61 + N.
 */
namespace De.Lantavo.Server {
    public partial class LantavoPageSizeSubManager : LantavoPresetSubManager<De.Lantavo.Common.Model.LantavoPageSize> {
        /// <summary>
        /// Adds the fixed page formats to SystemUserList, with ids 61 through 178 in ascending
        /// order and no gaps. Every entry has GroupId 12, starts with IsActive false and is tagged
        /// LantavoTagType.System. Widths and heights are millimetres held as doubles, with width first
        /// and height second. Calling the method a second time passes the same ids to AddListEntry
        /// again, and this method does nothing to guard against that.
        /// </summary>
        private void InitSystemListMSForms() {
            // Letter's 215.9 by 279.4 is 8.5 × 25.4 by 11 × 25.4. Many North American entries
            // below are inch sizes multiplied by 25.4 mm per inch. The entries at ids 62 and 78
            // hold exactly these two values as well, so a lookup by Width and Height alone cannot
            // tell the three apart; it needs the Id or the DisplayName.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 61, DisplayName = "Letter",           Width = 215.9,  Height = 279.4,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Letter Small repeats Letter's dimensions exactly, so only Id 62 and its DisplayName
            // distinguish it.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 62, DisplayName = "Letter Small",     Width = 215.9,  Height = 279.4,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Tabloid is 11 by 17 inches (279.4 = 11 × 25.4, 431.8 = 17 × 25.4). The same pair
            // appears again at id 77 under the name 11×17.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 63, DisplayName = "Tabloid",          Width = 279.4,  Height = 431.8,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Ledger holds Tabloid's two values swapped, 431.8 wide by 279.4 high. Among ids 61
            // through 78 it is the only entry whose width exceeds its height.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 64, DisplayName = "Ledger",           Width = 431.8,  Height = 279.4,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 65, DisplayName = "Legal",            Width = 215.9,  Height = 355.6,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 66, DisplayName = "Statement",        Width = 139.7,  Height = 215.9,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Executive's fractional values come from inch arithmetic: 184.15 = 7.25 × 25.4 and
            // 266.7 = 10.5 × 25.4. A double cannot hold most such decimals exactly, so code
            // comparing sizes should reuse these same literals or allow a tolerance.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 67, DisplayName = "Executive",        Width = 184.15, Height = 266.7,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Whole-millimetre formats start here, and integer literals such as 297 and 420
            // convert implicitly to double. A3 Transverse at id 127 stores the same 297 by 420,
            // while A3 Rotated at id 136 swaps it to 420 by 297.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 68, DisplayName = "A3",               Width = 297,    Height = 420,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // A4 is the ninth call, so its Id is 61 + 8 = 69. A4 Small at 70 and A4 Transverse at
            // 115 carry the identical 210 by 297, while A4 Rotated at 137 is 297 by 210.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 69, DisplayName = "A4",               Width = 210,    Height = 297,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 70, DisplayName = "A4 Small",         Width = 210,    Height = 297,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 71, DisplayName = "A5",               Width = 148,    Height = 210,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // B4 (JIS) at 257 by 364 differs from B4 (ISO) at id 102, which is 250 by 353. The two
            // names share a prefix but not a size, so matching on a DisplayName prefix would merge
            // two distinct formats.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 72, DisplayName = "B4 (JIS)",         Width = 257,    Height = 364,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 73, DisplayName = "B5 (JIS)",         Width = 182,    Height = 257,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Folio's 215.9 by 330.2 (8.5 by 13 inches, since 13 × 25.4 = 330.2) reappears exactly
            // as German Legal Fanfold at id 101.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 74, DisplayName = "Folio",            Width = 215.9,  Height = 330.2,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Quarto uses whole millimetres, 215 by 275. That makes it 0.9 mm narrower than
            // Letter's 215.9 and 4.4 mm shorter than its 279.4.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 75, DisplayName = "Quarto",           Width = 215,    Height = 275,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // 10×14 is 254 = 10 × 25.4 by 355.6 = 14 × 25.4. The × in this and the other numeric
            // names is the Unicode multiplication sign, not the letter x, which matters to any
            // code that searches or parses DisplayName.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 76, DisplayName = "10×14",            Width = 254,    Height = 355.6,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 77, DisplayName = "11×17",            Width = 279.4,  Height = 431.8,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 78, DisplayName = "Note",             Width = 215.9,  Height = 279.4,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Envelope #9 is 98.425 = 3.875 × 25.4 by 225.425 = 8.875 × 25.4. The same 98.425
            // width recurs for Envelope Monarch at id 97.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 79, DisplayName = "Envelope #9",      Width = 98.425, Height = 225.425,GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Envelope #10 is 104.775 = 4.125 × 25.4 by 241.3 = 9.5 × 25.4; like the other
            // numbered envelopes, it is stored taller than wide.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 80, DisplayName = "Envelope #10",     Width = 104.775,Height = 241.3,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 81, DisplayName = "Envelope #11",     Width = 114.3,  Height = 263.525,GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 82, DisplayName = "Envelope #12",     Width = 120.65, Height = 279.4,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 83, DisplayName = "Envelope #14",     Width = 127,    Height = 292.1,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Each sheet from C to E doubles the previous sheet's shorter side. C is 431.8 by
            // 558.8. D's width 558.8 equals C's height, and D's height 863.6 is 2 × 431.8. E then
            // gives 863.6 by 1117.6, and that height of 1117.6 is the largest value in the list.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 84, DisplayName = "C size sheet",     Width = 431.8,  Height = 558.8,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 85, DisplayName = "D size sheet",     Width = 558.8,  Height = 863.6,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 86, DisplayName = "E size sheet",     Width = 863.6,  Height = 1117.6, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Envelope DL at 110 by 220 is repeated exactly by PRC Envelope #5 at id 160. Envelope
            // C3 and C4 below are likewise repeated as PRC Envelope #10 and #9 at ids 165 and 164.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 87, DisplayName = "Envelope DL",      Width = 110,    Height = 220,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 88, DisplayName = "Envelope C5",      Width = 162,    Height = 229,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 89, DisplayName = "Envelope C3",      Width = 324,    Height = 458,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 90, DisplayName = "Envelope C4",      Width = 229,    Height = 324,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 91, DisplayName = "Envelope C6",      Width = 114,    Height = 162,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 92, DisplayName = "Envelope C65",     Width = 114,    Height = 229,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Envelope B4's 250 by 353 is the same pair B4 (ISO) stores at id 102, so these two
            // are indistinguishable by size.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 93, DisplayName = "Envelope B4",      Width = 250,    Height = 353,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 94, DisplayName = "Envelope B5",      Width = 176,    Height = 250,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Envelope B6 is stored 176 wide by 125 high, wider than tall, even though its name
            // has no Rotated suffix. Orientation therefore cannot be inferred from DisplayName
            // alone.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 95, DisplayName = "Envelope B6",      Width = 176,    Height = 125,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Envelope, at 110 by 230, differs from Envelope DL only in height, 230 against 220.
            // It has the same 230 height as PRC Envelope #6 but is 10 mm narrower.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 96, DisplayName = "Envelope",         Width = 110,    Height = 230,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 97, DisplayName = "Envelope Monarch", Width = 98.425, Height = 190.5,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // 6 3/4 Envelope is 92.075 = 3.625 × 25.4 by 165.1 = 6.5 × 25.4. Its DisplayName
            // contains spaces and a slash, and it starts with a digit.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 98, DisplayName = "6 3/4 Envelope",  Width = 92.075, Height = 165.1,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // US Std Fanfold is 377.825 = 14.875 × 25.4 wide by 279.4 = 11 × 25.4 high, so it is
            // stored in landscape.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 99, DisplayName = "US Std Fanfold",  Width = 377.825,Height = 279.4,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // German Std Fanfold is 8.5 by 12 inches, giving 215.9 by 304.8. German Legal Fanfold
            // on the next line keeps the width and rises to 330.2, the same pair Folio uses.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 100, DisplayName = "German Std Fanfold",Width = 215.9,  Height = 304.8,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 101, DisplayName = "German Legal Fanfold",Width = 215.9,  Height = 330.2,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 102, DisplayName = "B4 (ISO)",       Width = 250,    Height = 353,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 103, DisplayName = "Japanese Postcard",Width = 100,   Height = 148,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // The NxM names here give width then height in inches, which matches the
            // Width-then-Height field order: 9 × 25.4 = 228.6, 10 × 25.4 = 254 and 15 × 25.4 =
            // 381, each by 11 × 25.4 = 279.4.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 104, DisplayName = "9×11",            Width = 228.6,  Height = 279.4,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 105, DisplayName = "10×11",           Width = 254,    Height = 279.4,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 106, DisplayName = "15×11",           Width = 381,    Height = 279.4,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Envelope Invite is square at 220 by 220, so swapping width and height gives the same
            // record, and no Rotated counterpart would differ from it.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 107, DisplayName = "Envelope Invite",  Width = 220,    Height = 220,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Reserved48 and Reserved49 carry 0.001 by 0.001 rather than zero. Code that divides
            // by Width or Height gets a finite result, an aspect ratio of exactly 1 for both. They
            // still take ids 108 and 109, which keeps the numbering free of gaps.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 108, DisplayName = "Reserved48",      Width = 0.001,  Height = 0.001,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 109, DisplayName = "Reserved49",      Width = 0.001,  Height = 0.001,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Letter Extra, 241.3 by 304.8 (9.5 by 12 inches), reappears exactly as Letter Extra
            // Transverse at id 116. Legal Extra keeps the 241.3 width and extends to 381 = 15 ×
            // 25.4.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 110, DisplayName = "Letter Extra",    Width = 241.3,  Height = 304.8,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 111, DisplayName = "Legal Extra",     Width = 241.3,  Height = 381,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Tabloid Extra is 304.8 = 12 × 25.4 by 457.2 = 18 × 25.4, which is 1 inch larger on
            // each side than Tabloid.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 112, DisplayName = "Tabloid Extra",   Width = 304.8,  Height = 457.2,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // A4 Extra's 235.458 by 322.326 are not whole millimetres. The same 322.326 is reused
            // as the height of Letter Plus at id 119.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 113, DisplayName = "A4 Extra",        Width = 235.458,Height = 322.326,GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Every Transverse entry (ids 114, 115, 116, 121, 122, 127 and 128) stores the same
            // width and height as its base format, while Rotated entries swap the two. Anything
            // needing a transverse orientation must derive it from the Id or name, not from the
            // dimensions.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 114, DisplayName = "Letter Transverse",Width = 215.9, Height = 279.4,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 115, DisplayName = "A4 Transverse",    Width = 210,    Height = 297,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 116, DisplayName = "Letter Extra Transverse", Width = 241.3, Height = 304.8, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Super A and Super B are whole-millimetre sizes, 227 by 356 and 305 by 487. Neither
            // one matches any other entry's pair.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 117, DisplayName = "Super A",         Width = 227,    Height = 356,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 118, DisplayName = "Super B",         Width = 305,    Height = 487,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Letter Plus takes Letter's 215.9 width with A4 Extra's 322.326 height. A4 Plus keeps
            // A4's 210 width and is 33 mm taller at 330.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 119, DisplayName = "Letter Plus",      Width = 215.9,  Height = 322.326,GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 120, DisplayName = "A4 Plus",          Width = 210,    Height = 330,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 121, DisplayName = "A5 Transverse",    Width = 148,    Height = 210,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 122, DisplayName = "B5 (JIS) Transverse", Width = 182, Height = 257,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 123, DisplayName = "A3 Extra",         Width = 322,    Height = 445,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 124, DisplayName = "A5 Extra",         Width = 174,    Height = 235,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 125, DisplayName = "B5 (ISO) Extra",   Width = 201,    Height = 276,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // A2 at 420 by 594 continues the A-series halving in reverse: its width equals A3's
            // height, and 594 = 2 × 297, twice A3's width.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 126, DisplayName = "A2",              Width = 420,    Height = 594,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 127, DisplayName = "A3 Transverse",   Width = 297,    Height = 420,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 128, DisplayName = "A3 Extra Transverse", Width = 322, Height = 445,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Japanese Double Postcard is 200 wide, twice the 100 of Japanese Postcard, with the
            // same 148 height.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 129, DisplayName = "Japanese Double Postcard", Width = 200, Height = 148, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // A6 at 105 by 148 has half A5's 210 height as its width and A5's 148 width as its
            // height.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 130, DisplayName = "A6",              Width = 105,    Height = 148,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // The Kaku and Chou envelopes here use the prefix Japanese Envelope, while their
            // Rotated counterparts at ids 144 to 147 use Japan Envelope. Pairing base and rotated
            // names by simple string concatenation would therefore fail.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 131, DisplayName = "Japanese Envelope Kaku #2", Width = 240, Height = 332, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 132, DisplayName = "Japanese Envelope Kaku #3", Width = 216, Height = 277, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 133, DisplayName = "Japanese Envelope Chou #3", Width = 120, Height = 235, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 134, DisplayName = "Japanese Envelope Chou #4", Width = 90, Height = 205, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Every entry named Rotated, here and further down, is its base format with Width and
            // Height swapped. For example, Letter's 215.9 by 279.4 becomes 279.4 by 215.9 at id
            // 135.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 135, DisplayName = "Letter Rotated",  Width = 279.4,  Height = 215.9,  GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 136, DisplayName = "A3 Rotated",       Width = 420,    Height = 297,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 137, DisplayName = "A4 Rotated",       Width = 297,    Height = 210,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 138, DisplayName = "A5 Rotated",       Width = 210,    Height = 148,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 139, DisplayName = "B4 (JIS) Rotated",Width = 364,    Height = 257,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 140, DisplayName = "B5 (JIS) Rotated",Width = 257,    Height = 182,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 141, DisplayName = "Japanese Postcard Rotated", Width = 148, Height = 100, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // This entry swaps the double postcard's 200 by 148 into 148 by 200. That makes it the
            // only Rotated entry whose height exceeds its width, and its name's wording differs
            // from its base's.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 142, DisplayName = "Double Japan Postcard Rotated", Width = 148, Height = 200, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 143, DisplayName = "A6 Rotated",       Width = 148,    Height = 105,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 144, DisplayName = "Japan Envelope Kaku #2 Rotated", Width = 332, Height = 240, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 145, DisplayName = "Japan Envelope Kaku #3 Rotated", Width = 277, Height = 216, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 146, DisplayName = "Japan Envelope Chou #3 Rotated", Width = 235, Height = 120, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 147, DisplayName = "Japan Envelope Chou #4 Rotated", Width = 205, Height = 90, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // B6 (JIS) and its rotated form sit together at ids 148 and 149, apart from the main
            // Rotated block, with 128 by 182 swapped to 182 by 128.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 148, DisplayName = "B6 (JIS)",        Width = 128,    Height = 182,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 149, DisplayName = "B6 (JIS) Rotated", Width = 182,    Height = 128,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // Unlike the other NxM names, these values are not exact multiples of 25.4. 12 × 25.4
            // = 304.8 against 304.932 stored, and 11 × 25.4 = 279.4 against 279.521, so an
            // inch-converted comparison misses by about 0.13 mm.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 150, DisplayName = "12×11",           Width = 304.932,Height = 279.521,GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // The You #4 pair sits between the B6 pair and the PRC block, with 105 by 235 swapped
            // to 235 by 105 on the next line.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 151, DisplayName = "Japan Envelope You #4", Width = 105, Height = 235, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 152, DisplayName = "Japan Envelope You #4 Rotated", Width = 235, Height = 105, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // The PRC block runs in base order from 153 to 165, then repeats rotated in the same
            // order from 166 to 178. Each rotated Id is the base Id plus 13, so PRC 16K at 153
            // pairs with 166, and PRC Envelope #10 at 165 pairs with 178.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 153, DisplayName = "PRC 16K",        Width = 188,    Height = 260,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 154, DisplayName = "PRC 32K",        Width = 130,    Height = 184,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 155, DisplayName = "PRC 32K(Big)",   Width = 140,    Height = 203,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 156, DisplayName = "PRC Envelope #1",Width = 102,    Height = 165,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 157, DisplayName = "PRC Envelope #2",Width = 102,    Height = 176,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 158, DisplayName = "PRC Envelope #3",Width = 125,    Height = 176,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 159, DisplayName = "PRC Envelope #4",Width = 110,    Height = 208,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // PRC Envelope #5 at 110 by 220 is the same pair as Envelope DL at id 87.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 160, DisplayName = "PRC Envelope #5",Width = 110,    Height = 220,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 161, DisplayName = "PRC Envelope #6",Width = 120,    Height = 230,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 162, DisplayName = "PRC Envelope #7",Width = 160,    Height = 230,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 163, DisplayName = "PRC Envelope #8",Width = 120,    Height = 309,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // PRC Envelope #9 and #10 repeat Envelope C4 (229 by 324) and Envelope C3 (324 by 458)
            // exactly.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 164, DisplayName = "PRC Envelope #9",Width = 229,    Height = 324,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 165, DisplayName = "PRC Envelope #10",Width = 324,   Height = 458,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // The rotated PRC entries begin here. Each swaps the dimensions of the base entry 13
            // ids earlier, so 188 by 260 at 153 becomes 260 by 188.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 166, DisplayName = "PRC 16K Rotated",Width = 260,    Height = 188,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 167, DisplayName = "PRC 32K Rotated",Width = 184,    Height = 130,    GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 168, DisplayName = "PRC 32K(Big) Rotated", Width = 203, Height = 140, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 169, DisplayName = "PRC Envelope #1 Rotated", Width = 165, Height = 102, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 170, DisplayName = "PRC Envelope #2 Rotated", Width = 176, Height = 102, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 171, DisplayName = "PRC Envelope #3 Rotated", Width = 176, Height = 125, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 172, DisplayName = "PRC Envelope #4 Rotated", Width = 208, Height = 110, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 173, DisplayName = "PRC Envelope #5 Rotated", Width = 220, Height = 110, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 174, DisplayName = "PRC Envelope #6 Rotated", Width = 230, Height = 120, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 175, DisplayName = "PRC Envelope #7 Rotated", Width = 230, Height = 160, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 176, DisplayName = "PRC Envelope #8 Rotated", Width = 309, Height = 120, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 177, DisplayName = "PRC Envelope #9 Rotated", Width = 324, Height = 229, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
            // This is the last call, with Id 178 = 61 + 117, so the method makes 118 AddListEntry
            // calls in all. Its 458 by 324 is PRC Envelope #10 swapped, which is also Envelope C3
            // swapped.
            SystemUserList.AddListEntry(new Common.Model.LantavoPageSize { Id = 178, DisplayName = "PRC Envelope #10 Rotated", Width = 458, Height = 324, GroupId = 12, IsActive = false, TagType = Common.LantavoTagType.System });
        }
    }
}
