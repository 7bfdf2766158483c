namespace De.Lantavo.Client.XamlTools.ViewModels
{
    using De.Lantavo.Client.Common.Controllers;
    using De.Lantavo.Common.Model;
    using GalaSoft.MvvmLight;

    /// <summary>
    /// The base of the view model of the accounting fields on the ribbon. The first commit holds only the view model derived from it, which adds nothing but its
    /// constructor; so this base has only that constructor.
    /// </summary>
    public abstract class LantavoRibbonGroupAccountingViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Creates the view model.
        /// </summary>
        /// <param name="userAccountingController">The controller of the user's accounting.</param>
        /// <param name="connectionController">The controller of the connection.</param>
        /// <param name="jobItemsController">The controller of the jobs.</param>
        /// <param name="providers">The providers of the client.</param>
        protected LantavoRibbonGroupAccountingViewModelBase(ILantavoUserAccountingController userAccountingController, ILantavoConnectionController connectionController, ILantavoJobItemsController jobItemsController, ILantavoProviders providers)
        {
        }
    }
}
