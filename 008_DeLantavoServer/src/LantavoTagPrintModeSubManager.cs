/*
 * Supplies the built-in print-mode tags: a preset manager for LantavoPrintModeTag that gives the
 * base a print-mode change value and the file name printmode_tags.xml, then fills the system list
 * with nine fixed entries. Each entry pairs a GraphicsMode (Lineart, Graphics or Photo) with a
 * QualityMode and gets its display name and localization key through SetLocalizedDisplayName.
 */
using System;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Server
{
	internal sealed class LantavoTagPrintModeSubManager : LantavoPresetManager<LantavoPrintModeTag>
	{
		/// <summary>
		/// Does no work of its own; both managers go straight to the base constructor along with
		/// the change value and file name.
		/// </summary>
		[Inject]
		public LantavoTagPrintModeSubManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager) : base(LantavoChanges.TagPrintModeSystemGroupChanged, "printmode_tags.xml", sessionManager, settingManager)
		{
		}

		protected override void InitSystemList()
		{
			// Fails before adding anything if SystemUserList has not been created yet.
			if (SystemUserList == null)
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not already created", "SystemUserList"));

			// Ids 1 to 9 are literals: 1 to 3 are Lineart, 4 to 7 Graphics and 8 to 9 Photo, and
			// the object returned by SetLocalizedDisplayName is the one added.
			SystemUserList.AddListEntry(new LantavoPrintModeTag() { Id = 1, GraphicsMode = "Lineart", QualityMode = "Tech", IsActive = true, TagType = LantavoTagType.SystemUser }.SetLocalizedDisplayName("PrintModeTag_LineTech_Name", "LineTech"));
			SystemUserList.AddListEntry(new LantavoPrintModeTag() { Id = 2, GraphicsMode = "Lineart", QualityMode = "Normal", IsActive = true, TagType = LantavoTagType.SystemUser }.SetLocalizedDisplayName("PrintModeTag_LineNormal_Name", "LineNormal"));
			SystemUserList.AddListEntry(new LantavoPrintModeTag() { Id = 3, GraphicsMode = "Lineart", QualityMode = "Quality", IsActive = true, TagType = LantavoTagType.SystemUser }.SetLocalizedDisplayName("PrintModeTag_Lineart_Name", "LineQuality"));
			SystemUserList.AddListEntry(new LantavoPrintModeTag() { Id = 4, GraphicsMode = "Graphics", QualityMode = "Draft", IsActive = true, TagType = LantavoTagType.SystemUser }.SetLocalizedDisplayName("PrintModeTag_GraphicDraft_Name", "GraphicDraft"));
			SystemUserList.AddListEntry(new LantavoPrintModeTag() { Id = 5, GraphicsMode = "Graphics", QualityMode = "Normal", IsActive = true, TagType = LantavoTagType.SystemUser }.SetLocalizedDisplayName("PrintModeTag_GraphicNormal_Name", "GraphicNormal"));
			SystemUserList.AddListEntry(new LantavoPrintModeTag() { Id = 6, GraphicsMode = "Graphics", QualityMode = "Quality", IsActive = true, TagType = LantavoTagType.SystemUser }.SetLocalizedDisplayName("PrintModeTag_GraphicQuality_Name", "GraphicQuality"));
			SystemUserList.AddListEntry(new LantavoPrintModeTag() { Id = 7, GraphicsMode = "Graphics", QualityMode = "Tech", IsActive = true, TagType = LantavoTagType.SystemUser }.SetLocalizedDisplayName("PrintModeTag_GraphicTech_Name", "GraphicTech"));
			SystemUserList.AddListEntry(new LantavoPrintModeTag() { Id = 8, GraphicsMode = "Photo", QualityMode = "Normal", IsActive = true, TagType = LantavoTagType.SystemUser }.SetLocalizedDisplayName("PrintModeTag_PhotoNormal_Name", "PhotoNormal"));
			SystemUserList.AddListEntry(new LantavoPrintModeTag() { Id = 9, GraphicsMode = "Photo", QualityMode = "Quality", IsActive = true, TagType = LantavoTagType.SystemUser }.SetLocalizedDisplayName("PrintModeTag_PhotoQuality_Name", "PhotoQuality"));
		}
	}
}
