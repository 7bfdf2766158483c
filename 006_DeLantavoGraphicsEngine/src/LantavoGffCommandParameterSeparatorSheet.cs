namespace De.Lantavo.GraphicsEngine
{
	using System;
	using System.Collections.Generic;
	using De.Lantavo.Common.Model;

	/// <summary>
	///	 The parameter of the printing of a separator sheet.
	/// </summary>
	public class LantavoGffCommandParameterSeparatorSheet : LantavoGffCommandParameter
	{
		/// <summary>
		///	 Initializes the parameter.
		/// </summary>
		/// <param name="priority">The priority of the command.</param>
		/// <param name="printer">The printer.</param>
		/// <param name="printTask">The print task the sheet belongs to.</param>
		/// <param name="text">The text of the sheet.</param>
		/// <param name="height">The height of the sheet in millimetres.</param>
		/// <param name="printModeSetup">Further setup of the print mode.</param>
		/// <param name="tag">An object the caller identifies the command by.</param>
		/// <param name="progressEventHandler">The handler of the progress.</param>
		public LantavoGffCommandParameterSeparatorSheet(LantavoGffCommandPriority priority, LantavoPrinterInfo printer, LantavoPrintTask printTask, string text, double height, string printModeSetup, object tag, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
			: base(priority, null, tag)
		{
			Printer = printer;
			PrintTask = printTask;
			Text = text;
			Height = height;
			PrintModeSetup = printModeSetup;
			ProgressEventHandler = progressEventHandler;
		}

		/// <summary>
		///	 The kind of the command.
		/// </summary>
		public override LantavoGffCommandType CommandType => LantavoGffCommandType.SeparatorSheet;

		/// <summary>
		///	 The printer.
		/// </summary>
		public LantavoPrinterInfo Printer { get; private set; }

		/// <summary>
		///	 The print task the sheet belongs to.
		/// </summary>
		public LantavoPrintTask PrintTask { get; private set; }

		/// <summary>
		///	 The text of the sheet.
		/// </summary>
		public string Text { get; private set; }

		/// <summary>
		///	 The height of the sheet in millimetres.
		/// </summary>
		public double Height { get; private set; }

		/// <summary>
		///	 Further setup of the print mode.
		/// </summary>
		public string PrintModeSetup { get; private set; }
	}
}
