/*
 * Hosts one WCF service instance per client session, built by Ninject, with calls on that instance
 * allowed to run concurrently. It also drives Windows SSPI logon as a handshake over several
 * calls. The constructor passes every injected manager to the base class, and the only state of
 * its own is an SSPI server manager that `Dispose` releases. Each handshake call creates or finds
 * an SSPI server by the identifier the client sends back, and processes one token. It returns that
 * identifier for the next round. Once the handshake is connected, the Windows identity is turned
 * into a credential and checked by `UserAccountingManager` against the caller's session.
 */
namespace De.Lantavo.Server
{
	#region namespaces

	using System;
	using System.ServiceModel;
	using System.ServiceModel.Security;
	using System.ServiceModel.Channels;
	using System.Threading.Tasks;

	using Ninject;

	using De.Lantavo.Common;
	using De.Lantavo.Common.Model;
	using De.Lantavo.SspiClientServer;

	#endregion namespaces

	/// <summary>
	/// Implementation of ILantavoServerCore that defines 
	/// session behavior and operational behavior.
	/// </summary>
	[LantavoServerErrorHandlerBehavior]
	[ServiceBehavior(
		InstanceContextMode = InstanceContextMode.PerSession,
		ConcurrencyMode = ConcurrencyMode.Multiple)]
	[DeliveryRequirements(RequireOrderedDelivery = true)]
	public sealed class LantavoServerCore : LantavoServerCoreBase, IDisposable
	{
		#region fields

		/// <summary>
		/// One manager per service instance, and with PerSession that means one per client session,
		/// so handshake servers created in one call can still be found by identifier in later calls
		/// of the same session.
		/// </summary>
		private readonly LantavoSspiServerManager _sspiServerManager =
			new LantavoSspiServerManager();

		#endregion fields

		#region constructors and destructors		

		/// <summary>
		/// Ninject picks this constructor by the Inject attribute; every argument goes to the base
		/// constructor unchanged and in the same order, and the body adds nothing.
		/// </summary>
		[Inject]
		public LantavoServerCore(
			ILantavoProviders providers,
			ILantavoSessionManager sessionManager,
			ILantavoSettingManager settingManager,
			ILantavoPresetManager<LantavoScanQualityPreset> scanQualityPresetManager,
			ILantavoStampPresetManager stampPresetManager,
			ILantavoStampImageManager stampImageManager,
			ILantavoImagePresetManager imagePresetManager,
			ILantavoPresetManager<LantavoFontEntry> fontPresetManager,
			ILantavoPageSizeManager pageSizeManager,
			ILantavoTemplateManager templateManager,
			ILantavoMailboxManager mailboxManager,
			ILantavoJobManager jobManager,
			ILantavoFileRoutingManager fileRoutingManager,
			ILantavoFileTransferManager fileTransferManager,
			ILantavoFileDetailManagerOffline fileDetailManagerOffline,
			ILantavoFileDetailManager fileDetailManager,
			ILantavoPrintServiceManager printServiceManager,
			ILantavoTargetManager targetManager,
			ILantavoMediaManager mediaManager,
			ILantavoLicenseManager licenseManager,
			ILantavoTagManager tagManager,
			ILantavoEngineJobManager engineJobManager,
			ILantavoPreviewManager previewManager,
			ILantavoPresetManager<LantavoPrintQualityPreset> printQualityPresetManager,
			ILantavoPresetManager<LantavoFoldingPreset> foldingPresetManager,
			ILantavoPresetManager<LantavoColorProfile> colorProfileManager,
			ILantavoPresetManager<LantavoScalingPlacementPreset> scalingPlacementPresetManager,
			ILantavoPresetManager<LantavoHpglPreset> hpglPresetManager,
			ILantavoPresetManager<LantavoPsPreset> postscriptPresetManager,
			ILantavoNotificationManager notificationManager,
			ILantavoSoftwareUpdateManager softwareUpdateManager,
			ILantavoScannerManager scannerManager,
			ILantavoUserAccountingManager userAccountingManager,
			ILantavoPresetManager<LantavoHotFolderPreset> hotFolderPresetManager,
			ILantavoPowerSaveManager powerSaveManager,
			ILantavoPresetManager<LantavoEmailPrintPreset> emailPrintPresetManager,
			ILantavoGraphicsEngineManager graphicsEngineManager,
			ILantavoLogFileManager logFileManager,
			ILantavoAccountingLogManager accountingLogManager,
			ILantavoPresetManager<LantavoFileFormatOutputPreset> fileFormatOutputPresetManager,
			ILantavoPresetManager<LantavoTechnicalLabelPreset> technicalLabelPresetManager)
			: base(
				  providers,
				  sessionManager,
				  settingManager,
				  scanQualityPresetManager,
				  stampPresetManager,
				  stampImageManager,
				  imagePresetManager,
				  fontPresetManager,
				  pageSizeManager,
				  templateManager,
				  mailboxManager,
				  jobManager,
				  fileRoutingManager,
				  fileTransferManager,
				  fileDetailManagerOffline,
				  fileDetailManager,
				  printServiceManager,
				  targetManager,
				  mediaManager,
				  licenseManager,
				  tagManager,
				  engineJobManager,
				  previewManager,
				  printQualityPresetManager,
				  foldingPresetManager,
				  colorProfileManager,
				  scalingPlacementPresetManager,
				  hpglPresetManager,
				  postscriptPresetManager,
				  notificationManager,
				  softwareUpdateManager,
				  scannerManager,
				  userAccountingManager,
				  hotFolderPresetManager,
				  powerSaveManager,
				  emailPrintPresetManager,
				  graphicsEngineManager,
				  logFileManager,
				  accountingLogManager,
				  fileFormatOutputPresetManager,
				  technicalLabelPresetManager)
		{
		}

