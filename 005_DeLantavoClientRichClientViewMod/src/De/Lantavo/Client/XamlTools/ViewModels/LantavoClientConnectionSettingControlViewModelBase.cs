namespace De.Lantavo.Client.XamlTools.ViewModels
{
    using De.Lantavo.Client.Common.Controllers;
    using GalaSoft.MvvmLight;

    /// <summary>
    /// The base of the view model of a client's connection settings. The first commit holds only
    /// the view model derived from it, which adds nothing but its constructor; so this base has only
    /// that constructor.
    /// </summary>
    /// <typeparam name="TSetting">The type of the client's settings.</typeparam>
    public abstract class LantavoClientConnectionSettingControlViewModelBase<TSetting> : ViewModelBase
    {
        /// <summary>
        /// Creates the view model.
        /// </summary>
        /// <param name="clientSettingController">The controller of the client's settings.</param>
        protected LantavoClientConnectionSettingControlViewModelBase(ILantavoClientSettingController<TSetting> clientSettingController)
        {
        }
    }
}
