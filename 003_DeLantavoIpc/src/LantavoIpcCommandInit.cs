namespace De.Lantavo.Ipc {
    using System;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Loads the graphics engine of the worker with the engine wide settings; answered by a finished reply.
    /// </summary>
    [Serializable]
    public class LantavoIpcCommandInit : LantavoIpcCommandBase {
        /// <summary>
        /// The antialiasing of PostScript text.
        /// </summary>
        public LantavoPostscriptAntialiasingMode TextAlphaBits { get; set; }

        /// <summary>
        /// The antialiasing of PostScript graphics.
        /// </summary>
        public LantavoPostscriptAntialiasingMode GraphicsAlphaBits { get; set; }

        /// <summary>
        /// Whether PostScript is aligned to pixels.
        /// </summary>
        public bool AlignToPixels { get; set; }

        /// <summary>
        /// How the thinnest PostScript line is chosen.
        /// </summary>
        public int MinimumLineWidthMode { get; set; }

        /// <summary>
        /// Whether PostScript delayed binding is suppressed.
        /// </summary>
        public bool SuppressDelayBind { get; set; }

        /// <summary>
        /// The largest text the engine renders as text.
        /// </summary>
        public int MaximumTextRenderSize { get; set; }

        /// <summary>
        /// Whether the extended gamut check is used.
        /// </summary>
        public bool UseCheckGamut2 { get; set; }

        /// <summary>
        /// The directory of the graphics engine.
        /// </summary>
        public string GraphicsEnginePath { get; set; }

        /// <summary>
        /// The directory of the engine's data files.
        /// </summary>
        public string GraphicsEngineDataPath { get; set; }

        /// <summary>
        /// The directory of the engine's call logs; null for the temp directory, empty for none.
        /// </summary>
        public string GraphicsEngineDebugPath { get; set; }

        /// <summary>
        /// Whether the engine logs verbosely.
        /// </summary>
        public bool VerboseMode { get; set; }
    }
}
