namespace De.Lantavo.GraphicsEngine
{
	using System;
	using System.Reflection;
	using System.Runtime.Serialization;

	/// <summary>
	///	 Thrown when a call into the graphics engine fails.
	/// </summary>
	[Serializable]
	public class LantavoGffCallFailedException : Exception
	{
		/// <summary>
		///	 Initializes the exception.
		/// </summary>
		/// <param name="message">The message.</param>
		public LantavoGffCallFailedException(string message)
			: base(message)
		{
		}

		/// <summary>
		///	 Initializes the exception from serialized data (it is handed back to the server).
		/// </summary>
		/// <param name="info">The serialized data.</param>
		/// <param name="context">The source of the data.</param>
		protected LantavoGffCallFailedException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		///	 The message of a failed engine call made by a method: "Graphics engine call Type.Method failed".
		/// </summary>
		/// <param name="method">The method that made the call.</param>
		public static string CallFailedExceptionMessage(MethodBase method)
		{
			string name = method == null ? "(unknown)" : (method.DeclaringType == null ? method.Name : method.DeclaringType.Name + "." + method.Name);
			return "Graphics engine call " + name + " failed";
		}
	}
}
