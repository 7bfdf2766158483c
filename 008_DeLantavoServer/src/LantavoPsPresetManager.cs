/*
 * Supplies the two built-in PostScript presets, which InitSystemList adds to the generic preset
 * manager base's system list; the base receives the change kind, the XML file name and the session
 * and setting managers. Preset 1, Default, is active and preset 2, Standard, is inactive; both are
 * tagged as system. Their settings agree on transparency, no interpolation, 150 dither PPI, screen
 * frequency 90 and annotations. They differ only in minimum feature size, minimum line width and
 * dither mode.
 */
using System;
using De.Lantavo.Common;
using De.Lantavo.Common.Components;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Manages a list of core ps presets.
    /// </summary>
    public class LantavoPsPresetManager : LantavoPresetManager<LantavoPsPreset>
    {
        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoPsPresetManager" /> class.
        /// </summary>
        /// <param name="sessionManager">The session manager.</param>
        /// <param name="settingManager">The setting manager.</param>
        [Inject]
        public LantavoPsPresetManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager)
            : base (LantavoChanges.PsPresetList, "ps_presets.xml", sessionManager, settingManager, true)
        {
        }

        #endregion

        /// <summary>
        /// Initializes the default system list.
        /// </summary>
        protected override void InitSystemList()
        {
            // A null SystemUserList throws before any preset is built.
            if (SystemUserList == null)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", "SystemUserList"));
            }

            #region default (1)
            LantavoPsPreset newPsPreset = new LantavoPsPreset
                                      {
                                          Id = 1,
                                          IsActive = true,
                                          TagType = LantavoTagType.System,
                                      }
                                      .SetLocalizedDisplayName("PsPreset_Default_Name", "Default");

            // Default uses Size3, LineSize3 and Mode4; the other settings match preset 2.
            newPsPreset.Setting.ApplyTransparency = true;
            newPsPreset.Setting.MinFeatureSize = LantavoPostscriptMinFeatureSize.Size3;
            newPsPreset.Setting.MinLineWidth = LantavoPostscriptMinLineWidth.LineSize3;
            newPsPreset.Setting.NoInterpolation = true;
            newPsPreset.Setting.DitherPPI = 150;
            newPsPreset.Setting.ScreenFrequency = 90;
            newPsPreset.Setting.DitherMode = LantavoPostscriptDitherModeEx.Mode4;
            newPsPreset.Setting.ShowAnnotations = true;

            SystemUserList.AddListEntry(newPsPreset);
            #endregion

            #region standard (2)
            // Preset 2 is added with IsActive false, unlike preset 1, and its localization key has
            // the PostscriptDitherModeEx prefix rather than PsPreset.
            newPsPreset = new LantavoPsPreset
                          {
                              Id = 2,
                              IsActive = false,
                              TagType = LantavoTagType.System,
                          }
                          .SetLocalizedDisplayName("PostscriptDitherModeEx_Standard_Name", "Standard");
            newPsPreset.Setting.ApplyTransparency = true;
            newPsPreset.Setting.MinFeatureSize = LantavoPostscriptMinFeatureSize.Size1;
            newPsPreset.Setting.MinLineWidth = LantavoPostscriptMinLineWidth.LineSize1;
            newPsPreset.Setting.NoInterpolation = true;
            newPsPreset.Setting.DitherPPI = 150;
            newPsPreset.Setting.ScreenFrequency = 90;
            newPsPreset.Setting.DitherMode = LantavoPostscriptDitherModeEx.Mode1;
            newPsPreset.Setting.ShowAnnotations = true;

            SystemUserList.AddListEntry(newPsPreset);
            #endregion
        }
    }
}
