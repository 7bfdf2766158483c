namespace De.Lantavo.GraphicsEngine
{
	using System.Runtime.Serialization;
	using De.Lantavo.Common.Model;

	/// <summary>
	///	 One tile of a tiled preview: the part of the page it shows, its scale and the file it is written to.
	/// </summary>
	[DataContract]
	public class LantavoGffPreviewTile
	{
		/// <summary>
		///	 The part of the page, in pixels at the preview's output resolution.
		/// </summary>
		[DataMember]
		public LantavoPixelRectangle Rectangle { get; set; }

		/// <summary>
		///	 The scale of the tile; 1 for none.
		/// </summary>
		[DataMember]
		public double Scaling { get; set; }

		/// <summary>
		///	 The file the tile is written to; a relative name lies in the previews folder under the temporary folder.
		/// </summary>
		[DataMember]
		public string OutputFileName { get; set; }

		/// <summary>
		///	 The type of the file (the engine's writer, such as png).
		/// </summary>
		[DataMember]
		public string OutputFileExtension { get; set; }
	}
}
