namespace De.Lantavo.GraphicsEngine
{
	/// <summary>
	///	 Creates graphics engine instances.
	/// </summary>
	public interface ILantavoGraphicsEngineAbstractFactory
	{
		/// <summary>
		///	 Creates and loads a graphics engine; the caller owns and disposes it.
		/// </summary>
		/// <returns>The engine.</returns>
		ILantavoGraphicsEngineCore CreateGraphicsEngineCoreInstance();
	}
}
