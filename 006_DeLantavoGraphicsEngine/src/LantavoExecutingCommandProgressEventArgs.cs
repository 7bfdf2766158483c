namespace De.Lantavo.GraphicsEngine
{
	using System;
	using De.Lantavo.Common.Model;

	/// <summary>
	///	 The progress of a running graphics engine command.
	/// </summary>
	public class LantavoExecutingCommandProgressEventArgs : EventArgs
	{
		/// <summary>
		///	 Initializes the event data.
		/// </summary>
		/// <param name="commandParameter">The parameter of the command.</param>
		/// <param name="progress">The progress in percent.</param>
		public LantavoExecutingCommandProgressEventArgs(LantavoGffCommandParameter commandParameter, double progress)
		{
			CommandParameter = commandParameter;
			Progress = progress;
		}

		/// <summary>
		///	 The parameter of the command.
		/// </summary>
		public LantavoGffCommandParameter CommandParameter { get; private set; }

		/// <summary>
		///	 The progress in percent.
		/// </summary>
		public double Progress { get; private set; }

		/// <summary>
		///	 Set by a handler to stop the running command.
		/// </summary>
		public bool DoInterrupt { get; set; }
	}
}
