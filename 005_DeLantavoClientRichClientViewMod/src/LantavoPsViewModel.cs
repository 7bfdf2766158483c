/*
 * Makes LantavoPsViewModelBase buildable by Ninject as an Activated feature part and forwards the
 * providers unchanged.
 */
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    [LantavoFeaturePart("Activated")]
    public class LantavoPsViewModel : LantavoPsViewModelBase
    {
        [Inject]
        public LantavoPsViewModel(ILantavoProviders providers) 
            : base(providers)
        {
        }
    }
}
