/*
 * Adds a hidden, inactive placeholder page size with id 1, group 1 and negative dimensions to the
 * system list, and after base initialization hides every entry in group 1.
 */
using De.Lantavo.Common.Model;
using System.Linq;

namespace De.Lantavo.Server
{
    public partial class LantavoPageSizeSubManager : LantavoPresetSubManager<LantavoPageSize>
    {
        private void InitSystemListUnknown()
        {
            this.SystemUserList.AddListEntry(new LantavoPageSize()
            {
                Id = 1,
                DisplayName = "Unknown", 
                Width = -1,
                Height = -1,
                GroupId = 1,
                IsActive = false,
                IsVisible = false,
                TagType = Common.LantavoTagType.Invisible,
            });
        }

        protected override void FinalizeInitialization()
        {
            base.FinalizeInitialization();

            // Runs after the base finalization, so all group-1 entries end hidden whatever
            // visibility they had before.
            foreach (var pageSize in this.SystemUserList.InnerList.Where((x) => x.GroupId == 1))
            {
                pageSize.IsVisible = false;
            }
        }
    }
}
