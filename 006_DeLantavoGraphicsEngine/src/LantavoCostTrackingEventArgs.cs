namespace De.Lantavo.GraphicsEngine
{
	using System;
	using De.Lantavo.Common.Model;

	/// <summary>
	///	 The ink and media that a printed object used.
	/// </summary>
	public class LantavoCostTrackingEventArgs : EventArgs
	{
		/// <summary>
		///	 Initializes the event data.
		/// </summary>
		/// <param name="costTrackingData">The ink and media used.</param>
		/// <param name="printObjectId">The id of the print object.</param>
		public LantavoCostTrackingEventArgs(LantavoCostTrackingData costTrackingData, long printObjectId)
		{
			CostTrackingData = costTrackingData;
			PrintObjectId = printObjectId;
		}

		/// <summary>
		///	 The ink and media used.
		/// </summary>
		public LantavoCostTrackingData CostTrackingData { get; private set; }

		/// <summary>
		///	 The id of the print object.
		/// </summary>
		public long PrintObjectId { get; private set; }
	}
}
