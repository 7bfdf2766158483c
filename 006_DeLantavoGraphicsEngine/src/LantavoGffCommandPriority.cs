namespace De.Lantavo.GraphicsEngine
{
	using System.Runtime.Serialization;

	/// <summary>
	///	 The priority of a graphics engine command in the server's queue; the worker runs the command it
	///	 is given at once and passes -1.
	/// </summary>
	[DataContract]
	public enum LantavoGffCommandPriority
	{
		/// <summary>
		///	 Work that waits for everything else (previews, histograms).
		/// </summary>
		[EnumMember]
		Low = 0,

		/// <summary>
		///	 Normal work.
		/// </summary>
		[EnumMember]
		Normal = 1,

		/// <summary>
		///	 Same as Normal.
		/// </summary>
		Nomal = Normal,
	}
}
