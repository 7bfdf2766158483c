namespace De.Lantavo.GraphicsEngine
{
	using System;
	using System.Collections.Generic;
	using De.Lantavo.Common.Model;

	/// <summary>
	///	 The parameter of dithering a print object into the file the printer output is made from.
	/// </summary>
	public class LantavoGffCommandParameterDither : LantavoGffCommandParameter
	{
		/// <summary>
		///	 Initializes the parameter.
		/// </summary>
		/// <param name="priority">The priority of the command.</param>
		/// <param name="printObject">The print object.</param>
		/// <param name="outputFile">The dithered file that is written.</param>
		/// <param name="iccContainer">The colour management.</param>
		/// <param name="tag">An object the caller identifies the command by.</param>
		/// <param name="fileFormatSetting">The system wide settings of how files are read.</param>
		/// <param name="progressEventHandler">The handler of the progress.</param>
		public LantavoGffCommandParameterDither(LantavoGffCommandPriority priority, LantavoPrintObject printObject, string outputFile, LantavoIccContainer iccContainer, object tag, LantavoFileFormatSetting fileFormatSetting, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
			: base(priority, printObject?.CoreDetail?.LocalFileName, tag)
		{
			PrintObject = printObject;
			OutputFile = outputFile;
			IccContainer = iccContainer;
			FileFormatSetting = fileFormatSetting;
			ProgressEventHandler = progressEventHandler;
		}

		/// <summary>
		///	 The kind of the command.
		/// </summary>
		public override LantavoGffCommandType CommandType => LantavoGffCommandType.Dither;

		/// <summary>
		///	 The print object.
		/// </summary>
		public LantavoPrintObject PrintObject { get; private set; }

		/// <summary>
		///	 The dithered file that is written.
		/// </summary>
		public string OutputFile { get; private set; }

		/// <summary>
		///	 The colour management.
		/// </summary>
		public LantavoIccContainer IccContainer { get; private set; }

		/// <summary>
		///	 The system wide settings of how files are read.
		/// </summary>
		public LantavoFileFormatSetting FileFormatSetting { get; private set; }
	}
}
