namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    using System.Collections.Generic;
    using System.Linq;

    using De.Lantavo.Common.Model;
    using GalaSoft.MvvmLight;

    /// <summary>
    /// The items (jobs, files, pages, areas) selected in the client's job list, and the job areas
    /// they stand for.
    /// </summary>
    public class LantavoJobSelectedItemsHolder2 : ObservableObject
    {
        private IList<object> _selectedItems = new List<object>();

        /// <summary>
        /// The selected items; setting them raises PropertyChanged for this property.
        /// </summary>
        public IList<object> SelectedItems
        {
            get => _selectedItems;
            set => Set(nameof(SelectedItems), ref _selectedItems, value ?? new List<object>());
        }

        /// <summary>
        /// The job areas of the selection: a selected area itself, every area below any other item.
        /// </summary>
        public IEnumerable<LantavoJobArea> SelectedJobAreas => SelectedItems.SelectMany(JobAreasOf).Distinct();

        /// <summary>
        /// The id of the job of the first selected item; 0 with nothing selected.
        /// </summary>
        public long JobId => SelectedItems.OfType<ILantavoJobCreationListItem>().Select(x => x.GetAncestor<LantavoJobItem>(true)).FirstOrDefault(x => x != null)?.Id ?? 0;

        private static IEnumerable<LantavoJobArea> JobAreasOf(object item)
        {
            switch (item)
            {
                case LantavoJobArea area:
                    return new[] { area };
                case LantavoJobPage page:
                    return page.JobAreas;
                case LantavoJobFile file:
                    return file.JobPages.SelectMany(x => x.JobAreas);
                case LantavoJobItem jobItem:
                    return jobItem.AllJobAreas();
                default:
                    return Enumerable.Empty<LantavoJobArea>();
            }
        }
    }
}
