namespace De.Lantavo.GraphicsEngine
{
	using System;
	using System.Globalization;
	using System.Linq;
	using De.Lantavo.Common.Model;

	/// <summary>
	///	 Creates the setups the graphics engine sets a scanner up with.
	/// </summary>
	public static class LantavoGraphicsEngineSetupCreatorScan
	{
		/// <summary>
		///	 The general part: which scanner the engine drives.
		/// </summary>
		/// <param name="scannerInfo">The scanner.</param>
		/// <returns>The "general" group.</returns>
		/// <exception cref="ArgumentNullException">If the scannerInfo parameter is NULL</exception>
		public static string GetGeneralParameterGffString(LantavoScannerInfo scannerInfo)
		{
			if (scannerInfo == null)
			{
				throw new ArgumentNullException("scannerInfo");
			}

			return LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
				"general",
				LantavoGraphicsEngineParameterCreator.CreateParameterString("index", scannerInfo.ScannerIndex) +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("name", scannerInfo.ScannerDescription?.DisplayName));
		}

		/// <summary>
		///	 The scanner part: the mechanics the scanner has (largest sheet, colour depth, widths).
		/// </summary>
		/// <param name="scannerInfo">The scanner.</param>
		/// <returns>The "scanner" group.</returns>
		/// <exception cref="ArgumentNullException">If the scannerInfo parameter is NULL</exception>
		public static string GetScannerParameterGffString(LantavoScannerInfo scannerInfo)
		{
			if (scannerInfo == null)
			{
				throw new ArgumentNullException("scannerInfo");
			}

			string widths = string.Empty;
			if (scannerInfo.WidthList != null && scannerInfo.WidthList.Count > 0)
			{
				widths = LantavoGraphicsEngineParameterCreator.CreateParameterString("widths", string.Join(",", scannerInfo.WidthList.Select(width => width.ToString(CultureInfo.InvariantCulture))));
			}

			return LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
				"scanner",
				LantavoGraphicsEngineParameterCreator.CreateParameterString("max_x_mm", scannerInfo.MaximumSize.X) +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("max_y_mm", scannerInfo.MaximumSize.Y) +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("bits", scannerInfo.ColorDepth) +
				widths);
		}

		/// <summary>
		///	 The job part: the additional parameters of the scan job, as the server gives them.
		/// </summary>
		/// <param name="scannerInfo">The scanner.</param>
		/// <param name="additionalJobParameter">The additional parameters; null for none.</param>
		/// <returns>The "job" group.</returns>
		/// <exception cref="ArgumentNullException">If the scannerInfo parameter is NULL</exception>
		public static string GetGffAdditionalScannerJobParameters(LantavoScannerInfo scannerInfo, string additionalJobParameter)
		{
			if (scannerInfo == null)
			{
				throw new ArgumentNullException("scannerInfo");
			}

			return LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
				"job",
				LantavoGraphicsEngineParameterCreator.CreateParameterString("index", scannerInfo.ScannerIndex) +
				LantavoGraphicsEngineParameterCreator.NormalizeString(additionalJobParameter));
		}
	}
}
