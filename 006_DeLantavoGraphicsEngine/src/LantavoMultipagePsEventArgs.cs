namespace De.Lantavo.GraphicsEngine
{
	using System;
	using De.Lantavo.Common.Model;

	/// <summary>
	///	 A page that the separation of a multipage PostScript or PDF file has written.
	/// </summary>
	public class LantavoMultipagePsEventArgs : EventArgs
	{
		/// <summary>
		///	 Initializes the event data.
		/// </summary>
		/// <param name="pageFilePath">The file the page was written to.</param>
		/// <param name="pageIndex">The index of the page.</param>
		public LantavoMultipagePsEventArgs(string pageFilePath, int pageIndex)
		{
			PageFilePath = pageFilePath;
			PageIndex = pageIndex;
		}

		/// <summary>
		///	 The file the page was written to.
		/// </summary>
		public string PageFilePath { get; private set; }

		/// <summary>
		///	 The index of the page.
		/// </summary>
		public int PageIndex { get; private set; }
	}
}
