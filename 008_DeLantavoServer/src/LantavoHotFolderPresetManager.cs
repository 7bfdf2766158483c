/*
 * Manages hot folder presets on top of the shared job retrieval preset manager, stored in
 * hotfolder_presets.xml and reported under the HotFolderPresets change kind.
 */
namespace De.Lantavo.Server {
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using Ninject;
    using System;

    public class LantavoHotFolderPresetManager: LantavoJobRetrievalPresetManager<LantavoHotFolderPreset>, ILantavoHotFolderPresetProvider {
      #region Construction

      [Inject]
      public LantavoHotFolderPresetManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager
        , ILantavoUserAccountingManager userAccountingManager)
        : base(LantavoChanges.HotFolderPresets, "hotfolder_presets.xml", sessionManager, settingManager, userAccountingManager) {
      }

      #endregion Construction

      #region Methods

      /// <summary>
      /// Only checks that the system list exists; unlike the HPGL preset manager, it adds no
      /// default entry.
      /// </summary>
      protected override void InitSystemList() {
        if (SystemUserList == null) {
          throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", nameof(SystemUserList)));
        }
      }

      #endregion Methods
    }
}
