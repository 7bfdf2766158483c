namespace De.Lantavo.Client.XamlTools.ViewModels
{
    using De.Lantavo.Client.Common.Controllers;
    using De.Lantavo.Common.Model;
    using GalaSoft.MvvmLight;

    /// <summary>
    /// The base of the view model of the printer and media a job is printed on. The first commit holds only the view model derived from it, which adds nothing but its
    /// constructor; so this base has only that constructor.
    /// </summary>
    public abstract class LantavoPrinterMediaViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Creates the view model.
        /// </summary>
        /// <param name="providers">The providers of the client.</param>
        /// <param name="targetController">The controller of the printers.</param>
        /// <param name="mediaInfoController">The controller of the media.</param>
        protected LantavoPrinterMediaViewModelBase(ILantavoProviders providers, ILantavoTargetController targetController, ILantavoMediaInfoController mediaInfoController)
        {
        }
    }
}
