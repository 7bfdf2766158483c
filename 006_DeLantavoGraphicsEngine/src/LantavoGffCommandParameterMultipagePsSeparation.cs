namespace De.Lantavo.GraphicsEngine
{
	using System;
	using System.Collections.Generic;
	using De.Lantavo.Common.Model;

	/// <summary>
	///	 The parameter of splitting a multipage PostScript or PDF file into one file per page.
	/// </summary>
	public class LantavoGffCommandParameterMultipagePsSeparation : LantavoGffCommandParameter
	{
		/// <summary>
		///	 Initializes the parameter.
		/// </summary>
		/// <param name="priority">The priority of the command.</param>
		/// <param name="printObject">The print object of the file.</param>
		/// <param name="iccSetting">The colour management.</param>
		/// <param name="tag">An object the caller identifies the command by.</param>
		/// <param name="fileFormatSetting">The system wide settings of how files are read.</param>
		public LantavoGffCommandParameterMultipagePsSeparation(LantavoGffCommandPriority priority, LantavoPrintObject printObject, LantavoIccContainer iccSetting, object tag, LantavoFileFormatSetting fileFormatSetting)
			: base(priority, printObject?.CoreDetail?.LocalFileName, tag)
		{
			PrintObject = printObject;
			IccSetting = iccSetting;
			FileFormatSetting = fileFormatSetting;
		}

		/// <summary>
		///	 The kind of the command.
		/// </summary>
		public override LantavoGffCommandType CommandType => LantavoGffCommandType.MultipagePsSeparation;

		/// <summary>
		///	 The print object of the file.
		/// </summary>
		public LantavoPrintObject PrintObject { get; private set; }

		/// <summary>
		///	 The colour management.
		/// </summary>
		public LantavoIccContainer IccSetting { get; private set; }

		/// <summary>
		///	 The system wide settings of how files are read.
		/// </summary>
		public LantavoFileFormatSetting FileFormatSetting { get; private set; }
	}
}
