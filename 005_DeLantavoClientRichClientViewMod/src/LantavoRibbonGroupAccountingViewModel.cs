/*
 * Ties the accounting ribbon group base to the Activated feature part and lets Ninject build it.
 * The injected accounting, connection and job items controllers and the providers go to the base
 * in that order.
 */
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    [LantavoFeaturePart("Activated")]
    public class LantavoRibbonGroupAccountingViewModel : LantavoRibbonGroupAccountingViewModelBase
    {
        [Inject]
        public LantavoRibbonGroupAccountingViewModel(ILantavoUserAccountingController userAccountingController, 
            ILantavoConnectionController connectionController, ILantavoJobItemsController jobItemsController, ILantavoProviders providers) : 
            base(userAccountingController, connectionController, jobItemsController, providers)
        {
        }
    }
}
