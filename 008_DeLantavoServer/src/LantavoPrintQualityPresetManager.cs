/*
 * Builds the three built-in print quality presets, which InitSystemList adds to the SystemUserList
 * of the generic preset manager base; the base receives the change kind, the XML file name and the
 * session and setting managers. Presets 1 to 3 are all active, tagged as system and named through
 * a localization key plus a default text. All three share the same colour-management setup: RGB
 * colour space, perceptual intent, the same input, Lab and grey profile ids, and both
 * embedded-profile flags set. Their four ICC switches come from the class constants, so editing a
 * constant changes every preset at once. They differ only in id, icon, display name and print mode
 * tag id.
 */
using System;
using De.Lantavo.Common;
using De.Lantavo.Common.Components;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Manages a list of print quality presets.
    /// </summary>
    public class LantavoPrintQualityPresetManager : LantavoPresetManager<LantavoPrintQualityPreset>
    {
        #region fields

        // setting ICC_Preference_ForceUseFastColor to true or false, see onb-1495
        private const bool USE_FAST_COLOR = false;

        // setting ICC_Preference_Disable_CMM_For_Device_CMYK to true or false, see onb-1495
        private const bool DISABLE_CMM_FOR_DEVICE_CMYK = true;

        // setting ICC_UseX3Profile to true or false, see onb-1495
        private const bool USE_X3_PROFILE = false;

        // enable overprint always, see lantavo-2124
        private const bool ENABLE_OVERPRINT = true;

        /// <summary>
        /// Print mode tag ids, one per system preset: 3 goes to preset 1, 6 to preset 2 and 8 to
        /// preset 3.
        /// </summary>
        private const int LINEART_QUALITY_PRINTMODETAGID = 3;

        private const int LINEARTPHOTO_QUALITY_PRINTMODETAGID = 6;

        private const int PHOTO_NORMAL_PRINTMODETAGID = 8;

        /// <summary>
        /// The print quality preset id used for copy.
        /// </summary>
        public const int PrintQualityPresetIdForCopy = 4;

        #endregion

        #region constructor
        
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoPrintQualityPresetManager" /> class.
        /// </summary>
        /// <param name="sessionManager">The session manager.</param>
        /// <param name="settingManager">The setting manager.</param>
        [Inject]
        public LantavoPrintQualityPresetManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager)
            : base(LantavoChanges.PrintQualityPresetList, "print_quality_presets.xml", sessionManager, settingManager, true)
        {
        }

        #endregion

        /// <summary>
        /// Initializes the default system list.
        /// </summary>
        protected override void InitSystemList()
        {
            // SystemUserList must exist before defaults are added; a null list throws
            // InvalidOperationException here instead of failing at the first AddListEntry.
            if (SystemUserList == null)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", "SystemUserList"));
            }

            #region Line_art_High_Quality = 1

            // Preset 1, with the Cad icon; the display name comes from the localization key, with
            // the second argument as its default text.
            var printModePreset = new LantavoPrintQualityPreset
                                  {
                                      Id = 1,
                                      IsActive = true,
                                      TagType = LantavoTagType.System,
                                      IconKey = LantavoPrintQualityPresetIconKey.Cad,
                                  }
                                  .SetLocalizedDisplayName("PrintQualityPreset_Cad_Name", "CAD");
            // Colour settings for preset 1; the same block is repeated for presets 2 and 3, so a
            // value meant to stay shared must be changed in all three places.
            printModePreset.ColorManagementColorSpace = LantavoColorManagementColorSpace.Rgb;
            printModePreset.IccSetting.RenderingIntent = LantavoRenderingIntent.Perceptual;
            printModePreset.IccSetting.RgbInputProfileId = 1;
            printModePreset.IccSetting.CmykInputProfileId = 7;
            printModePreset.IccSetting.LabProfileId = 10;
            printModePreset.IccSetting.GreyProfileId = 11;
            printModePreset.IccSetting.CmykUseEmbeddedProfile = true;
            printModePreset.IccSetting.RgbUseEmbeddedProfile = true;
            // The four switches read the class constants rather than literals, so all three
            // presets always carry the same values for them.
            printModePreset.IccSetting.DisableColorManagementForDeviceCmyk = DISABLE_CMM_FOR_DEVICE_CMYK;
            printModePreset.IccSetting.UseFastColor = USE_FAST_COLOR;
            printModePreset.IccSetting.UseX3Profile = USE_X3_PROFILE;
            printModePreset.IccSetting.EnableOverprint = ENABLE_OVERPRINT;
            // set print mode tag id to Lineart_Quality
            printModePreset.PrintModeTagId = LINEART_QUALITY_PRINTMODETAGID;
            // The preset is handed to the list here; the variable is then reassigned to a new
            // object, so later edits through it affect only the next preset.
            SystemUserList.AddListEntry(printModePreset);

            #endregion

            #region LineArt_and_Photo = 2

            // Preset 2 keeps the Cad icon and differs from preset 1 only in id, display name and
            // print mode tag id.
            printModePreset = new LantavoPrintQualityPreset
                              {
                                  Id = 2,
                                  IsActive = true,
                                  TagType = LantavoTagType.System,
                                  IconKey = LantavoPrintQualityPresetIconKey.Cad
                              }
                              .SetLocalizedDisplayName("PrintQualityPreset_Graphics_Name", "Graphics");
            printModePreset.ColorManagementColorSpace = LantavoColorManagementColorSpace.Rgb;
            printModePreset.IccSetting.RenderingIntent = LantavoRenderingIntent.Perceptual;
            printModePreset.IccSetting.RgbInputProfileId = 1;
            printModePreset.IccSetting.CmykInputProfileId = 7;
            printModePreset.IccSetting.LabProfileId = 10;
            printModePreset.IccSetting.GreyProfileId = 11;
            printModePreset.IccSetting.CmykUseEmbeddedProfile = true;
            printModePreset.IccSetting.RgbUseEmbeddedProfile = true;
            printModePreset.IccSetting.DisableColorManagementForDeviceCmyk = DISABLE_CMM_FOR_DEVICE_CMYK;
            printModePreset.IccSetting.UseFastColor = USE_FAST_COLOR;
            printModePreset.IccSetting.UseX3Profile = USE_X3_PROFILE;
            printModePreset.IccSetting.EnableOverprint = ENABLE_OVERPRINT;
            // set print mode tag id to Lineart_Photo_Quality
            printModePreset.PrintModeTagId = LINEARTPHOTO_QUALITY_PRINTMODETAGID;
            SystemUserList.AddListEntry(printModePreset);

            #endregion

            #region Photo = 3

            // Preset 3 switches the icon to Photo and takes the photo print mode tag id; its
            // colour settings equal those of presets 1 and 2.
            printModePreset = new LantavoPrintQualityPreset
                              {
                                  Id = 3,
                                  IsActive = true,
                                  TagType = LantavoTagType.System,
                                  IconKey = LantavoPrintQualityPresetIconKey.Photo
                              }
                              .SetLocalizedDisplayName("PrintQualityPreset_Photo_Name", "Photo");
            printModePreset.ColorManagementColorSpace = LantavoColorManagementColorSpace.Rgb;
            printModePreset.IccSetting.RenderingIntent = LantavoRenderingIntent.Perceptual;
            printModePreset.IccSetting.RgbInputProfileId = 1;
            printModePreset.IccSetting.CmykInputProfileId = 7;
            printModePreset.IccSetting.LabProfileId = 10;
            printModePreset.IccSetting.GreyProfileId = 11;
            printModePreset.IccSetting.CmykUseEmbeddedProfile = true;
            printModePreset.IccSetting.RgbUseEmbeddedProfile = true;
            printModePreset.IccSetting.DisableColorManagementForDeviceCmyk = DISABLE_CMM_FOR_DEVICE_CMYK;
            printModePreset.IccSetting.UseFastColor = USE_FAST_COLOR;
            printModePreset.IccSetting.UseX3Profile = USE_X3_PROFILE;
            printModePreset.IccSetting.EnableOverprint = ENABLE_OVERPRINT;
            // set print mode tag id to Photo_Normal
            printModePreset.PrintModeTagId = PHOTO_NORMAL_PRINTMODETAGID;
            // With this call the method has added three entries, ids 1, 2 and 3, in that order.
            SystemUserList.AddListEntry(printModePreset);

            #endregion
        }
    }
}
