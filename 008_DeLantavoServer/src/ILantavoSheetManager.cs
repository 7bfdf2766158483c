using De.Lantavo.Common.Model;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
	/// <summary>
	/// Creates the separator sheets printed before a job or a set, and finds their files by fingerprint.
	/// </summary>
	public interface ILantavoSheetManager
	{
		/// <summary>
		/// Creates the separator sheet of a whole print job.
		/// </summary>
		LantavoSheetData CreateJobSeparator(LantavoWorkflowSetting workflowSetting, IEnumerable<LantavoPrintObject> printObjects, LantavoPrintSet printSet, long jobItemId);

		/// <summary>
		/// Creates the separator sheet of one set of a print job.
		/// </summary>
		LantavoSheetData CreateSetSeparator(LantavoWorkflowSetting workflowSetting, IEnumerable<LantavoPrintObject> printObjects, LantavoPrintSet printSet, long jobItemId, int setNumber);

		/// <summary>
		/// Gives the path of the sheet with the given fingerprint, or <c>null</c> for an unknown one.
		/// </summary>
		string GetFilePoolFilePathByFingerprint(string fileFingerprint);
	}
}