		#region disposable

		/// <summary>
		/// Set on the first dispose, so repeated `Dispose` calls do nothing after that.
		/// </summary>
		private bool _disposed;

		/// <summary>
		/// The SSPI manager is the only resource released here, and only when `disposing` is true,
		/// meaning the call came through the public `Dispose`.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					_sspiServerManager?.Dispose();
				}
				_disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion disposable

		#endregion constructors and destructors

		#region service operations

		/// <summary>
		/// Logs to the console whether WCF supplied a security context, then copies an
		/// authenticated transport Windows identity onto `credentials.AuthenticatedIdentity` before
		/// handing over to the base implementation.
		/// </summary>
		public override Task<LantavoAuthenticationContainer> ServiceAuthenticateUserAsync(
			LantavoCredential credentials)
		{
			Console.WriteLine();
			Console.WriteLine("ServiceAuthenticateUserAsync ServiceSecurityContext.Current: '" +
				(ServiceSecurityContext.Current != null ? "not null" : "null") + "'");
			if (ServiceSecurityContext.Current != null)
			{
				var windowsIdentity = ServiceSecurityContext.Current.WindowsIdentity;
				Console.WriteLine("ServiceSecurityContext.Current.WindowsIdentity: '" +
					(windowsIdentity != null ? windowsIdentity.Name : "null") + "'");
				// The else branch also prints "no credentials found" when `credentials` is present
				// but the identity is null or not authenticated; in every case the base method
				// still runs with `credentials` as received, including null.
				if (credentials != null && windowsIdentity != null && windowsIdentity.IsAuthenticated)
				{
					credentials.AuthenticatedIdentity = windowsIdentity;
					if (credentials.AuthenticatedIdentity != null)
					{
						Console.WriteLine("WindowsIdentity:");
						Console.WriteLine($"  Name={credentials.AuthenticatedIdentity.Name}");
						Console.WriteLine($"  IsAuthenticated={credentials.AuthenticatedIdentity.IsAuthenticated}");
					}
				}
				else
				{
					Console.WriteLine("no credentials found");
				}
			}
			return base.ServiceAuthenticateUserAsync(credentials);
		}

		#endregion service operations

		#region sspi authentication

