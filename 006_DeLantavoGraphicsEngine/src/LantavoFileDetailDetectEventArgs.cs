namespace De.Lantavo.GraphicsEngine
{
	using System;
	using De.Lantavo.Common.Model;

	/// <summary>
	///	 The result, or the first result, of the size detection of a file.
	/// </summary>
	public class LantavoFileDetailDetectEventArgs : EventArgs
	{
		/// <summary>
		///	 Initializes the event data.
		/// </summary>
		/// <param name="fileDetail">What was found out about the file.</param>
		/// <param name="tag">The object the caller identifies the detection by.</param>
		/// <param name="logFile">The log file the engine wrote; empty for none.</param>
		public LantavoFileDetailDetectEventArgs(LantavoFileDetail fileDetail, object tag, string logFile)
		{
			FileDetail = fileDetail;
			Tag = tag;
			LogFile = logFile;
		}

		/// <summary>
		///	 What was found out about the file.
		/// </summary>
		public LantavoFileDetail FileDetail { get; private set; }

		/// <summary>
		///	 The object the caller identifies the detection by.
		/// </summary>
		public object Tag { get; private set; }

		/// <summary>
		///	 The log file the engine wrote; empty for none.
		/// </summary>
		public string LogFile { get; private set; }
	}
}
