using System;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

using Ninject;

namespace De.Lantavo.Server
{
	/// <summary>
	/// The <see cref="LantavoEmailPrintPresetManager"/> manages the storage and retrieval of <see cref="LantavoEmailPrintPreset"/>s.
	/// </summary>
	public class LantavoEmailPrintPresetManager : LantavoJobRetrievalPresetManager<LantavoEmailPrintPreset>, ILantavoEmailPrintPresetProvider
	{
		#region Constructors

		#region Ninject

		[Inject]
		public LantavoEmailPrintPresetManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager, ILantavoUserAccountingManager userAccountingManager)
			: base(LantavoChanges.EmailPrintPreset, "email_print_presets.xml", sessionManager, settingManager, userAccountingManager)
		{
			// Initialization is performed in the base.
		}
		#endregion

		#endregion

		#region Methods

		#region Protected

		#region InitSystemUserList

		/// <summary>
		/// Adds the fixed data entries to the <see cref="LantavoPresetManager{TPreset}.SystemUserList"/> which is passed to all users.
		/// </summary>
		/// <exception cref="InvalidOperationException">If <see cref="LantavoPresetManager{TPreset}.SystemUserList"/> is NULL.</exception>
		protected override void InitSystemList()
		{
			// No fixed entries exist for e-mail presets. The method only checks that the list was
			// created.
			if (this.SystemUserList == null)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", nameof(this.SystemUserList)));
			}
		}
		#endregion

		#region FinalizeInitialization

		/// <summary>
		/// see <see cref="LantavoPresetManager{TPreset}.FinalizeInitialization"/>.
		/// </summary>
		protected override void FinalizeInitialization()
		{
			// The base call must run first so the list holds its loaded presets before the loop
			// touches them.
			base.FinalizeInitialization();

			foreach (var emailPreset in this.SystemUserList.InnerList)
			{
				// The keyword dictionary is rebuilt before the handler is installed, so the
				// handler starts from current values.
				emailPreset.Setting.UpdateEmailSendCustomKeywordDictionary();
				emailPreset.Setting.InstallEmailSendCustomKeywordEventHandler();
			}
		}
		#endregion

		#endregion
		#endregion

	}
}
