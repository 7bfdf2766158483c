/*
 * Manages HPGL presets stored in hpgl_presets.xml, passes enforceOneActiveItem to the base preset
 * manager, and seeds the system list with a single built-in default preset.
 */
namespace De.Lantavo.Server {
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using Ninject;
    using System;

    /// <summary>
    /// Defines the <see cref="LantavoHpglPresetManager"/>
    /// </summary>
    public class LantavoHpglPresetManager: LantavoPresetManager<LantavoHpglPreset> {
      #region Construction

      [Inject]
      public LantavoHpglPresetManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager) : base(LantavoChanges.HpglPresets, "hpgl_presets.xml", sessionManager, settingManager, enforceOneActiveItem: true) {
      }

      #endregion Construction

      #region Methods

      /// <summary>
      /// Method to initialize any empty copies of your subclass of LantavoSessionUserList<TListEntryType, TIconKeyType>
      /// </summary>
      protected override void InitSystemList() {
        // The system list must already exist when this runs; otherwise an
        // InvalidOperationException names the missing list.
        if (SystemUserList == null) {
          throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", nameof(SystemUserList)));
        }

        // Last fallback setting prefilled as "Default"
        LantavoHpglPreset defaultPreset = new LantavoHpglPreset {
            Id = 1,
            IsActive = true,
            TagType = LantavoTagType.Default
          }.SetLocalizedDisplayName("HpglPreset_Default_Name", "Default");
        // Changing any value here changes the built-in default preset added to the system list.
        defaultPreset.Setting.Merge = false;
        defaultPreset.Setting.SnapToSolid = false;
        defaultPreset.Setting.PenWidthByFile = true;
        defaultPreset.Setting.PenColorByFile = true;
        defaultPreset.Setting.LineRasterMode = LantavoHpglLineRasterMode.FollowMedialaxis;
        defaultPreset.Setting.LineWidthCompensation = 0.5;
        defaultPreset.Setting.UseRoundEndCappings = true;
        defaultPreset.Setting.UsePhotoRasterMode = true;
        defaultPreset.Setting.RasterDensity = 0.95;
        defaultPreset.Setting.RtlRasterMode = LantavoHpglRtlRasterMode.RasterPhoto;
        defaultPreset.Setting.AdditionalParameter = string.Empty;
        // Added through base.SystemUserList, the same list checked above.
        base.SystemUserList.AddListEntry(defaultPreset);
      }

      #endregion Methods
    }
}
