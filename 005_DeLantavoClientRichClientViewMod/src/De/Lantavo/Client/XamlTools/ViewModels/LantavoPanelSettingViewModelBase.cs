namespace De.Lantavo.Client.XamlTools.ViewModels
{
    using De.Lantavo.Common.Model;
    using GalaSoft.MvvmLight;

    /// <summary>
    /// The base of the view model of the panelling (tiling) of a job. The first commit holds only the view model derived from it, which adds nothing but its
    /// constructor; so this base has only that constructor.
    /// </summary>
    public abstract class LantavoPanelSettingViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Creates the view model.
        /// </summary>
        /// <param name="providers">The providers of the client.</param>
        protected LantavoPanelSettingViewModelBase(ILantavoProviders providers)
        {
        }
    }
}
