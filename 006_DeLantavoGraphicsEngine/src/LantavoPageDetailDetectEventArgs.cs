namespace De.Lantavo.GraphicsEngine
{
	using System;
	using De.Lantavo.Common.Model;

	/// <summary>
	///	 A page that the size detection of a file has found.
	/// </summary>
	public class LantavoPageDetailDetectEventArgs : EventArgs
	{
		/// <summary>
		///	 Initializes the event data.
		/// </summary>
		/// <param name="pageDetail">What was found out about the page.</param>
		/// <param name="indexWithinPageDetails">The index of the page among the pages of the file detail.</param>
		/// <param name="tag">The object the caller identifies the detection by.</param>
		public LantavoPageDetailDetectEventArgs(LantavoPageDetail pageDetail, int indexWithinPageDetails, object tag)
		{
			PageDetail = pageDetail;
			IndexWithinPageDetails = indexWithinPageDetails;
			Tag = tag;
		}

		/// <summary>
		///	 What was found out about the page.
		/// </summary>
		public LantavoPageDetail PageDetail { get; private set; }

		/// <summary>
		///	 The index of the page among the pages of the file detail.
		/// </summary>
		public int IndexWithinPageDetails { get; private set; }

		/// <summary>
		///	 The object the caller identifies the detection by.
		/// </summary>
		public object Tag { get; private set; }
	}
}
