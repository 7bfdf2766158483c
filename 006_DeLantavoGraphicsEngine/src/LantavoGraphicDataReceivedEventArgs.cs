namespace De.Lantavo.GraphicsEngine
{
	using System;
	using De.Lantavo.Common.Model;

	/// <summary>
	///	 A block of image data the engine streams.
	/// </summary>
	public class LantavoGraphicDataReceivedEventArgs : EventArgs
	{
		/// <summary>
		///	 Initializes the event data.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="endOfData">Whether it is the last block.</param>
		public LantavoGraphicDataReceivedEventArgs(byte[] data, bool endOfData)
		{
			Data = data;
			EndOfData = endOfData;
		}

		/// <summary>
		///	 The data.
		/// </summary>
		public byte[] Data { get; private set; }

		/// <summary>
		///	 Whether it is the last block.
		/// </summary>
		public bool EndOfData { get; private set; }
	}
}
