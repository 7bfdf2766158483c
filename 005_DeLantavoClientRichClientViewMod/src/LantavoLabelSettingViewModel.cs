/*
 * Label setting view model whose behaviour comes entirely from the selected items holder base; the
 * providers go to the base unchanged.
 */
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    public class LantavoLabelSettingViewModel : LantavoJobSelectedItemsHolderViewModelBase
    {
        public LantavoLabelSettingViewModel(ILantavoProviders providers)
            : base(providers)
        {
        }
    }
}
