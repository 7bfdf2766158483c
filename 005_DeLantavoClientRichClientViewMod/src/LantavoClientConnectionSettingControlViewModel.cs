/*
 * Binds the connection setting control base to LantavoImageProClientSetting and lets Ninject build
 * it with the matching setting controller, which is handed to the base.
 */
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using Ninject;
using System;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    public class LantavoClientConnectionSettingControlViewModel : LantavoClientConnectionSettingControlViewModelBase<LantavoImageProClientSetting>
    {
        [Inject]
        public LantavoClientConnectionSettingControlViewModel(ILantavoClientSettingController<LantavoImageProClientSetting> clientSettingController)
        : base(clientSettingController)
        {
            // This null check runs only after the base constructor has already received the
            // controller.
            if (clientSettingController == null)
                throw new ArgumentNullException(nameof(clientSettingController));
        }
    }
}
