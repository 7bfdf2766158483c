using System;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Helpers;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using Ninject;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace De.Lantavo.Server
{
	/// <summary>
	/// Immutable result of creating a separator sheet. Fingerprint and path must not be null;
	/// width, height and page count are stored as given without range checks.
	/// </summary>
	public class LantavoSheetData
	{
		/// <summary>
		/// Callers in this file pass the computed height as width and the width as height, so the
		/// two values arrive swapped.
		/// </summary>
		public LantavoSheetData(string fingerPrint, string sheetPath, double width, double height, int pageCount)
		{
			FingerPrint = fingerPrint ?? throw new ArgumentNullException(nameof(fingerPrint));
			SheetPath = sheetPath ?? throw new ArgumentNullException(nameof(sheetPath));
			Width = width;
			Height = height;
			PageCount = pageCount;
		}

		/// <summary>
		/// The finger print to the created Separator sheet.
		/// </summary>
		public string FingerPrint { get; }

		/// <summary>
		/// The local path to the created Separator Sheet.
		/// </summary>
		public string SheetPath { get; }

		/// <summary>
		/// The width of the Separator sheet.
		/// </summary>
		public double Width { get; }

		/// <summary>
		/// The height of the Separator sheet.
		/// </summary>
		public double Height { get; }

		/// <summary>
		/// Total page count of the Separator sheet.
		/// </summary>
		public int PageCount { get; }
	}
}
