namespace De.Lantavo.Server
{
	#region namespaces

	using System;
	using System.Linq;
	using System.ServiceModel;
	using System.ServiceModel.Channels;
	using System.ServiceModel.Description;

	using Ninject;

	using De.Lantavo.Common;
	using De.Lantavo.Common.Model;

	#endregion namespaces

	/// <summary>
	/// The running server: the kernel with the server's managers, created and initialized in the order their
	/// dependencies imply, and the WCF host of <see cref="LantavoServerCore"/> on net.tcp.
	/// </summary>
	public sealed class LantavoServerHost : IDisposable
	{
		private ServiceHost _serviceHost;

		/// <summary>
		/// Creates the kernel with the server's bindings.
		/// </summary>
		/// <param name="serverType">The type of the server.</param>
		/// <param name="useEncryption">Whether the user accounting keeps a changing session salt.</param>
		public LantavoServerHost(LantavoServerType serverType, bool useEncryption)
		{
			Kernel = new StandardKernel(new LantavoServerModule(serverType, useEncryption));
		}

		/// <summary>
		/// The kernel that holds the server's managers.
		/// </summary>
		public IKernel Kernel { get; }

		/// <summary>
		/// The address the service listens on; null until it is opened.
		/// </summary>
		public Uri Address { get; private set; }

		/// <summary>
		/// Initializes the managers, starts those that run by themselves and opens the service on net.tcp.
		/// </summary>
		/// <param name="hostName">The host name or address to listen on.</param>
		/// <param name="port">The port to listen on.</param>
		/// <param name="useTransportSecurity">Whether the channel uses Windows transport security.</param>
		public void Start(string hostName, int port, bool useTransportSecurity)
		{
			InitializeManagers();

			var binding = CreateBinding(useTransportSecurity);
			Address = new UriBuilder(Uri.UriSchemeNetTcp, hostName, port, "LantavoServer").Uri;
			_serviceHost = new ServiceHost(typeof(LantavoServerCore), Address);
			LantavoTaskOperationBehavior.Apply(_serviceHost.AddServiceEndpoint(typeof(ILantavoService), binding, string.Empty));
			foreach (var operation in _serviceHost.Description.Endpoints[0].Contract.Operations)
			{
				var serializer = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
				if (serializer == null)
				{
					serializer = new DataContractSerializerOperationBehavior(operation);
					operation.Behaviors.Add(serializer);
				}

				serializer.DataContractSurrogate = new LantavoWritableCollectionSurrogate();
			}

			_serviceHost.Description.Behaviors.Add(new LantavoNinjectServiceBehavior(Kernel));
			_serviceHost.Open();
			LantavoTracer.TraceInfo("Server listening on {0}.", Address);
		}

		/// <summary>
		/// The net.tcp binding of the service and its clients: messages of any size, no transaction flow (whose
		/// channels leave a finished transaction scope behind on the thread that opened them under Mono), and the
		/// service's session channels sorting the replies to callbacks from the client's requests
		/// (<see cref="LantavoCallbackReplyBindingElement"/>).
		/// </summary>
		/// <param name="useTransportSecurity">Whether the channel uses Windows transport security.</param>
		public static Binding CreateBinding(bool useTransportSecurity)
		{
			var binding = new NetTcpBinding(useTransportSecurity ? SecurityMode.Transport : SecurityMode.None)
			{
				MaxReceivedMessageSize = int.MaxValue,
				MaxBufferSize = int.MaxValue,
				ReceiveTimeout = TimeSpan.MaxValue,
				SendTimeout = TimeSpan.FromMinutes(1)
			};
			binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
			binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
			binding.ReaderQuotas.MaxDepth = 256;
			var elements = binding.CreateBindingElements().Where(x => !(x is TransactionFlowBindingElement)).ToList();
			elements.Insert(0, new LantavoCallbackReplyBindingElement());
			return new CustomBinding(elements) { ReceiveTimeout = binding.ReceiveTimeout, SendTimeout = binding.SendTimeout };
		}

		/// <summary>
		/// Tells the clients that the server shuts down, closes the service and disposes the managers.
		/// </summary>
		public void Dispose()
		{
			if (_serviceHost != null)
			{
				try
				{
					Kernel.Get<ILantavoSessionManager>().InformAllClientsExceptMonitorAboutServerShutdown(LantavoShutdownReason.ShutdownApplication);
					_serviceHost.Close(TimeSpan.FromSeconds(5));
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceException(ex);
					_serviceHost.Abort();
				}
				_serviceHost = null;
			}

			Kernel.Dispose();
		}

