/*
 * Supplies the built-in media tags: a preset manager for LantavoTag that gives the base a media
 * change value and the file name media_tags.xml, then fills the system list with thirteen fixed
 * entries. Each entry is active, has type SystemUser, and carries a display name plus a
 * localization key of the form Tag_<name>_Name.
 */
using System;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Server
{
	internal sealed class LantavoTagMediaSubManager : LantavoPresetManager<LantavoTag>
	{
		/// <summary>
		/// Has the same value, 1, as MediaTagBond.
		/// </summary>
		public const int DefaultTagMediaModeId = 1;


		/// <summary>
		/// Named ids for six of the built-in tags; the other seven entries below use the literal
		/// ids 4, 7, 8 and 10 to 13.
		/// </summary>
		public const int MediaTagBond = 1;
		public const int MediaTagPlain = 2;
		public const int MediaTagCoated = 3;
		public const int MediaTagVellum = 5;
		public const int MediaTagFilm = 6;
		public const int MediaTagGlossy = 9;


		/// <summary>
		/// Does no work of its own; both managers go straight to the base constructor along with
		/// the change value and file name.
		/// </summary>
		[Inject]
		public LantavoTagMediaSubManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager) : base(LantavoChanges.TagMediaSystemGroupChanged, "media_tags.xml", sessionManager, settingManager)
		{
		}

		protected override void InitSystemList()
		{
			// SystemUserList must already exist when this runs; otherwise the method throws before
			// adding anything.
			if (SystemUserList == null)
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not already created", "SystemUserList"));

			// Ids run from 1 to 13 with no gaps or repeats and mix the named constants with
			// literals; for example, Coated is 3 through MediaTagCoated and HeavyCoated is the
			// literal 4.
			SystemUserList.AddListEntry(new LantavoTag() { Id = MediaTagBond, DisplayName = "Bond", LocalizationKey = "Tag_Bond_Name", IsActive = true, TagType = LantavoTagType.SystemUser });
			SystemUserList.AddListEntry(new LantavoTag() { Id = MediaTagPlain, DisplayName = "Plain", LocalizationKey = "Tag_Plain_Name", IsActive = true, TagType = LantavoTagType.SystemUser });
			SystemUserList.AddListEntry(new LantavoTag() { Id = MediaTagCoated, DisplayName = "Coated", LocalizationKey = "Tag_Coated_Name", IsActive = true, TagType = LantavoTagType.SystemUser });
			SystemUserList.AddListEntry(new LantavoTag() { Id = 4, DisplayName = "HeavyCoated", LocalizationKey = "Tag_HeavyCoated_Name", IsActive = true, TagType = LantavoTagType.SystemUser });
			SystemUserList.AddListEntry(new LantavoTag() { Id = MediaTagVellum, DisplayName = "Vellum", LocalizationKey = "Tag_Vellum_Name", IsActive = true, TagType = LantavoTagType.SystemUser });
			SystemUserList.AddListEntry(new LantavoTag() { Id = MediaTagFilm, DisplayName = "Film", LocalizationKey = "Tag_Film_Name", IsActive = true, TagType = LantavoTagType.SystemUser });
			SystemUserList.AddListEntry(new LantavoTag() { Id = 7, DisplayName = "GlossyFilm", LocalizationKey = "Tag_GlossyFilm_Name", IsActive = true, TagType = LantavoTagType.SystemUser });
			SystemUserList.AddListEntry(new LantavoTag() { Id = 8, DisplayName = "MatteFilm", LocalizationKey = "Tag_MatteFilm_Name", IsActive = true, TagType = LantavoTagType.SystemUser });
			// Glossy takes id 9 from MediaTagGlossy, which falls between the literal 8 for
			// MatteFilm and 10 for SemiGlossy.
			SystemUserList.AddListEntry(new LantavoTag() { Id = MediaTagGlossy, DisplayName = "Glossy", LocalizationKey = "Tag_Glossy_Name", IsActive = true, TagType = LantavoTagType.SystemUser });
			SystemUserList.AddListEntry(new LantavoTag() { Id = 10, DisplayName = "SemiGlossy", LocalizationKey = "Tag_SemiGlossy_Name", IsActive = true, TagType = LantavoTagType.SystemUser });
			SystemUserList.AddListEntry(new LantavoTag() { Id = 11, DisplayName = "Backlit", LocalizationKey = "Tag_Backlit_Name", IsActive = true, TagType = LantavoTagType.SystemUser });
			SystemUserList.AddListEntry(new LantavoTag() { Id = 12, DisplayName = "Outdoor", LocalizationKey = "Tag_Outdoor_Name", IsActive = true, TagType = LantavoTagType.SystemUser });
			SystemUserList.AddListEntry(new LantavoTag() { Id = 13, DisplayName = "Adhesive", LocalizationKey = "Tag_Adhesive_Name", IsActive = true, TagType = LantavoTagType.SystemUser });
		}
	}
}
