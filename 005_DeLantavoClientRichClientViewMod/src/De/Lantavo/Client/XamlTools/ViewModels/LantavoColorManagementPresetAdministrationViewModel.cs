namespace De.Lantavo.Client.XamlTools.ViewModels
{
    using System;

    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using GalaSoft.MvvmLight;

    /// <summary>
    /// Edits the colour management (ICC) of a print quality with the colour profiles the server knows.
    /// </summary>
    public class LantavoColorManagementPresetAdministrationViewModel : ViewModelBase
    {
        private LantavoIccSetting _iccSetting = new LantavoIccSetting();

        /// <summary>
        /// Creates the view model.
        /// </summary>
        /// <param name="colorProfileProvider">The colour profiles.</param>
        public LantavoColorManagementPresetAdministrationViewModel(ILantavoColorProfileProvider colorProfileProvider)
        {
            if (colorProfileProvider == null)
            {
                throw new ArgumentNullException(nameof(colorProfileProvider));
            }
        }

        /// <summary>
        /// Fills the view model from a colour management setting.
        /// </summary>
        /// <param name="item">The setting.</param>
        public void CopyDataFromItemToViewModel(LantavoIccSetting item)
        {
            _iccSetting = item.DeepClone();
            RaisePropertyChanged(string.Empty);
        }

        /// <summary>
        /// Writes the view model into a colour management setting.
        /// </summary>
        /// <param name="item">The setting.</param>
        public void CopyDataFromViewModelToItem(LantavoIccSetting item)
        {
            item.RenderingIntent = _iccSetting.RenderingIntent;
            item.RgbInputProfileId = _iccSetting.RgbInputProfileId;
            item.RgbUseEmbeddedProfile = _iccSetting.RgbUseEmbeddedProfile;
            item.CmykInputProfileId = _iccSetting.CmykInputProfileId;
            item.CmykUseEmbeddedProfile = _iccSetting.CmykUseEmbeddedProfile;
            item.LabProfileId = _iccSetting.LabProfileId;
            item.GreyProfileId = _iccSetting.GreyProfileId;
            item.UseX3Profile = _iccSetting.UseX3Profile;
            item.UseFastColor = _iccSetting.UseFastColor;
            item.DisableColorManagementForDeviceCmyk = _iccSetting.DisableColorManagementForDeviceCmyk;
            item.EnableOverprint = _iccSetting.EnableOverprint;
        }
    }
}
