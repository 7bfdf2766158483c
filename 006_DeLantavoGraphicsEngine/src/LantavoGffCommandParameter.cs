namespace De.Lantavo.GraphicsEngine
{
	using System;

	/// <summary>
	///	 The base of the parameters of every graphics engine command. It is handed between application
	///	 domains by reference, so a command can be watched and interrupted while it runs.
	/// </summary>
	public abstract class LantavoGffCommandParameter : MarshalByRefObject
	{
		/// <summary>
		///	 Initializes the parameter.
		/// </summary>
		/// <param name="priority">The priority of the command.</param>
		/// <param name="inputFile">The file the command reads; null when it reads none.</param>
		/// <param name="tag">An object the caller identifies the command by.</param>
		protected LantavoGffCommandParameter(LantavoGffCommandPriority priority, string inputFile, object tag)
		{
			Priority = priority;
			InputFile = inputFile;
			Tag = tag;
		}

		/// <summary>
		///	 The priority of the command.
		/// </summary>
		public LantavoGffCommandPriority Priority { get; private set; }

		/// <summary>
		///	 The file the command reads.
		/// </summary>
		public string InputFile { get; private set; }

		/// <summary>
		///	 An object the caller identifies the command by.
		/// </summary>
		public object Tag { get; private set; }

		/// <summary>
		///	 The log file the engine wrote for the command; null when it wrote none.
		/// </summary>
		public string LogFile { get; set; }

		/// <summary>
		///	 The kind of the command.
		/// </summary>
		public abstract LantavoGffCommandType CommandType { get; }

		/// <summary>
		///	 The handler of the command's progress; null for none.
		/// </summary>
		public EventHandler<LantavoExecutingCommandProgressEventArgs> ProgressEventHandler { get; protected set; }
	}
}