		/// <summary>
		/// Runs one round of the SSPI handshake and returns the response token, the server
		/// identifier, and once connected the accounting result as `Payload`; returns null when no
		/// session is found or the round fails.
		/// </summary>
		public override async Task<LantavoAuthenticationHandshakeContainer<LantavoAuthenticationContainer>>
			ServiceRequestUserAuthenticationAsync(
				LantavoAuthenticationHandshakeContainer<LantavoCredential> authenticationRequest)
		{
			LantavoTracer.TraceInfo($"ServiceRequestUserAuthenticationAsync with {authenticationRequest.Payload}");

			LantavoSessionInfo currentSession = null;
			// `currentSession` is captured by the local Login function and used only when the
			// handshake is connected, for the accounting call.
			var sessionInfoFetched = TryGetCurrentSessionInfo(
				out currentSession,
				null,
				nameof(ServiceRequestUserAuthenticationAsync));

			// we do not want to add the following line within the asynchronous code
			// we therefore locally define the login method

			var authenticationRequestAuthenticationResponseTask =
				(sessionInfoFetched ? Task.Run(Login) : Task.FromResult<LantavoAuthenticationHandshakeContainer<LantavoAuthenticationContainer>>(null));
			// Without a session, no SSPI server is created or touched and the caller gets null;
			// otherwise the synchronous Login runs on the thread pool, and the await does not
			// return to the captured context.
			return await authenticationRequestAuthenticationResponseTask
				.ConfigureAwait(continueOnCapturedContext: false);

			// Any exception in this function, including from `ProcessRequest` or the accounting
			// call, is traced and turned into a null result.
			LantavoAuthenticationHandshakeContainer<LantavoAuthenticationContainer> Login()
			{
				LantavoAuthenticationHandshakeContainer<LantavoAuthenticationContainer> authenticationResponse = null;

				try
				{
					LantavoSspiServer sspiServer = null;

					// A request without an identifier starts a fresh handshake; one with an
					// identifier continues an existing server, and `TryGetServer` can return null,
					// for example after that server was disposed at the end of an earlier round.
					if (!authenticationRequest.SspiServerId.HasValue)
					{
						sspiServer = _sspiServerManager.CreateServer();
					}
					else
					{
						sspiServer = _sspiServerManager.TryGetServer(authenticationRequest.SspiServerId.Value);
					}

					if (sspiServer != null)
					{
						LantavoTracer.TraceInfo($"SspiServer-ID: {sspiServer.Identifier}");

						var authenticationState = sspiServer.AuthenticationHandshakeState;
						// A server found already Connected or Faulted is renewed before use, so
						// the incoming token starts a new handshake on a fresh context instead of
						// being applied to a finished one.
						switch (authenticationState)
						{
							case LantavoAuthenticationHandshakeState.Connected:
							case LantavoAuthenticationHandshakeState.Faulted:
								{
									// we renew the session and context since we are (re-)starting a handshake
									sspiServer.RenewContext();
									break;
								}
							default:
								break;
						}

						authenticationResponse = sspiServer.ProcessRequest(authenticationRequest);
						// The identifier is stamped on every response so the client can send it
						// back as `SspiServerId` in the next round.
						authenticationResponse.SspiServerId = sspiServer.Identifier;

						// The state is read again after processing because it decides whether the
						// handshake finished, failed, or needs another round.
						authenticationState = sspiServer.AuthenticationHandshakeState;
						switch (authenticationState)
						{
							case LantavoAuthenticationHandshakeState.Connected:
								{
									LantavoTracer.TraceInfo($"sspiServer.Connected");
									LantavoTracer.TraceInfo($"AuthorityName: {sspiServer.Context.AuthorityName}");
									LantavoTracer.TraceInfo($"ContextUserName: {sspiServer.Context.ContextUserName}");

									var windowsIdentity = sspiServer.WindowsIdentity;
									if (windowsIdentity != null)
									{
										LantavoTracer.TraceInfo($"WindowsIdentity:");
										LantavoTracer.TraceInfo($"  Name='{windowsIdentity.Name}'");
										LantavoTracer.TraceInfo($"  IsAuthenticated={windowsIdentity.IsAuthenticated}");
										LantavoTracer.TraceInfo($"  IsGuest={windowsIdentity.IsGuest}");
										LantavoTracer.TraceInfo($"  IsSystem={windowsIdentity.IsSystem}");
										LantavoTracer.TraceInfo($"  IsAnonymous={windowsIdentity.IsAnonymous}");
										// The second element of the pair parsed from the account
										// name becomes the credential's Identifier, alongside the
										// full Windows identity.
										var windowsIdentityName =
											LantavoCredentialHelper.GetUserNameAndDomainNameFromAccountName(windowsIdentity.Name).Item2;
										var lantavoCredential = new LantavoCredential
										{
											AuthenticatedIdentity = windowsIdentity,
											Identifier = windowsIdentityName
										};

										// Replaces the payload with the accounting result; null
										// means the user was not accepted, yet the response still
										// goes back with the token and identifier.
										authenticationResponse.Payload =
											UserAccountingManager.AuthenticateUser(lantavoCredential, currentSession);
										if (authenticationResponse.Payload != null)
										{
											LantavoTracer.TraceInfo(
												$"authentication successful '{authenticationResponse.Payload?.User?.DisplayName}'");
										}
										else
										{
											LantavoTracer.TraceInfo($"authentication not possible");
										}
									}
									else
									{
										LantavoTracer.TraceWarning($"Determining WindowsIdentity failed");
									}

									// The server is disposed after a completed handshake whether
									// or not accounting succeeded, so its identifier no longer
									// resolves and a later logon must start without one.
									_sspiServerManager.DisposeServer(sspiServer);
									break;
								}
							case LantavoAuthenticationHandshakeState.Faulted:
								{
									LantavoTracer.TraceInfo($"sspiServer.Faulted");
									_sspiServerManager.DisposeServer(sspiServer);
									break;
								}
							// The handshake needs more rounds; the server is kept so the client's
							// next request with this identifier continues it.
							case LantavoAuthenticationHandshakeState.Initializing:
								{
									LantavoTracer.TraceInfo($"sspiServer.Initializing");
									break;

								}
							// Any other state is treated as an error and its server is disposed,
							// like Faulted.
							default:
								{
									LantavoTracer.TraceError($"sspiServer: unexpected");
									_sspiServerManager.DisposeServer(sspiServer);
									break;
								}
						}
					}
					else
					{
						LantavoTracer.TraceError($"no sspiServer available");
					}
				}
				catch (Exception exception)
				{
					LantavoTracer.TraceException(exception);
					authenticationResponse = null;
				}

				return authenticationResponse;
			}
		}

		#endregion sspi authentication
	}
}
