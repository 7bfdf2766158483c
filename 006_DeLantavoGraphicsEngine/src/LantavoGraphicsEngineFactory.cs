using De.Lantavo.Common;

namespace De.Lantavo.GraphicsEngine
{
	/// <summary>
	///  LantavoGraphicsEngineFactory Factory
	/// </summary>
	public class LantavoGraphicsEngineFactory : ILantavoGraphicsEngineAbstractFactory
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the LantavoGraphicsEngineFactory class.
		/// </summary>
		/// <param name="graphicsEngineDirectory">Full graphics engine directory name</param>
		/// <param name="graphicsEngineDataDirectory">Full graphics engine data directory name</param>
		/// <param name="graphicsEngineDebugPath">The path for graphics engines debugging e.g. "D:\\temp". Specifing NULL enables some. Specifing Empty will turn off the debugging.</param>
		/// <param name="verboseMode">TRUE if engines are running in verbose mode; otherwise FALSE</param>
		public LantavoGraphicsEngineFactory(string graphicsEngineDirectory, string graphicsEngineDataDirectory, string graphicsEngineDebugPath, bool verboseMode)
		{
			// Values are only stored here and handed unchanged to every engine created later.
			_graphicsEngineDirectory = graphicsEngineDirectory;
			_graphicsEngineDataDirectory = graphicsEngineDataDirectory;
			_graphicsEngineDebugPath = graphicsEngineDebugPath;
			_verboseMode = verboseMode;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Creates a core processing instance
		/// </summary>
		/// <returns>ILantavoGraphicsEngine</returns>
		public ILantavoGraphicsEngineCore CreateGraphicsEngineCoreInstance()
		{
			// Each call loads a new engine instance; the caller owns it and must dispose it.
			return CreateGraphicsEngineCoreInstanceInternal();
		}

		/// <summary>
		/// Creates a core processing instance
		/// </summary>
		/// <returns>LantavoGraphicsEngineCore</returns>
		private LantavoGraphicsEngineCore CreateGraphicsEngineCoreInstanceInternal()
		{
			// If the constructor throws, the engine is never assigned; dispose is cleared on
			// success so finally disposes nothing.
			LantavoGraphicsEngineCore dispose = null;
			LantavoGraphicsEngineCore engine = null;

			try
			{
				dispose = new LantavoGraphicsEngineCore(this._graphicsEngineDirectory, this._graphicsEngineDataDirectory, this._graphicsEngineDebugPath, this._verboseMode);
				engine = dispose;
				dispose = null;
			}
			finally
			{
				// Only disposes when the assignment to engine did not complete, so a returned
				// instance is never disposed here.
				dispose?.Dispose();
			}

			return engine;
		}

		#endregion

		#region Fields

		private readonly string _graphicsEngineDirectory;
		private readonly string _graphicsEngineDataDirectory;
		private readonly string _graphicsEngineDebugPath;
		private readonly bool _verboseMode;

		#endregion
	}
}
