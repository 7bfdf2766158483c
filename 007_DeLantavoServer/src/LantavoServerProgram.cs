namespace De.Lantavo.Server
{
	#region namespaces

	using System;
	using System.Configuration;
	using System.Globalization;
	using System.Threading;

	using De.Lantavo.Common;

	#endregion namespaces

	/// <summary>
	/// The server's start: reads App.config, starts the server and runs until it is told to stop (Ctrl+C, SIGTERM).
	/// </summary>
	public static class LantavoServerProgram
	{
		/// <summary>
		/// Starts the server.
		/// </summary>
		public static int Main()
		{
			var settings = ConfigurationManager.AppSettings;
			var serverType = (LantavoServerType)Enum.Parse(typeof(LantavoServerType), settings["ServerType"]);
			var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (sender, e) =>
			{
				e.Cancel = true;
				stop.Set();
			};
			WaitForTermination(stop);

			using (var host = new LantavoServerHost(serverType, bool.Parse(settings["UseEncryption"])))
			{
				host.Start(settings["ServiceHostName"], int.Parse(settings["ServicePort"], CultureInfo.InvariantCulture), bool.Parse(settings["UseTransportSecurity"]));
				Console.WriteLine("Lantavo server listening on {0}; Ctrl+C stops it.", host.Address);
				stop.Wait();
				Console.WriteLine("Lantavo server stopping.");
			}

			return 0;
		}

		/// <summary>
		/// Under Mono, sets the event when the process gets SIGTERM (through Mono.Posix, which only Mono has).
		/// </summary>
		private static void WaitForTermination(ManualResetEventSlim stop)
		{
			var signalType = Type.GetType("Mono.Unix.UnixSignal, Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
			if (signalType == null)
			{
				return;
			}

			var signum = Enum.Parse(signalType.Assembly.GetType("Mono.Unix.Native.Signum"), "SIGTERM");
			var signal = (WaitHandle)Activator.CreateInstance(signalType, signum);
			new Thread(() =>
			{
				signal.WaitOne();
				stop.Set();
			})
			{ IsBackground = true }.Start();
		}
	}
}
