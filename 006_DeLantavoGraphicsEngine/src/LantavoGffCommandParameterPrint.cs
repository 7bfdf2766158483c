namespace De.Lantavo.GraphicsEngine
{
	using System;
	using System.Collections.Generic;
	using De.Lantavo.Common.Model;

	/// <summary>
	///	 The parameter of the printing of a print task.
	/// </summary>
	public class LantavoGffCommandParameterPrint : LantavoGffCommandParameter
	{
		/// <summary>
		///	 Initializes the parameter.
		/// </summary>
		/// <param name="priority">The priority of the command.</param>
		/// <param name="printer">The printer.</param>
		/// <param name="printTask">The print task.</param>
		/// <param name="addDebugBorderline">Whether a border line is drawn around every object (for tests of the placement).</param>
		/// <param name="printModeSetup">Further setup of the print mode for the printer group.</param>
		/// <param name="tag">An object the caller identifies the command by.</param>
		/// <param name="costTrackingEventHandler">The handler of the cost tracking data of each object.</param>
		/// <param name="progressEventHandler">The handler of the progress.</param>
		public LantavoGffCommandParameterPrint(LantavoGffCommandPriority priority, LantavoPrinterInfo printer, LantavoPrintTask printTask, bool addDebugBorderline, string printModeSetup, object tag, EventHandler<LantavoCostTrackingEventArgs> costTrackingEventHandler, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
			: base(priority, null, tag)
		{
			Printer = printer;
			PrintTask = printTask;
			AddDebugBorderline = addDebugBorderline;
			PrintModeSetup = printModeSetup;
			CostTrackingEventHandler = costTrackingEventHandler;
			ProgressEventHandler = progressEventHandler;
		}

		/// <summary>
		///	 The kind of the command.
		/// </summary>
		public override LantavoGffCommandType CommandType => LantavoGffCommandType.Print;

		/// <summary>
		///	 The printer.
		/// </summary>
		public LantavoPrinterInfo Printer { get; private set; }

		/// <summary>
		///	 The print task.
		/// </summary>
		public LantavoPrintTask PrintTask { get; private set; }

		/// <summary>
		///	 Whether a border line is drawn around every object.
		/// </summary>
		public bool AddDebugBorderline { get; private set; }

		/// <summary>
		///	 Further setup of the print mode.
		/// </summary>
		public string PrintModeSetup { get; private set; }

		/// <summary>
		///	 The handler of the cost tracking data.
		/// </summary>
		public EventHandler<LantavoCostTrackingEventArgs> CostTrackingEventHandler { get; private set; }
	}
}
