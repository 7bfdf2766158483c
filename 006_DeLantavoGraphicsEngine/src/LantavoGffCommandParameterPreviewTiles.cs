namespace De.Lantavo.GraphicsEngine
{
	using System;
	using System.Collections.Generic;
	using De.Lantavo.Common.Model;

	/// <summary>
	///	 The parameter of a preview of a page written as tiles, with the page's stamp and filters applied.
	/// </summary>
	public class LantavoGffCommandParameterPreviewTiles : LantavoGffCommandParameterExtended
	{
		/// <summary>
		///	 Initializes the parameter.
		/// </summary>
		/// <param name="gffCommandPriority">The priority of the command.</param>
		/// <param name="inputFileName">The file that is read.</param>
		/// <param name="filetype">The type of the file.</param>
		/// <param name="colorSpace">The colour space the preview is made in.</param>
		/// <param name="imageDataFormat">The format of a raster file.</param>
		/// <param name="pageIndex">The index of the page.</param>
		/// <param name="pageSize">The part of the page that is read.</param>
		/// <param name="tag">An object the caller identifies the command by.</param>
		/// <param name="pixelWidth">The largest width of the whole preview in pixels; -1 keeps the size.</param>
		/// <param name="pixelHeight">The largest height of the whole preview in pixels; -1 keeps the size.</param>
		/// <param name="tiles">The tiles.</param>
		/// <param name="maximumResolution">The resolution the page is read at.</param>
		/// <param name="progress">The handler of the progress.</param>
		/// <param name="outputResolution">The resolution of the tiles.</param>
		/// <param name="hpglSetting">How HP-GL is read; null for the defaults.</param>
		/// <param name="psSetting">How PostScript and PDF are rendered; null for the defaults.</param>
		/// <param name="fileFormatSetting">The system wide settings of how files are read.</param>
		/// <param name="stampSetting">The stamp; null for none.</param>
		/// <param name="outputColorMode">The colour mode of the preview.</param>
		/// <param name="scanPassCacheIdentifier">The engine's cache of the detection pass; empty for none.</param>
		/// <param name="printWhiteStepFactor">The factor of the white steps of printing.</param>
		/// <param name="trapWidthFactor">The factor of the trap width.</param>
		/// <param name="pageSizeMMWithoutEdging">The size of the page without its edging.</param>
		/// <param name="colorOutputProofEnabled">Whether the preview proofs colour output.</param>
		public LantavoGffCommandParameterPreviewTiles(
			LantavoGffCommandPriority gffCommandPriority,
			string inputFileName,
			LantavoFileType filetype,
			LantavoColorManagementColorSpace colorSpace,
			LantavoImageDataFormat imageDataFormat,
			int pageIndex,
			LantavoMillimeterRectangle pageSize,
			object tag,
			long pixelWidth,
			long pixelHeight,
			IEnumerable<LantavoGffPreviewTile> tiles,
			LantavoResolution maximumResolution,
			EventHandler<LantavoExecutingCommandProgressEventArgs> progress,
			LantavoResolution outputResolution,
			LantavoHpglSetting hpglSetting,
			LantavoPsSetting psSetting,
			LantavoFileFormatSetting fileFormatSetting,
			LantavoStampSetting stampSetting,
			LantavoColorMode outputColorMode,
			string scanPassCacheIdentifier,
			double printWhiteStepFactor,
			double trapWidthFactor,
			LantavoMillimeterSize pageSizeMMWithoutEdging,
			bool colorOutputProofEnabled)
			: base(gffCommandPriority, inputFileName, filetype, imageDataFormat, pageIndex, pageSize, tag, maximumResolution)
		{
			ColorSpace = colorSpace;
			PreviewWidth = pixelWidth;
			PreviewHeight = pixelHeight;
			Tiles = tiles;
			ProgressEventHandler = progress;
			OutputResolution = outputResolution;
			HpglSetting = hpglSetting;
			PsSetting = psSetting;
			FileFormatSetting = fileFormatSetting;
			StampSetting = stampSetting;
			ColorMode = outputColorMode;
			ScanPassCache = scanPassCacheIdentifier;
			PrintWhiteStepFactor = printWhiteStepFactor;
			TrapWidthFactor = trapWidthFactor;
			PageSizeMMWithoutEdging = pageSizeMMWithoutEdging;
			ColorOutputProofEnabled = colorOutputProofEnabled;
		}

		/// <summary>
		///	 Initializes the parameter as the worker receives it.
		/// </summary>
		/// <param name="gffCommandPriority">The priority of the command.</param>
		/// <param name="inputFileName">The file that is read.</param>
		/// <param name="filetype">The type of the file.</param>
		/// <param name="colorSpace">The colour space of the preview.</param>
		/// <param name="imageDataFormat">The format of a raster file.</param>
		/// <param name="pageIndex">The index of the page.</param>
		/// <param name="pageSize">The part of the page that is previewed.</param>
		/// <param name="tag">An object the caller identifies the command by.</param>
		/// <param name="pixelWidth">The largest width of the preview in pixels; -1 for any.</param>
		/// <param name="pixelHeight">The largest height of the preview in pixels; -1 for any.</param>
		/// <param name="tiles">The tiles that are written.</param>
		/// <param name="maximumResolution">The resolution the page is read at.</param>
		/// <param name="progress">The handler of the progress.</param>
		/// <param name="outputResolution">The resolution the tile rectangles are given in.</param>
		/// <param name="hpglSetting">How HP-GL is read.</param>
		/// <param name="psSetting">How PostScript and PDF are rendered.</param>
		/// <param name="fileFormatSetting">The system wide settings of how files are read.</param>
		/// <param name="stampSetting">The stamp; null for none.</param>
		/// <param name="stampExtraOffset">An extra offset of the stamp; null for none.</param>
		/// <param name="outputColorMode">The colour mode of the preview.</param>
		/// <param name="scanPassCacheIdentifier">The engine's cache of the detection pass; empty for none.</param>
		/// <param name="iccContainer">The colour management; null for none.</param>
		/// <param name="scanQualitySetting">The scan setting of a scanned page; null for a printed page.</param>
		/// <param name="printQualitySetting">The print quality whose filters the preview shows; null for none.</param>
		/// <param name="outputSizeToCurrentSizeRatio">The ratio of the output size to the page size.</param>
		/// <param name="scaling">The scaling of the page.</param>
		public LantavoGffCommandParameterPreviewTiles(
			LantavoGffCommandPriority gffCommandPriority,
			string inputFileName,
			LantavoFileType filetype,
			LantavoColorManagementColorSpace colorSpace,
			LantavoImageDataFormat imageDataFormat,
			int pageIndex,
			LantavoMillimeterRectangle pageSize,
			object tag,
			long pixelWidth,
			long pixelHeight,
			IEnumerable<LantavoGffPreviewTile> tiles,
			LantavoResolution maximumResolution,
			EventHandler<LantavoExecutingCommandProgressEventArgs> progress,
			LantavoResolution outputResolution,
			LantavoHpglSetting hpglSetting,
			LantavoPsSetting psSetting,
			LantavoFileFormatSetting fileFormatSetting,
			LantavoStampSetting stampSetting,
			LantavoMillimeterSize stampExtraOffset,
			LantavoColorMode outputColorMode,
			string scanPassCacheIdentifier,
			LantavoIccContainer iccContainer,
			LantavoScanSetting scanQualitySetting,
			LantavoPrintQualitySetting printQualitySetting,
			double outputSizeToCurrentSizeRatio,
			double scaling)
			: this(gffCommandPriority, inputFileName, filetype, colorSpace, imageDataFormat, pageIndex, pageSize, tag, pixelWidth, pixelHeight, tiles, maximumResolution, progress,
				   outputResolution, hpglSetting, psSetting, fileFormatSetting, stampSetting, outputColorMode, scanPassCacheIdentifier, 0, 0, null, false)
		{
			StampExtraOffset = stampExtraOffset;
			IccContainer = iccContainer;
			ScanQualitySetting = scanQualitySetting;
			PrintQualitySetting = printQualitySetting;
			OutputSizeToCurrentSizeRatio = outputSizeToCurrentSizeRatio;
			Scaling = scaling;
		}

		/// <summary>
		///	 The kind of the command.
		/// </summary>
		public override LantavoGffCommandType CommandType => LantavoGffCommandType.Preview;

		/// <summary>
		///	 The largest width of the whole preview in pixels; -1 keeps the size.
		/// </summary>
		public long PreviewWidth { get; private set; }

		/// <summary>
		///	 The largest height of the whole preview in pixels; -1 keeps the size.
		/// </summary>
		public long PreviewHeight { get; private set; }

		/// <summary>
		///	 The tiles.
		/// </summary>
		public IEnumerable<LantavoGffPreviewTile> Tiles { get; private set; }

		/// <summary>
		///	 The resolution of the tiles.
		/// </summary>
		public LantavoResolution OutputResolution { get; private set; }

		/// <summary>
		///	 The stamp; null for none.
		/// </summary>
		public LantavoStampSetting StampSetting { get; private set; }

		/// <summary>
		///	 The factor of the white steps of printing.
		/// </summary>
		public double PrintWhiteStepFactor { get; private set; }

		/// <summary>
		///	 The factor of the trap width.
		/// </summary>
		public double TrapWidthFactor { get; private set; }

		/// <summary>
		///	 The size of the page without its edging.
		/// </summary>
		public LantavoMillimeterSize PageSizeMMWithoutEdging { get; private set; }

		/// <summary>
		///	 Whether the preview proofs colour output.
		/// </summary>
		public bool ColorOutputProofEnabled { get; private set; }

		/// <summary>
		///	 An extra offset of the stamp.
		/// </summary>
		public LantavoMillimeterSize StampExtraOffset { get; private set; }

		/// <summary>
		///	 The scan setting of a scanned page.
		/// </summary>
		public LantavoScanSetting ScanQualitySetting { get; private set; }

		/// <summary>
		///	 The print quality whose filters the preview shows.
		/// </summary>
		public LantavoPrintQualitySetting PrintQualitySetting { get; private set; }

		/// <summary>
		///	 The ratio of the output size to the page size.
		/// </summary>
		public double OutputSizeToCurrentSizeRatio { get; private set; }

		/// <summary>
		///	 The scaling of the page.
		/// </summary>
		public double Scaling { get; private set; }
	}
}
