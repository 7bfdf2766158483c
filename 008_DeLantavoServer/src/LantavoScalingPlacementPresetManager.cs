/*
 * Creates one system scaling-and-placement preset for each scale factor from the injected
 * provider, so the count and order of built-in presets follow the provider's list. Ids run from 1
 * in that order, and each display name is the factor formatted as a percentage. Every preset
 * scales directly by its own factor and shares the same placement settings.
 */
using System;
using System.Globalization;
using De.Lantavo.Common;
using De.Lantavo.Common.Components;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Provides a list of scale + placements presets.
    /// </summary>
    public class LantavoScalingPlacementPresetManager : LantavoPresetManager<LantavoScalingPlacementPreset>
    {
        #region fields

        private readonly ILantavoScaleFactorsProvider _scaleFactorsProvider;

        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoScalingPlacementPresetManager" /> class.
        /// </summary>
        /// <param name="sessionManager">The session manager.</param>
        /// <param name="settingManager">The setting manager.</param>
        /// <param name="scaleFactorsProvider">The scale factors provider.</param>
        /// <exception cref="ArgumentNullException">scaleFactorsProvider</exception>
        [Inject]
        public LantavoScalingPlacementPresetManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager, ILantavoScaleFactorsProvider scaleFactorsProvider)
            : base (LantavoChanges.PrintScalingPlacementPresetList, "scaling_placement_presets.xml", sessionManager, settingManager, true)
        {
            // InitSystemList reads this provider, so null is rejected here rather than failing
            // when the list is built.
            _scaleFactorsProvider = scaleFactorsProvider ?? throw new ArgumentNullException("scaleFactorsProvider");
        }
        #endregion

        /// <summary>
        /// Initializes the default system list.
        /// </summary>
        protected override void InitSystemList()
        {
            if (SystemUserList == null)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", "SystemUserList"));
            }

            // Ids follow enumeration order: the first factor gets 1, the second 2, and so on; an
            // empty factor list adds no presets.
            int id = 1;
            foreach (var scaleFactor in _scaleFactorsProvider.ScaleFactors)
            {
                // LocalizationKey is null because the name is built from the factor: the percent
                // format multiplies by 100 and shows at most one decimal with the invariant
                // culture, so 1.0 becomes "100 %" and 0.125 becomes "12.5 %".
                var newScalingPlacementPreset = new LantavoScalingPlacementPreset
                                                {
                                                    Id = id++,
                                                    LocalizationKey = null,
                                                    DisplayName = string.Format(CultureInfo.InvariantCulture, "{0:##0.# %}", scaleFactor),
                                                    IsActive = true,
                                                    TagType = LantavoTagType.System
                                                };

                // Only Id, name and Factor vary; every preset uses direct scaling and ExPosition
                // placement at Anchor4, with cropping on the printer margins.
                newScalingPlacementPreset.Setting.ScalingSetting.ScaleBy = LantavoScaleBy.DirectScaling;
                newScalingPlacementPreset.Setting.ScalingSetting.Factor = scaleFactor;
                newScalingPlacementPreset.Setting.PlacementSetting.PlacementMode = LantavoPlacementMode.ExPosition;
                newScalingPlacementPreset.Setting.PlacementSetting.AnchorRoll = LantavoAnchorRoll.Anchor4;
                newScalingPlacementPreset.Setting.PlacementSetting.DoCropOnPrinterMargins = true;
                    
                SystemUserList.AddListEntry(newScalingPlacementPreset);
            }
        }
    }
}
