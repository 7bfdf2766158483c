/*
 * Supplies the built-in technical label presets: a public preset manager for
 * LantavoTechnicalLabelPreset whose system list holds two entries built by CreateSystemPreset. Id
 * 1 has no label fields and id 2 has all of them, and both are placed Outside.
 */
using System;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Server
{
	public class LantavoTechnicalLabelPresetManager : LantavoPresetManager<LantavoTechnicalLabelPreset>
	{
		[Inject]
		public LantavoTechnicalLabelPresetManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager) : base(LantavoChanges.TechnicalLabelPresetSystemGroupChanged, "technical_label_presets.xml", sessionManager, settingManager)
		{
		}

		protected override void InitSystemList()
		{
			if (SystemUserList == null)
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", "SystemUserList"));

			SystemUserList.AddListEntry(CreateSystemPreset(1, "TechnicalLabelPreset_NoneLabel_Name", "No Technical Label", LantavoTechnicalLabelPresetIconKey.NoneLabel, LantavoTechnicalLabelFields.None, LantavoLabelPosition.Outside));
			SystemUserList.AddListEntry(CreateSystemPreset(2, "TechnicalLabelPreset_AllLabel_Name", "Full Technical Label", LantavoTechnicalLabelPresetIconKey.FullLabel, LantavoTechnicalLabelFields.All, LantavoLabelPosition.Outside));
		}

		/// <summary>
		/// Only calls the base, so initialization ends exactly as the base class defines it.
		/// </summary>
		protected override void FinalizeInitialization()
		{
			base.FinalizeInitialization();
		}

		/// <summary>
		/// Builds an active SystemUser preset, then sets the label fields and position on the
		/// object returned by SetLocalizedDisplayName, and that object is what the method returns.
		/// </summary>
		private static LantavoTechnicalLabelPreset CreateSystemPreset(int id, string localizationKey, string displayName, LantavoTechnicalLabelPresetIconKey iconKey, LantavoTechnicalLabelFields labelFields, LantavoLabelPosition labelPosition)
		{
			var preset = new LantavoTechnicalLabelPreset()
			{
				Id = id,
				IconKey = iconKey,
				TagType = LantavoTagType.SystemUser,
				IsActive = true
			};

			var result = preset.SetLocalizedDisplayName(localizationKey, displayName);

			result.Setting.LabelFields = labelFields;
			result.Setting.Position = labelPosition;

			return result;
		}
	}
}
