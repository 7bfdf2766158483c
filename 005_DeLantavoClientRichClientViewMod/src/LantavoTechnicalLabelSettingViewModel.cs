/*
 * Makes the technical label setting base an Activated feature part built by Ninject; the
 * constructor only forwards the providers.
 */
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    [LantavoFeaturePart("Activated")]
    public class LantavoTechnicalLabelSettingViewModel : LantavoTechnicalLabelSettingViewModelBase
    {
        [Inject]
        public LantavoTechnicalLabelSettingViewModel(ILantavoProviders providers) 
            : base(providers)
        {
        }
    }
}
