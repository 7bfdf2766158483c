/*
 * Exposes the panel setting base as the Paneling feature part and forwards the providers to it,
 * adding no behaviour.
 */
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    [LantavoFeaturePart("Paneling")]
    public class LantavoPanelSettingViewModel : LantavoPanelSettingViewModelBase
    {
        public LantavoPanelSettingViewModel(ILantavoProviders providers)
            : base(providers)
        {
        }
    }
}