		/// <summary>
		/// Creates the folders of the data folder, as the server's installation does (the static printers' folder is left to the
		/// target manager, which fills a new one from the server's folder), and initializes the managers.
		/// </summary>
		private void InitializeManagers()
		{
			Kernel.Get<ILantavoSessionManager>().Initialize();
			var settingManager = Kernel.Get<ILantavoSettingManager>();
			LantavoLogFileManager.TryCreateProgramDataFiles(settingManager.ServerDataDirectory);
			var setting = settingManager.ServerSetting;
			foreach (var directory in new[]
			{
				setting.FilePoolDirectory, setting.SheetDirectory, setting.PreviewDirectory, setting.GraphicsEngineDataPath, setting.GraphicsEngineDebugPath,
				setting.JobDataDirectory, setting.PrinterDirectory, setting.ScannerDirectory, setting.StaticScannerDirectory,
				setting.UpdateRepository, setting.PluginDirectory, setting.DatabaseDirectory, setting.ResourceDirectory, setting.AccountingLogDirectory,
				setting.MailboxDirectory
			})
			{
				LantavoNewTools.CheckOrCreateDirectory(directory);
			}

			Kernel.Get<ILantavoTargetManager>().Initialize();
			Kernel.Get<ILantavoTagManager>().Initialize();
			Kernel.Get<ILantavoMediaManager>().Initialize(Kernel.Get<ILantavoFileTransferManager>());
			Kernel.Get<ILantavoPageSizeManager>().Initialize();
			Kernel.Get<ILantavoImagePresetManager>().Initialize();
			Kernel.Get<ILantavoStampPresetManager>().Initialize();
			Kernel.Get<ILantavoPresetManager<LantavoFontEntry>>().Initialize();
			Kernel.Get<ILantavoPresetManager<LantavoScanQualityPreset>>().Initialize();
			Kernel.Get<ILantavoPresetManager<LantavoPrintQualityPreset>>().Initialize();
			Kernel.Get<ILantavoPresetManager<LantavoFoldingPreset>>().Initialize();
			Kernel.Get<ILantavoPresetManager<LantavoHpglPreset>>().Initialize();
			Kernel.Get<ILantavoPresetManager<LantavoPsPreset>>().Initialize();
			Kernel.Get<ILantavoPresetManager<LantavoFileFormatOutputPreset>>().Initialize();
			Kernel.Get<ILantavoPresetManager<LantavoTechnicalLabelPreset>>().Initialize();
			Kernel.Get<ILantavoPresetManager<LantavoScalingPlacementPreset>>().Initialize();
			Kernel.Get<ILantavoPresetManager<LantavoColorProfile>>().Initialize();
			Kernel.Get<ILantavoTemplateManager>().Initialize();
			Kernel.Get<ILantavoJobManager>().Initialize();
			Kernel.Get<ILantavoUserAccountingManager>().Initialize();
			Kernel.Get<ILantavoPresetManager<LantavoHotFolderPreset>>().Initialize();
			Kernel.Get<ILantavoPresetManager<LantavoEmailPrintPreset>>().Initialize();
			Kernel.Get<ILantavoMailboxManager>().Initialize();
			Kernel.Get<ILantavoAccountingTierEntryManager>().Initialize();
			Kernel.Get<ILantavoFilePoolManager>().Initialize();
			Kernel.Get<ILantavoPreviewManager>().Initialize();
			Kernel.Get<ILantavoGraphicsEngineManager>().Initialize();
			Kernel.Get<ILantavoSoftwareUpdateManager>().Initialize();
			Kernel.Get<ILantavoScannerManager>().Initialize();
			Kernel.Get<ILantavoPowerSaveManager>().Initialize();
			Kernel.Get<ILantavoAccountingLogManager>().Initialize();
			Kernel.Get<ILantavoEngineJobManager>().Initialize();
			Kernel.Get<ILantavoScanJobManager>().Initialize();
			Kernel.Get<ILantavoNotificationManager>().Initialize();
			Kernel.Get<ILantavoDorrelorConnectManager>();
		}
	}
}
