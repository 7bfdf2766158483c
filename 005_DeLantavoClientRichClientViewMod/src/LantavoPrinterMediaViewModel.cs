/*
 * Marks the printer media base as an Activated feature part; the constructor passes the providers,
 * target controller and media info controller to the base unchanged.
 */
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    [LantavoFeaturePart("Activated")]

    public class LantavoPrinterMediaViewModel : LantavoPrinterMediaViewModelBase
    {
        public LantavoPrinterMediaViewModel(ILantavoProviders providers, ILantavoTargetController targetController, ILantavoMediaInfoController mediaInfoController) 
            : base(providers, targetController, mediaInfoController)
        {
        }
    }
}
