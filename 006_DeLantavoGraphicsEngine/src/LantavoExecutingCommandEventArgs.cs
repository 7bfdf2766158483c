namespace De.Lantavo.GraphicsEngine
{
	using System;

	/// <summary>
	///	 The end of a graphics engine command that the server's command manager ran, successful or failed.
	/// </summary>
	public class LantavoExecutingCommandEventArgs : EventArgs
	{
		/// <summary>
		///	 Initializes the event data.
		/// </summary>
		/// <param name="commandParameter">The parameter of the command.</param>
		public LantavoExecutingCommandEventArgs(LantavoGffCommandParameter commandParameter)
		{
			CommandParameter = commandParameter;
		}

		/// <summary>
		///	 The parameter of the command.
		/// </summary>
		public LantavoGffCommandParameter CommandParameter { get; private set; }
	}
}
