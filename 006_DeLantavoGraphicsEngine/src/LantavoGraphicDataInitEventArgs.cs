namespace De.Lantavo.GraphicsEngine
{
	using System;
	using De.Lantavo.Common.Model;

	/// <summary>
	///	 The format of the image rows the engine is about to stream.
	/// </summary>
	public class LantavoGraphicDataInitEventArgs : EventArgs
	{
		/// <summary>
		///	 Initializes the event data.
		/// </summary>
		/// <param name="dataFormat">The format of the rows.</param>
		public LantavoGraphicDataInitEventArgs(LantavoGraphicsDataFormat dataFormat)
		{
			DataFormat = dataFormat;
		}

		/// <summary>
		///	 The format of the rows.
		/// </summary>
		public LantavoGraphicsDataFormat DataFormat { get; private set; }
	}
}
