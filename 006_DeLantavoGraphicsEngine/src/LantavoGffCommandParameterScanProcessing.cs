namespace De.Lantavo.GraphicsEngine
{
	using System;
	using De.Lantavo.Common.Model;

	/// <summary>
	///	 The parameter of processing a scanned file into its output file (filters, stamp, rotation,
	///	 border, file format).
	/// </summary>
	public class LantavoGffCommandParameterScanProcessing : LantavoGffCommandParameter
	{
		/// <summary>
		///	 Initializes the parameter.
		/// </summary>
		/// <param name="priority">The priority of the command.</param>
		/// <param name="inputFile">The scanned file.</param>
		/// <param name="jobFile">The scan job's file with its scan setting.</param>
		/// <param name="outputFile">The file that is written.</param>
		/// <param name="extractedIccProfileFileName">The ICC profile written into the output; null for none.</param>
		/// <param name="stampSetting">The stamp.</param>
		/// <param name="doDemoStamp">Whether the evaluation stamp is put on the output.</param>
		/// <param name="additionalBorder">A border added around the scan; null for none.</param>
		/// <param name="doAppend">Whether the output is appended to an existing file (multipage).</param>
		/// <param name="tag">An object the caller identifies the command by.</param>
		/// <param name="progressEventHandler">The handler of the progress.</param>
		public LantavoGffCommandParameterScanProcessing(LantavoGffCommandPriority priority, string inputFile, LantavoJobFile jobFile, string outputFile, string extractedIccProfileFileName,
														LantavoStampSetting stampSetting, bool doDemoStamp, LantavoMillimeterBorder additionalBorder, bool doAppend, object tag,
														EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
			: base(priority, inputFile, tag)
		{
			JobFile = jobFile;
			OutputFile = outputFile;
			ExtractedIccProfileFileName = extractedIccProfileFileName;
			StampSetting = stampSetting;
			DoDemoStamp = doDemoStamp;
			AdditionalBorder = additionalBorder;
			DoAppend = doAppend;
			ProgressEventHandler = progressEventHandler;
		}

		/// <summary>
		///	 The kind of the command.
		/// </summary>
		public override LantavoGffCommandType CommandType => LantavoGffCommandType.ScanProcessing;

		/// <summary>
		///	 The scan job's file.
		/// </summary>
		public LantavoJobFile JobFile { get; private set; }

		/// <summary>
		///	 The file that is written.
		/// </summary>
		public string OutputFile { get; private set; }

		/// <summary>
		///	 The ICC profile written into the output.
		/// </summary>
		public string ExtractedIccProfileFileName { get; private set; }

		/// <summary>
		///	 The stamp.
		/// </summary>
		public LantavoStampSetting StampSetting { get; private set; }

		/// <summary>
		///	 Whether the evaluation stamp is put on the output.
		/// </summary>
		public bool DoDemoStamp { get; private set; }

		/// <summary>
		///	 A border added around the scan.
		/// </summary>
		public LantavoMillimeterBorder AdditionalBorder { get; private set; }

		/// <summary>
		///	 Whether the output is appended to an existing file.
		/// </summary>
		public bool DoAppend { get; private set; }
	}
}
