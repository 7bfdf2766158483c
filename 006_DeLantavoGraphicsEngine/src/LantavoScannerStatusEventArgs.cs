namespace De.Lantavo.GraphicsEngine
{
	using System;
	using De.Lantavo.Common.Model;

	/// <summary>
	///	 A status the scanner reported.
	/// </summary>
	public class LantavoScannerStatusEventArgs : EventArgs
	{
		/// <summary>
		///	 Initializes the event data.
		/// </summary>
		/// <param name="status">The status.</param>
		public LantavoScannerStatusEventArgs(LantavoScannerStatus status)
		{
			Status = status;
		}

		/// <summary>
		///	 The status.
		/// </summary>
		public LantavoScannerStatus Status { get; private set; }
	}
}
