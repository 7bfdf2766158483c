using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using De.Lantavo.Mailbox;
using De.Lantavo.Printer;
using De.Lantavo.Server.Azure.FileTransfer;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace De.Lantavo.Server
{
	/// <summary>
	/// Implements the managment of mailboxes.
	/// </summary>
	public class LantavoMailboxManager : LantavoPresetManager<LantavoMailboxInfo>, ILantavoMailboxManager
	{
		#region Constants and Fields

		/// <summary>
		/// Contains the names of the static mailboxes.
		/// </summary>
		private static readonly string[] STATIC_MAILBOX_NAMES =
		{
			"Service",
			"Sample Images",
			"Photo Sample Images"
		};

		private readonly List<LantavoMailboxType> _availableMailboxModules = new List<LantavoMailboxType>();

		private readonly ILantavoFileTransferManager _fileTransferManager;

		private readonly ILantavoCallbackManager<ILantavoServiceCallback> _callbackManager;

		/// <summary>
		/// The dictionary with all activated mailboxes.
		/// </summary>
		private readonly Dictionary<int, LantavoMailboxModuleWrapper> _mailboxIdToMailboxModule =
			new Dictionary<int, LantavoMailboxModuleWrapper>();

		private readonly Dictionary<int, ILantavoMailboxFactory> _mailboxTypeIdToMailboxFactoryDictionary =
			new Dictionary<int, ILantavoMailboxFactory>();

		private readonly ConcurrentDictionary<Guid, string> _pendingAuthorizationCodes =
			new ConcurrentDictionary<Guid, string>();

		/// <summary>
		/// The lock object that is used to handle the mailbox status.
		/// </summary>
		private readonly Object _statusLock = new Object();

		#endregion

		#region Contructors and Destructors

		public LantavoMailboxManager(
			ILantavoSessionManager sessionManager,
			ILantavoSettingManager settingManager,
			ILantavoFileTransferManager fileTransferManager,
			ILantavoCallbackManager<ILantavoServiceCallback> callbackManager)
			: base(LantavoChanges.Mailboxes, "mailboxes.xml", sessionManager, settingManager)
		{
			if (fileTransferManager == null)
			{
				throw new ArgumentNullException("fileTransferManager");
			}

			_fileTransferManager = fileTransferManager;

			if (callbackManager == null)
			{
				throw new ArgumentNullException("callbackManager");
			}

			_callbackManager = callbackManager;

			SettingManager.ServerSetting.SystemSetting.HistoryQueueSetting.PropertyChanged +=
				HistoryQueueSetting_PropertyChanged;

			// NetworkSetting may be null here, yet AvailableMailboxModules and
			// ActivateMailboxModule read it without a check.
			if (SettingManager.NetworkSetting != null)
			{
				SettingManager.NetworkSetting.MergeChangedProperties += NetworkSetting_MergeChangedProperties;
			}
			else
			{
				LantavoTracer.TraceWarning(
					"Can't register for the MergeChangedProperties event of the ILantavoSettingManager.NetworkSetting object, because the object is null.");
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Occurs when a file download to a mailbox is complete.
		/// </summary>
		public event EventHandler<LantavoDownloadFinishedEventArgs> DownloadFinished;

		/// <summary>
		/// Raises the DownloadFinished event
		/// </summary>
		/// <param name="request">The original request.</param>
		/// <param name="successful">Whether the upload was successfully or not.</param>
		protected virtual void OnDownloadFinished(LantavoMailboxRequest request, bool successful)
		{
			DownloadFinished.Raise(this, new LantavoDownloadFinishedEventArgs(request, successful));
		}

		/// <summary>
		/// Occurs when a file upload to a mailbox is complete.
		/// </summary>
		public event EventHandler<LantavoUploadFinishedEventArgs> UploadFinished;

		/// <summary>
		/// Raises the UploadFinished event
		/// </summary>
		/// <param name="request">The original request.</param>
		/// <param name="successful">Whether the upload was successfully or not.</param>
		protected virtual void OnUploadFinished(LantavoMailboxRequest request, bool successful)
		{
			UploadFinished.Raise(this, new LantavoUploadFinishedEventArgs(request, successful));
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets a list of all available mailbox types.
		/// </summary>
		public IEnumerable<LantavoMailboxType> AvailableMailboxModules
		{
			get
			{
				// With no IP address, modules that need authentication are hidden, because their
				// callback URLs cannot be built. A copy is returned, so callers can enumerate it
				// outside the lock.
				ReaderWriterLock.EnterReadLock();
				try
				{
					if (string.IsNullOrWhiteSpace(SettingManager.NetworkSetting.IpAddress))
					{
						return
							_availableMailboxModules.Where(
								x => !x.SupportedMailboxActions.HasFlag(LantavoMailboxActions.Authentication) && !x.SupportedMailboxActions.HasFlag(LantavoMailboxActions.BrowserAuthentication)).ToList();
					}

					return _availableMailboxModules.ToList();
				}
				finally
				{
					ReaderWriterLock.ExitReadLock();
				}
			}
		}

		private void HistoryQueueSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				// The dictionary is enumerated without its lock.
				foreach (var mailboxModuleWrapper in _mailboxIdToMailboxModule.Values)
				{
					mailboxModuleWrapper.SetUseSecureFileShredding(
					SettingManager.ServerSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding);
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		#endregion

		#region Interface Implementations

		/// <summary>
		/// The method that handles changes of the network settings.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">The event arguments.</param>
		private void NetworkSetting_MergeChangedProperties(object sender, EventArgs e)
		{
			try
			{
				UpdateMailboxModules();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Adds updates the presets.
		/// </summary>
		/// <param name="entries">The entries of the preset.</param>
		/// <returns>
		/// Returns a boolean value meaning whether the presets could be added or updated.
		/// Returns an integer value meaning the id of the handled preset.
		/// Returns a boolean value meaning whether the preset is a new preset or not.
		/// </returns>
		public override IEnumerable<(string, int, bool)> AddUpdatePresets(IEnumerable<LantavoMailboxInfo> entries)
		{
			if (Disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (!Initialized)
			{
				throw new InvalidOperationException(
					LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
			}

			if (entries == null)
			{
				throw new ArgumentNullException("entries");
			}

			// The write lock is taken here and again in base.AddUpdatePresets. This relies on the
			// lock allowing recursion.
			ReaderWriterLock.EnterWriteLock();

			try
			{
				var tempPresetsList = new List<LantavoMailboxInfo>();

				foreach (var preset in entries)
				{
					(var success, _, var tempPreset) = CheckBeforeAddUpdatePreset(preset);

					if (tempPreset != null)
					{
						tempPresetsList.Add(tempPreset);
					}
				}

				return base.AddUpdatePresets(tempPresetsList);
			}
			finally
			{
				ReaderWriterLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Adds or updates the preset.
		/// </summary>
		/// <param name="preset">The preset.</param>
		/// <returns>
		/// Returns a boolean value meaning whether the preset could be added or updated.
		/// Returns an integer value meaning the id of the handled preset.
		/// Returns a boolean value meaning whether the preset is a new preset or not.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// preset
		/// or
		/// presetDefinitionIsNull
		/// </exception>
		public override LantavoMailboxInfo AddUpdatePreset(LantavoMailboxInfo preset)
		{
			if (Disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (!Initialized)
			{
				throw new InvalidOperationException(
					LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
			}

			ReaderWriterLock.EnterWriteLock();

			try
			{
				(var success, _, var tempPreset) = CheckBeforeAddUpdatePreset(preset);

				LantavoMailboxInfo result = null;
				if (success)
				{
					result = base.AddUpdatePreset(tempPreset);
				}

				return result;
			}
			finally
			{
				ReaderWriterLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Creates a list of entries based on the type of the entries.
		/// </summary>
		protected override void InitSystemList()
		{
			// In offline mode no static folders are copied and no static mailboxes are created.
			if (!LantavoNewToolsPortable.IsOffline(SettingManager.ServerType))
			{
				var folderNames = CreateStaticMailboxContentFolder();
				// Folder names and STATIC_MAILBOX_NAMES are compared only so that a mismatch is
				// traced, and nothing is corrected.
				var foldersNotInMailboxes = folderNames.Except(STATIC_MAILBOX_NAMES);
				var mailboxesNotInFolders = STATIC_MAILBOX_NAMES.Except(folderNames);

				var foldersNotInMailboxesList = foldersNotInMailboxes.Distinct().OrderBy(s => s).ToArray();
				var mailboxesNotInFoldersList = mailboxesNotInFolders.Distinct().OrderBy(s => s).ToArray();

				if (mailboxesNotInFoldersList.Length > 0)
				{
					LantavoTracer.TraceError(
						"mailboxes without folders: {0}.",
						string.Join(", ", mailboxesNotInFoldersList));
				}
				if (foldersNotInMailboxesList.Length > 0)
				{
					LantavoTracer.TraceError(
						"folders without mailboxes: {0}.",
						string.Join(", ", foldersNotInMailboxesList));
				}
			}

			foreach (var factoryForMailbox in _mailboxTypeIdToMailboxFactoryDictionary)
			{
				var mailboxType = factoryForMailbox.Value.MailboxType(factoryForMailbox.Key);

				if (mailboxType != null)
				{
					_availableMailboxModules.Add(mailboxType);
				}
			}

			_availableMailboxModules.Sort((x, y) => x.MailboxTypeId.CompareTo(y.MailboxTypeId));

			if (!LantavoNewToolsPortable.IsOffline(SettingManager.ServerType))
			{
				// Static mailboxes exist only when the type with id 1 has been loaded.
				var fileSystemMailboxType = _availableMailboxModules.FirstOrDefault(x => x.MailboxTypeId == 1);

				if (fileSystemMailboxType != null)
				{
					foreach (var s in STATIC_MAILBOX_NAMES)
					{
						var mailboxInfo = CreateMailboxInfo(fileSystemMailboxType, s, LantavoTagType.Static);
						mailboxInfo.CanBeWritten = false;
						mailboxInfo.CanBeCleaned = false;
						SystemUserList.AddListEntry(mailboxInfo);
					}

					var scanMailbox = CreateMailboxInfo(fileSystemMailboxType, "Scans", LantavoTagType.Static);

					SystemUserList.AddListEntry(scanMailbox);
				}
			}

			// The local file system mailbox always gets id 5 and is wired up directly, not through
			// a factory.
			var localFileSystemMailbox = new LantavoMailboxInfo(-1, "Local File System", true, LantavoMailboxGroup.Local, string.Empty)
			{
				Id = 5
			};

			var mailboxModule = new LantavoServerFileSystemModule(localFileSystemMailbox, null, _fileTransferManager);

			LantavoMailboxModuleWrapper moduleWrapper = null;

			try
			{
				moduleWrapper = new LantavoMailboxModuleWrapper(mailboxModule, (clientId, request, url) =>
				{
					_callbackManager.Execute(clientId, service =>
					service.ServiceCallbackHandleMailboxAuthenticationNeeded(request, url));
				},
				(mailbox, overWriteUserNameAndPassword) =>
				{
					if (!overWriteUserNameAndPassword)
					{
						var existingMailboxPreset = Presets.FirstOrDefault(x => x.Id == mailbox.Id);
						if (existingMailboxPreset != null)
						{
							mailbox.UserName = existingMailboxPreset.UserName;
							mailbox.Password = existingMailboxPreset.Password;
						}
					}

					UpdateMailboxInfo(mailbox);
				},
				SettingManager.ServerSetting.MailboxAuthenticationTimer);
				moduleWrapper.Initialize();
				AddMailboxModuleToDictionary(moduleWrapper);

				// Setting the variable to null after the wrapper is added hands ownership to the
				// dictionary, so the finally block disposes it only on failure.
				moduleWrapper = null;
			}
			finally
			{
				moduleWrapper?.Dispose();
			}

			// This is subscribed last, so entries added while the list is built do not trigger
			// UpdateMailboxModules too early.
			SystemUserList.SystemUserListChanged += SystemUserList_SystemUserListChanged;
		}

		/// <summary>
		/// Initialize the LantavoMailboxManger
		/// </summary>
		/// <param name="doCheckList">Boolean value meaning whether the ListOfEntries should be checked or not.</param>
		public override void Initialize(bool doCheckList)
		{
			var baseDirectory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			// Factories must be registered before base.Initialize, because building the system
			// list reads the factory dictionary.
			foreach (var mailboxModuleFile in baseDirectory.EnumerateFiles("*Module.dll"))
			{
				RegisterMailboxFactoriesForMailboxModule(Path.GetFileNameWithoutExtension(mailboxModuleFile.Name));
			}

			base.Initialize(doCheckList);

			// Stored non-static presets are run through the same checks as client saves.
			var presetsNotAdded = AddUpdatePresets(Presets.Where(x => x.TagType != LantavoTagType.Static))
					.Count(x => x.Item3 == false);

			if (presetsNotAdded > 0)
			{
				LantavoTracer.TraceWarning($"{presetsNotAdded} presets couldn't be added or updated");
			}

			// call this method last as activating a mailbox will add entries to the SystemUserList. This might cause an exception while creating the SystemUserList
			// if the EntryAdded method is called within the CreateSystemUserList method.
			UpdateMailboxModules();
		}

		protected override void Dispose(bool disposing)
		{
			if (!Disposed)
			{
				if (disposing && _mailboxIdToMailboxModule != null)
				{
					foreach (var moduleWrapper in _mailboxIdToMailboxModule.Values)
					{
						moduleWrapper.Dispose();
					}
				}
			}

			base.Dispose(disposing);
		}

		#endregion

		#region Methods

		private IReadOnlyList<string> CreateStaticMailboxContentFolder()
		{
			var result = new List<string>();

			var sourceFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StaticMailboxContent");

			try
			{
				var sourceDirectory = new DirectoryInfo(sourceFolder);
				LantavoTracer.TraceInfo(
					"Initial copy of static mailbox content from {0} to {1}",
					sourceFolder,
					SettingManager.ServerSetting.MailboxDirectory);

				if (sourceDirectory.Exists)
				{
					foreach (var subDirectory in sourceDirectory.EnumerateDirectories())
					{
						result.Add(subDirectory.Name);
						// Each static folder in the target is cleared or created before the copy,
						// so it mirrors the shipped content.
						LantavoNewTools.CreateOrClearDirectory(
							Path.Combine(SettingManager.ServerSetting.MailboxDirectory, subDirectory.Name),
							false);
					}

					LantavoNewTools.Copy(
						sourceDirectory,
						SettingManager.ServerSetting.MailboxDirectory,
						true,
						true);

					LantavoTracer.TraceInfo("Successfully copied the static mailbox content.");
				}
				else
				{
					LantavoTracer.TraceWarning(
						"The static mailbox content source path \"{0}\" does not exist.",
						sourceFolder);
				}
			}
			catch (IOException)
			{
				LantavoTracer.TraceError(
					"Could not merge data over from {0} to {1}",
					sourceFolder,
					SettingManager.ServerSetting.MailboxDirectory);
			}

			return result;
		}

		protected (bool, int, LantavoMailboxInfo) CheckBeforeAddUpdatePreset(LantavoMailboxInfo mailbox)
		{
			if (mailbox == null)
			{
				throw new ArgumentNullException("mailbox");
			}

			try
			{
				var existingMailboxModuleId = mailbox.Id;

				var mailboxType = AvailableMailboxModules.FirstOrDefault(x => x.MailboxTypeId == mailbox.MailboxTypeId);

				// When a credential-optional type arrives without a password, the stored user name
				// and password are kept. This lets clients omit secrets when saving.
				if (mailboxType != null && mailboxType.RequiredFields.HasFlag(LantavoMailboxSetupFields.OptionalAccessCredentials) &&
					string.IsNullOrEmpty(mailbox.Password))
				{
					var existingMailboxPreset = ListOfEntries.FirstOrDefault(x => x.Id == mailbox.Id);
					if (existingMailboxPreset != null)
					{
						mailbox.UserName = existingMailboxPreset.UserName;
						mailbox.Password = existingMailboxPreset.Password;
					}
				}

				if (mailboxType != null && (mailboxType.RequiredFields.HasFlag(LantavoMailboxSetupFields.Path) ||
					mailboxType.OptionalFields.HasFlag(LantavoMailboxSetupFields.Path)))
				{
					var existingMailboxPreset = ListOfEntries.FirstOrDefault(x => x.Id == mailbox.Id);
					if (existingMailboxPreset != null)
					{
						// For path-based types, a missing password is first filled from the stored
						// preset so the connection data can be compared. If the connection data
						// changed, the Connected flag is dropped, and a password that was filled
						// in is cleared again so the old secret is not reused for the new target.
						bool setNullIfNecessary = string.IsNullOrEmpty(mailbox.Password);
						if (setNullIfNecessary)
						{
							mailbox.Password = existingMailboxPreset.Password;
						}

						if (!mailboxType.IsConnectionRelevantDataEqual(existingMailboxPreset, mailbox))
						{
							mailbox.Status &= ~LantavoMailboxStatus.Connected;
							if (setNullIfNecessary)
							{
								mailbox.Password = null;
								mailbox.PasswordIsSet = false;
							}
						}
					}
				}

				// Duplicate display names get " 1", " 2" and so on appended, always starting from
				// the original name. Example: if "Share" and "Share 1" exist, the result is "Share
				// 2".
				var baseDisplayName = mailbox.DisplayName;
				var counter = 1;
				bool nameExists;

				do
				{
					nameExists = mailbox.CollectionContainsEqualElement(ListOfEntries);

					if (nameExists)
					{
						mailbox.DisplayName = $"{baseDisplayName} {counter}";
						counter++;
					}
				}
				while (nameExists);

				_mailboxTypeIdToMailboxFactoryDictionary.TryGetValue(mailbox.MailboxTypeId, out var mailboxFactory);

				if (mailboxFactory != null)
				{
					try
					{
						// Auto-complete failures are only traced, and the preset is still
						// accepted.
						mailboxFactory.AutoCompleteMailboxInfo(mailbox);
					}
					catch (LantavoOperationFailedException ex)
					{
						LantavoTracer.TraceException(ex);
					}
					catch (ArgumentNullException ex)
					{
						LantavoTracer.TraceException(ex);
					}
					catch (ArgumentException ex)
					{
						LantavoTracer.TraceException(ex);
					}
				}

				return (true, existingMailboxModuleId, mailbox);
			}
			catch (ArgumentNullException ex)
			{
				throw new LantavoOperationFailedException(
					"Operation failed!",
					ex);
			}
			catch (InvalidOperationException ex)
			{
				throw new LantavoOperationFailedException(
					"Operation failed!",
					ex);
			}
		}

		/// <summary>
		/// Creates a mailbox module based on the settings.
		/// </summary>
		/// <param name="mailboxInfo">The information about the mailbox.</param>
		/// <param name="rootPath">The path to the mailbox data.</param>
		/// <returns>Returns the created module.</returns>
		private LantavoMailboxModuleWrapper CreateMailboxModule(LantavoMailboxInfo mailboxInfo, string rootPath)
		{
			_mailboxTypeIdToMailboxFactoryDictionary.TryGetValue(mailboxInfo.MailboxTypeId, out var mailboxFactory);

			if (mailboxFactory != null)
			{
				var moduleWrapper = mailboxFactory.CreateMailbox(mailboxInfo, rootPath, (clientId, request, url) =>
				{
					_callbackManager.Execute(clientId, service =>
					service.ServiceCallbackHandleMailboxAuthenticationNeeded(request, url));
				},
				(mailbox, overWriteUserNameAndPassword) =>
				{
					if (!overWriteUserNameAndPassword)
					{
						// First throws if the preset is no longer present. The wrapper built in
						// InitSystemList uses FirstOrDefault instead.
						var existingMailboxPreset = Presets.First(x => x.Id == mailbox.Id);
						mailbox.UserName = existingMailboxPreset.UserName;
						mailbox.Password = existingMailboxPreset.Password;
					}

					UpdateMailboxInfo(mailbox);
				},
				SettingManager.ServerSetting.MailboxAuthenticationTimer);
				moduleWrapper.Initialize();
				// The first activation resolves the root once, blocking on the result. The
				// resolved root is saved as the default scan target, so later activations skip
				// this step.
				if (mailboxInfo.DefaultScanTargetFolder == null)
				{
					var task = moduleWrapper.GetRootAsync(Guid.Empty);
					var objRet = task.Result;
					if (objRet != null)
					{
						mailboxInfo.DefaultScanTargetFolder = objRet; // just the resolved external mailbox path is relevant (not mailbox id,..)
						AddUpdatePreset(mailboxInfo); // rewrite it into the persistent storage
					}
				}

				return moduleWrapper;
			}

			return null;
		}

		/// <summary>
		/// Registers the corresponding mailbox factories for classes that implement the ILantavoMailboxModule interface.
		/// </summary>
		/// <param name="moduleName"></param>
		private void RegisterMailboxFactoriesForMailboxModule(string moduleName)
		{
			if (string.IsNullOrEmpty(moduleName))
			{
				throw new ArgumentNullException("moduleName");
			}

			RegisterMailboxFactory(moduleName);
		}

		private void RegisterMailboxFactory(string moduleName)
		{
			if (!string.IsNullOrEmpty(moduleName))
			{
				try
				{
					// Each module assembly must expose this exact type name. Otherwise a
					// TypeLoadException or a null type leads only to a trace.
					var module =
						Assembly.Load(moduleName)
						.GetType("De.Lantavo.Mailbox.LantavoMailboxFactory");
					var mailboxFactory = (ILantavoMailboxFactory)Activator.CreateInstance(module);

					foreach (var typeId in mailboxFactory.MailboxTypeIds)
					{
						// When two modules claim the same type id, the first one loaded wins.
						if (!_mailboxTypeIdToMailboxFactoryDictionary.ContainsKey(typeId))
						{
							_mailboxTypeIdToMailboxFactoryDictionary.Add(typeId, mailboxFactory);
						}
					}
				}
				catch (TypeLoadException)
				{
					LantavoTracer.TraceWarning("Mailbox handling not implemented in dll {0}.", moduleName);
				}
				catch (FileLoadException)
				{
					LantavoTracer.TraceWarning(
						"Mailbox Module {0} was loaded twice with two different evidences.",
						moduleName);
				}
				catch (FileNotFoundException)
				{
					LantavoTracer.TraceWarning("Mailbox Module not found for dll {0}.", moduleName);
				}
				catch (BadImageFormatException)
				{
					LantavoTracer.TraceWarning("Module not readable for dll {0}.", moduleName);
				}
				catch (NotImplementedException ex)
				{
					LantavoTracer.TraceWarning("Module not implemented for dll {0}. Exception: {1}", moduleName, ex.Message);
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceExceptionMessageAndType(ex);
				}
			}
		}

		/// <summary>
		/// Updates the required mailbox modules based on the configured mailbox information.
		/// </summary>
		private void UpdateMailboxModules()
		{
			foreach (var mailbox in Presets)
			{
				if (mailbox.IsActive)
				{
					ActivateMailboxModule(mailbox);
				}

				// This test runs after activation and is not an else, so it sees IsActive as it
				// stands after ActivateMailboxModule.
				if (!mailbox.IsActive)
				{
					RemoveMailboxModuleFromDictionary(mailbox);
				}
			}

			// Clients are notified after every pass, even when nothing changed.
			OnEntriesChanged();
			SessionManager.AddChangeInfoToAllClients(Changes);
		}

		/// <summary>
		/// Activates the specified mailbox module, if not already active.
		/// </summary>
		/// <param name="mailbox">The mailbox that should be activated.</param>
		private void ActivateMailboxModule(LantavoMailboxInfo mailbox)
		{
			LantavoMailboxType mailboxType = null;
			_mailboxTypeIdToMailboxFactoryDictionary.TryGetValue(mailbox.MailboxTypeId, out var mailboxFactory);
			if (mailboxFactory != null)
			{
				mailboxFactory.AutoCompleteMailboxInfo(mailbox);
				mailboxType = mailboxFactory.MailboxType(mailbox.MailboxTypeId);
			}
			mailbox.CloudServicesProxyAddress = ConfigurationManager.AppSettings["CloudServicesProxyAddress"];
			var ipAddress = SettingManager.NetworkSetting.IpAddress;
			mailbox.IsVisible = true;
			// Without an IP address, no callback URLs can be built. Every mailbox except a known
			// Local one is then hidden, and a hidden mailbox gets no module.
			if (string.IsNullOrWhiteSpace(ipAddress))
			{
				if (mailboxType == null || mailboxType.Group != LantavoMailboxGroup.Local) // not required for local mailbox
				{
					LantavoTracer.TraceWarning(
						"No valid ip address found. Callback addresses for mailbox '{0}' (Type {1}) can't be created. Mailbox will be disabled and hidden.",
						mailbox.DisplayName,
						mailboxType?.DisplayName);
					mailbox.IsVisible = false;
				}
			}
			else
			{
				string port = string.Empty;
				string serverName = "localhost";

				if (SettingManager.ServerSetting.WebserverPort != 80 && SettingManager.ServerSetting.WebserverPort != 0)
				{
					port = ":" + SettingManager.ServerSetting.WebserverPort.ToString(CultureInfo.InvariantCulture);
				}
				else
				{
					try
					{
						// If the host name lookup fails, serverName keeps "localhost".
						serverName = Dns.GetHostEntry(string.Empty).HostName;
					}
					catch (Exception)
					{
						LantavoTracer.TraceInfo("Falling back to localhost, because hostname can't be determined.");
					}
				}

				mailbox.LocalCallbackAddress = string.Format(
					CultureInfo.InvariantCulture,
					"http://{0}{1}/CloudServices/ProcessOAuth2AuthorizationCode/",
					serverName, port);
				// callback with querystring variable instead of url param for the case the original request id contains a 'slash' - otherwise all will break

				mailbox.DirectAuthorizationCompletedCallbackUrl = new Uri(string.Format(
					CultureInfo.InvariantCulture,
					"http://{0}{1}/CloudServices/AuthorizationCompleted?requestID={{0}}",
					serverName, port));
			}

			if (mailbox.IsVisible)
			{
				LantavoMailboxModuleWrapper moduleWrapper = null;

				lock (_mailboxIdToMailboxModule)
				{
					// Only the lookup runs under the lock. Creating the module happens outside it,
					// so another activation (the one the module's rewritten preset starts) may
					// add a module for the same id first; AddMailboxModuleToDictionary keeps that one.
					if (!_mailboxIdToMailboxModule.TryGetValue(mailbox.Id, out moduleWrapper))
					{
						moduleWrapper = null;
					}
				}

				if (moduleWrapper == null)
				{
					// CreateMailboxModule returns null for an unknown type, and
					// AddMailboxModuleToDictionary ignores null.
					var moduleWrapper2 = CreateMailboxModule(mailbox, SettingManager.ServerSetting.MailboxDirectory);
					AddMailboxModuleToDictionary(moduleWrapper2);
				}
			}
		}

		private void RemoveMailboxModuleFromDictionary(LantavoMailboxInfo mailboxInfo)
		{
			if (mailboxInfo != null)
			{
				lock (_mailboxIdToMailboxModule)
				{
					if (_mailboxIdToMailboxModule.TryGetValue(mailboxInfo.Id, out var mailboxModule))
					{
						_mailboxIdToMailboxModule.Remove(mailboxInfo.Id);
						mailboxModule.DownloadFinished -= MailboxModule_DownloadFinished;
						mailboxModule.UploadFinished -= MailboxModule_UploadFinished;

						// Only tagged local mailboxes delete their stored content when removed.
						// Static and external mailboxes keep their data.
						if (mailboxInfo.TagType == LantavoTagType.Tagged && mailboxInfo.Group == LantavoMailboxGroup.Local)
						{
							mailboxModule.DeleteMailboxAsync().Wait();
						}
					}
				}
			}
		}

		private void AddMailboxModuleToDictionary(LantavoMailboxModuleWrapper mailboxModule)
		{
			if (mailboxModule != null)
			{
				lock (_mailboxIdToMailboxModule)
				{
					if (_mailboxIdToMailboxModule.ContainsKey(mailboxModule.RetrieveMailboxInfo().Id))
					{
						mailboxModule.Dispose();
						return;
					}

					_mailboxIdToMailboxModule.Add(mailboxModule.RetrieveMailboxInfo().Id, mailboxModule);
					mailboxModule.DownloadFinished += MailboxModule_DownloadFinished;
					mailboxModule.UploadFinished += MailboxModule_UploadFinished;
					mailboxModule.SetUseSecureFileShredding(
						SettingManager.ServerSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding);
				}
			}
		}

		private void MailboxModule_DownloadFinished(object sender, LantavoDownloadFinishedEventArgs e)
		{
			try
			{
				if (e != null)
				{
					OnDownloadFinished(e.Request, e.Successful);
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void MailboxModule_UploadFinished(object sender, LantavoUploadFinishedEventArgs e)
		{
			try
			{
				if (e != null)
				{
					OnUploadFinished(e.Request, e.Successful);
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void SystemUserList_SystemUserListChanged(object sender, EventArgs e)
		{
			try
			{
				if (Initialized)
				{
					UpdateMailboxModules();
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void UpdateMailboxInfo(LantavoMailboxInfo newMailboxInfo)
		{
			AddUpdatePreset(newMailboxInfo);
		}

		private LantavoMailboxModuleWrapper GetMailboxModuleById(int moduleId)
		{
			_mailboxIdToMailboxModule.TryGetValue(moduleId, out var moduleWrapper);
			return moduleWrapper;
		}

		/// <summary>
		/// This is async void, so exceptions after the first await do not reach the try/catch in
		/// MailboxRequest. Each branch catches InvalidOperationException itself and reports to the
		/// client through a callback.
		/// </summary>
		private async void ProcessMailboxRequest(
			LantavoMailboxRequest request,
			Guid clientId,
			Guid? interactionId,
			Guid? customId)
		{
			LantavoMailboxModuleWrapper sourceModule = null;
			LantavoMailboxObject resultGetRoot;
			LantavoMailboxError exception = null;

			// A TestPath request carries its mailbox in TestPathObject, and every other request
			// type carries it in SourceMailboxObject. Keep this choice in step with the switch
			// below.
			if (request.RequestType == LantavoMailboxRequestType.TestPath)
			{
				sourceModule = GetMailboxModuleById(request.TestPathObject.MailboxId);
			}
			else
			{
				sourceModule = GetMailboxModuleById(request.SourceMailboxObject.MailboxId);
			}

			if (sourceModule != null)
			{
				switch (request.RequestType)
				{
					case LantavoMailboxRequestType.Root:
						resultGetRoot = null;
						try
						{
							var result = await sourceModule.GetRootAsync(clientId).ConfigureAwait(false);
							resultGetRoot = result;
						}
						catch (InvalidOperationException)
						{
							exception = new LantavoMailboxError(LantavoMailboxErrorType.ModuleNotFound, string.Empty, sourceModule.RetrieveMailboxInfo().Id);
						}

						try
						{
							if (exception != null)
							{
								LantavoTracer.TraceWarning("{0} failed for request {1}", request.RequestType, request.RequestId);
								_callbackManager.Execute(clientId, service =>
									service.ServiceCallbackHandleMailboxResponseError(request.RequestId, exception));

							}
							else
							{
								LantavoTracer.TraceInfo("{0} succeeded for request {1}", request.RequestType, request.RequestId);
								_callbackManager.Execute(clientId, service =>
									service.ServiceCallbackHandleMailboxResponseMailboxObjects(request.RequestId,
									new LantavoMailboxResponse(request.RequestType, resultGetRoot, sourceModule.RetrieveMailboxInfo().Id)));
							}
						}
						catch (InvalidOperationException ex)
						{
							LantavoTracer.TraceExceptionMessageAndType(ex);
						}
						break;
					case LantavoMailboxRequestType.Parent:
						LantavoGetParentResult resultGetParent = null;
						try
						{
							var result = await sourceModule.GetParentAsync(
							request.SourceMailboxObject,
							clientId,
							request).ConfigureAwait(false);
							resultGetParent = result;
						}
						catch (InvalidOperationException)
						{
							exception = new LantavoMailboxError(LantavoMailboxErrorType.ModuleNotFound, string.Empty, sourceModule.RetrieveMailboxInfo().Id);
						}

						try
						{
							if (exception != null)
							{
								LantavoTracer.TraceWarning("{0} failed for request {1}", request.RequestType, request.RequestId);
								_callbackManager.Execute(clientId, service =>
									service.ServiceCallbackHandleMailboxResponseError(request.RequestId, exception));
							}
							else
							{
								if (resultGetParent.Parent != null)
								{
									LantavoTracer.TraceInfo("{0} succeeded for request {1}", request.RequestType, request.RequestId);
									_callbackManager.Execute(clientId, service =>
										service.ServiceCallbackHandleMailboxResponseMailboxObjects(request.RequestId,
										new LantavoMailboxResponse(
											request.RequestType,
											resultGetParent.Parent,
											sourceModule.RetrieveMailboxInfo().Id)));
								}
								else
								{
									LantavoTracer.TraceWarning("{0} failed for request {1}", request.RequestType, request.RequestId);
									_callbackManager.Execute(clientId, service =>
										service.ServiceCallbackHandleMailboxResponseError(request.RequestId, resultGetParent?.Exception));
								}
							}
						}
						catch (InvalidOperationException ex)
						{
							LantavoTracer.TraceExceptionMessageAndType(ex);
						}
						break;
					case LantavoMailboxRequestType.Children:
						LantavoGetChildrenResult resultGetChildren = null;

						try
						{
							var result = await sourceModule.GetChildrenAsync(
								request.SourceMailboxObject,
								clientId,
								request).ConfigureAwait(false);
							resultGetChildren = result;
						}
						catch (InvalidOperationException)
						{
							exception = new LantavoMailboxError(LantavoMailboxErrorType.ModuleNotFound, string.Empty, sourceModule.RetrieveMailboxInfo().Id);
						}

						try
						{
							if (exception != null)
							{
								LantavoTracer.TraceWarning("{0} failed for request {1}", request.RequestType, request.RequestId);
								_callbackManager.Execute(clientId, service =>
									service.ServiceCallbackHandleMailboxResponseError(request.RequestId, exception));
							}
							else
							{
								if (resultGetChildren?.Children != null)
								{
									LantavoTracer.TraceInfo("{0} succeeded for request {1}", request.RequestType, request.RequestId);
									_callbackManager.Execute(clientId, service =>
										service.ServiceCallbackHandleMailboxResponseMailboxObjects(request.RequestId,
										new LantavoMailboxResponse(
											request.RequestType,
											resultGetChildren.Children,
											sourceModule.RetrieveMailboxInfo().Id)));
								}
								else
								{
									LantavoTracer.TraceWarning("{0} failed for request {1}", request.RequestType, request.RequestId);
									_callbackManager.Execute(clientId, service =>
										service.ServiceCallbackHandleMailboxResponseError(request.RequestId, resultGetChildren?.Exception));
								}
							}
						}
						catch (InvalidOperationException ex)
						{
							LantavoTracer.TraceExceptionMessageAndType(ex);
						}
						break;
					case LantavoMailboxRequestType.Download:
						Action<bool> transferNeededCallback = null;

						// The file transfer manager is told whether a transfer is needed only when
						// the client started an interaction.
						if (interactionId != null)
						{
							transferNeededCallback = transferNeeded => _fileTransferManager.CallProcessFileInteractionReply(clientId, (Guid)interactionId, customId, transferNeeded);
						}

						try
						{
							sourceModule.DownloadFile(request, interactionId, transferNeededCallback);
							LantavoTracer.TraceInfo("{0} succeeded for request {1}", request.RequestType, request.RequestId);
						}
						catch (InvalidOperationException ex)
						{
							LantavoTracer.TraceExceptionMessageAndType(ex);
						}
						break;
					case LantavoMailboxRequestType.Upload:
						// An upload goes to the target mailbox, not to the source module that
						// passed the lookup above. This module is looked up separately and may be
						// null.
						var mailboxModule = GetMailboxModuleById(request.TargetMailboxObject.MailboxId);
						if (mailboxModule == null)
						{
							LantavoTracer.TraceWarning("mailbox target module for id {0} not found.", request.TargetMailboxObject.MailboxId);
							break;
						}
						try
						{
							mailboxModule.UploadFile(request);
							LantavoTracer.TraceInfo("{0} succeeded for request {1}", request.RequestType, request.RequestId);
						}
						catch (InvalidOperationException ex)
						{
							LantavoTracer.TraceExceptionMessageAndType(ex);
						}
						break;
					case LantavoMailboxRequestType.Login:
					case LantavoMailboxRequestType.Logout:
						LantavoTestConnectionResult resultTestConnection = null;

						try
						{
							var testResult = await sourceModule.TestConnectionAsync(clientId, request).ConfigureAwait(false);
							resultTestConnection = testResult;
						}
						catch (InvalidOperationException)
						{
							exception = new LantavoMailboxError(LantavoMailboxErrorType.ModuleNotFound, string.Empty, sourceModule.RetrieveMailboxInfo().Id);
						}

						try
						{
							if (exception != null)
							{
								LantavoTracer.TraceWarning("{0} failed for request {1}", request.RequestType, request.RequestId);
								_callbackManager.Execute(clientId, service =>
									service.ServiceCallbackHandleMailboxResponseError(request.RequestId, exception));
							}
							else
							{
								// Login and Logout both run a connection test. Only a successful
								// attempt is reported as success, and a null result counts as a
								// failure.
								if (resultTestConnection != null && resultTestConnection.ConnectionAttemptSuccessful)
								{
									LantavoTracer.TraceInfo("{0} succeeded for request {1}", request.RequestType, request.RequestId);
									_callbackManager.Execute(clientId, service =>
									service.ServiceCallbackHandleMailboxResponseMailboxObjects(request.RequestId,
									new LantavoMailboxResponse(
										request.RequestType,
										resultTestConnection.ConnectionAttemptSuccessful,
										sourceModule.RetrieveMailboxInfo().Id)));
								}
								else
								{
									LantavoTracer.TraceWarning("{0} failed for request {1}", request.RequestType, request.RequestId);
									_callbackManager.Execute(clientId, service =>
										service.ServiceCallbackHandleMailboxResponseError(request.RequestId, resultTestConnection?.ConnectionException));
								}
							}
						}
						catch (InvalidOperationException ex)
						{
							LantavoTracer.TraceExceptionMessageAndType(ex);
						}
						break;
					case LantavoMailboxRequestType.TestPath:
						LantavoPathTestResult resultTestPath = null;

						try
						{
							var result2 = await sourceModule.TestPathAsync(clientId, request).ConfigureAwait(false);
							resultTestPath = result2;
						}
						catch (InvalidOperationException)
						{
							exception = new LantavoMailboxError(LantavoMailboxErrorType.ModuleNotFound, string.Empty, sourceModule.RetrieveMailboxInfo().Id);
						}

						try
						{
							if (exception != null)
							{
								LantavoTracer.TraceWarning("{0} failed for request {1}", request.RequestType, request.RequestId);
								_callbackManager.Execute(clientId, service =>
									service.ServiceCallbackHandleMailboxResponseError(request.RequestId, exception));
							}
							else
							{
								// A TestPath result counts as success whenever it carries no
								// MailboxException.
								if (resultTestPath?.MailboxException != null)
								{
									LantavoTracer.TraceWarning("{0} failed for request {1}", request.RequestType, request.RequestId);
									_callbackManager.Execute(clientId, service =>
										service.ServiceCallbackHandleMailboxResponseError(request.RequestId, resultTestPath?.MailboxException));
								}
								else
								{
									LantavoTracer.TraceInfo("{0} succeeded for request {1}", request.RequestType, request.RequestId);
									_callbackManager.Execute(clientId, service =>
										service.ServiceCallbackHandleMailboxResponseMailboxObjects(request.RequestId,
										new LantavoMailboxResponse(
											request.RequestType,
											resultTestPath.FileAlreadyExists,
											resultTestPath.SuggestedFileName,
											resultTestPath.NextBestFileName,
											resultTestPath.NewNamingSchema,
											resultTestPath.NamingSchemaCounter,
											sourceModule.RetrieveMailboxInfo().Id)));
								}
							}
						}
						catch (InvalidOperationException ex)
						{
							LantavoTracer.TraceExceptionMessageAndType(ex);
						}
						break;
					default:
						LantavoTracer.TraceError("unhandled {0}: '{1}'", nameof(LantavoMailboxRequestType), request.RequestType);
						break;
				}
			}
			else
			{
				// This message reads SourceMailboxObject even for TestPath requests.
				LantavoTracer.TraceWarning("mailbox source module for id {0} not found.", request.SourceMailboxObject.MailboxId);
			}
		}

		/// <summary>
		/// The status flag, for example Calculating, is set and persisted before the action runs
		/// and cleared afterwards. Both steps run under _statusLock, so two actions never overlap
		/// their status updates. A fresh LantavoMailboxInfo is built from the module's current
		/// info each time, so changes made by the action are kept.
		/// </summary>
		private void ExecuteMailboxAction(Action action, LantavoMailboxStatus status, LantavoMailboxModuleWrapper moduleWrapper)
		{
			Task.Run(() =>
			{
				lock (_statusLock)
				{
					var mailboxToAdd = new LantavoMailboxInfo(moduleWrapper.RetrieveMailboxInfo());
					mailboxToAdd.Status |= status;
					AddUpdatePreset(mailboxToAdd);

					try
					{
						action();
					}
					finally
					{
						// The info is read again after the action, so anything the action changed is
						// not overwritten.
						mailboxToAdd = new LantavoMailboxInfo(moduleWrapper.RetrieveMailboxInfo());
						mailboxToAdd.Status &= ~status;
						AddUpdatePreset(mailboxToAdd);
					}
				}
			}).WaitNot("ExecuteMailboxAction");
		}

		private LantavoMailboxInfo CreateAndActivateMailbox(
			LantavoMailboxType mailboxType,
			string displayName,
			LantavoTagType tagType)
		{
			var result = CreateMailboxInfo(mailboxType, displayName, tagType);
			result = AddUpdatePreset(result);

			ActivateMailboxModule(result);

			return result;
		}

		private static LantavoMailboxInfo CreateMailboxInfo(
			LantavoMailboxType mailboxType,
			string displayName,
			LantavoTagType tagType)
		{
			var result = new LantavoMailboxInfo(mailboxType);
			result.DisplayName = displayName;
			result.TagType = tagType;
			// Status starts as Connected for types that cannot be tested, and as Unknown
			// otherwise.
			result.Port = (int)mailboxType.DefaultPort;
			// New mailboxes start hidden. ActivateMailboxModule decides visibility.
			result.IsVisible = false;
			result.IsActive = true;
			result.Status = !mailboxType.CanTestConnection
				? LantavoMailboxStatus.Connected
				: LantavoMailboxStatus.Unknown;
			return result;
		}

		/// <summary>
		/// Handles the mailbox request.
		/// </summary>
		/// <param name="request">The mailbox request that should be handled.</param>
		/// <param name="clientId">The id of the client that sent the request.</param>
		/// <param name="interactionId">The interaction id, if a user interaction should take place.</param>
		/// <param name="customId">The custom id.</param>
		/// <exception cref="System.ArgumentNullException">request</exception>
		public void MailboxRequest(
			LantavoMailboxRequest request,
			Guid clientId,
			Guid? interactionId,
			Guid? customId)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}

			try
			{
				ProcessMailboxRequest(request, clientId, interactionId, customId);
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Handles the mailbox request.
		/// </summary>
		/// <param name="request">The mailbox request that should be handled.</param>
		/// <param name="clientId">The id of the client that sent the request.</param>
		/// <exception cref="System.ArgumentNullException">request</exception>
		public void MailboxRequest(LantavoMailboxRequest request, Guid clientId)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}

			try
			{
				ProcessMailboxRequest(request, clientId, null, null);
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Handles the result of the mailbox authentication.
		/// </summary>
		/// <param name="request">
		/// The original request for the authentication.
		/// </param>
		/// <param name="canceled">
		/// Whether the authentication has been canceled by the users.
		/// </param>
		/// <param name="clientId">
		/// The ID of the client calling the method.
		/// </param>
		public void MailboxAuthentication(LantavoMailboxRequest request, bool canceled, Guid clientId)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}

			var mailboxModule = GetMailboxModuleById(request.SourceMailboxObject.MailboxId);
			if (mailboxModule == null)
			{
				LantavoTracer.TraceWarning("Mailbox module with the id {0} not found.", request.SourceMailboxObject.MailboxId);
				return;
			}

			// The code was stored by StoreAuthorizationCode under the same request id. It is
			// removed here, so each code is used at most once. If none is pending, an empty string
			// is passed on.
			var tokenRetrieved = _pendingAuthorizationCodes.TryRemove(request.RequestId, out var result);
			if (!tokenRetrieved)
			{
				LantavoTracer.TraceWarning($"Mailbox authentication {request.RequestId}: token not found in pending list");
			}

			mailboxModule.FinishAuthentication(request.RequestId, tokenRetrieved ? result : string.Empty, canceled);
		}

		/// <summary>
		/// Prepares everything that is needed for a file upload, when a file is created.
		/// </summary>
		/// <param name="fileDestinationFolder">The path to the folder where the file should be uploaded.</param>
		/// <param name="fileName">The name of the file that should the uploaded.</param>
		/// <param name="outputFileTypeExtension">The file type extension.</param>
		/// <param name="fileMailboxId">The id of the mailboxes where the file should be prepared for file uploads.</param>
		/// <param name="doIncrementFileName">The string use to indicate file overwrite.</param>
		/// <returns>Returns a LantavoMailboxUploadHelper containing and object for the file upload.</returns>
		public LantavoMailboxUploadHelper FileUploadPreparations(
			string fileDestinationFolder,
			string fileName,
			string outputFileTypeExtension,
			int fileMailboxId,
			bool doIncrementFileName)
		{
			if (fileDestinationFolder == null)
			{
				throw new ArgumentNullException("fileDestinationFolder");
			}

			if (string.IsNullOrEmpty(fileName))
			{
				throw new ArgumentNullException("fileName");
			}

			if (outputFileTypeExtension == null)
			{
				throw new ArgumentNullException("outputFileTypeExtension");
			}

			// If we have an incrementing storage, then the steps we need to do are covered directly in the module 
			// because we need to do processing (which is not efficient to do twice) to handle the issue.

			var moduleWrapper = GetMailboxModuleById(fileMailboxId);

			if (moduleWrapper != null)
			{
				// the file will be locked at this point
				LantavoMailboxUploadHelper result = null;

				try
				{
					// This blocks on the async preparation. A disposed module yields a null
					// helper, and a missing module throws ArgumentException.
					result = moduleWrapper.PrepareFileUploadAsync(
									fileDestinationFolder,
									fileName,
									outputFileTypeExtension,
									doIncrementFileName).Result;
				}
				catch (ObjectDisposedException ex)
				{
					LantavoTracer.TraceException(ex);
				}

				return result;
			}

			throw new ArgumentException("The module with the Id " + fileMailboxId + " doesn't exist.", "fileMailboxId");
		}

		/// <summary>
		/// Gets the full path of a file on the server based on the file info.
		/// </summary>
		/// <param name="sourceFileInfoBasic">The file info of the file.</param>
		/// <returns>Returns  the full path of the file.</returns>
		public string GetServerFullPath(ILantavoFileInfoBasic sourceFileInfoBasic)
		{
			if (sourceFileInfoBasic == null)
			{
				throw new ArgumentNullException("sourceFileInfoBasic");
			}

			var mailboxModule = GetMailboxModuleById(sourceFileInfoBasic.MailboxId);

			if (mailboxModule != null)
			{
				return mailboxModule.GetServerFullPath(sourceFileInfoBasic);
			}

			LantavoTracer.TraceWarning("Mailbox module with the id {0} not found.", sourceFileInfoBasic.MailboxId);
			return null;
		}

		/// <summary>
		/// Gets the name of a file based on the file info.
		/// </summary>
		/// <param name="fileInfoBasic">The file info of the file.</param>
		/// <returns>Returns the name of a file.</returns>
		public string GetFileName(ILantavoFileInfoBasic fileInfoBasic)
		{
			if (fileInfoBasic == null)
			{
				return null;
			}

			try
			{
				return Path.GetFileName(fileInfoBasic.FullPath);
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the extension of a file based on the file info.
		/// </summary>
		/// <param name="fileInfoBasic">The file info of the file.</param>
		/// <returns>Returns the extension of a file.</returns>
		public string GetExtension(ILantavoFileInfoBasic fileInfoBasic)
		{
			if (fileInfoBasic == null)
			{
				return null;
			}

			try
			{
				var result = Path.GetExtension(fileInfoBasic.FullPath);

				// According to a internal specification, cloud service mailborx module create URIs as container\file.ext, where ext is not the file name
				// The part after the second point is a GUID. So we need to truncate it to get a correct file extension (actual extension + whatever options are configured, like .zip). 
				if (result.Length > 5)
				{
					// A cloud path looks like container\file.ext.guid, so an extension longer than
					// five characters is taken as the trailing id. That segment and the dot before
					// it are cut off, and the extension is read again. Example: for
					// "c\scan.pdf.1234abcd" the first result is ".1234abcd" (9 characters), the
					// full path shrinks by 9, and the result becomes ".pdf".
					result = Path.GetExtension(
						fileInfoBasic.FullPath.Remove(
							fileInfoBasic.FullPath.Length - result.Length));
				}

				// mask out invalid file name characters
				var invalidChars = Path.GetInvalidFileNameChars();
				// Characters that are invalid in file names become '_', so the extension can be
				// reused as part of a local file name.
				foreach (var invalidChar in invalidChars)
				{
					if (result.Contains(invalidChar))
					{
						result = result.Replace(invalidChar, '_');
					}
				}

				return result;
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		/// <summary>
		/// To be called by the CloudServices service from the LantavoCloudService.cs class,
		/// so that accessing cloud mailboxes using the frontend OAuth 2.0 proxy for cloud services
		/// will work and the access code returned from the URI will be stored within the
		/// LantavoSelect application in transit (rather than delivered to a browser as the final Auth URI target would otherwise normally do).
		/// </summary>
		public void StoreAuthorizationCode(Guid requestId, string authorizationCode)
		{
			// A repeated callback for the same request replaces the earlier code.
			_pendingAuthorizationCodes.AddOrUpdate(requestId, s => authorizationCode, (key, existingValue) => authorizationCode);
			LantavoTracer.TraceInfo("Authorization code stored for request {0}", requestId);
		}

		public LantavoMailboxInfo CreateMailbox(LantavoMailboxType mailboxType)
		{
			if (mailboxType == null)
			{
				throw new ArgumentNullException("mailboxType");
			}
			
			// A new GUID serves as a unique placeholder display name.
			return CreateAndActivateMailbox(mailboxType, Guid.NewGuid().ToString(), LantavoTagType.Tagged);
		}

		public void EmptyMailbox(int mailboxId)
		{
			var module = GetMailboxModuleById(mailboxId);

			// Mailboxes with CanBeCleaned false, such as the static ones, are never emptied. They
			// log the same "not found" warning.
			if (module != null && module.RetrieveMailboxInfo().CanBeCleaned)
			{
				ExecuteMailboxAction(() =>
				{
					module.EmptyMailboxAsync().Wait();
				}, LantavoMailboxStatus.Calculating, module);
			}
			else
			{
				LantavoTracer.TraceWarning("Mailbox module with the id {0} not found.", mailboxId);
			}
		}

		public void TransferMailbox(int mailboxId, Guid transferId, Guid clientId)
		{
			var module = GetMailboxModuleById(mailboxId);

			if (module != null)
			{
				ExecuteMailboxAction(() =>
				{
					var zipPath = LantavoNewTools.GetTempFileName("zip", false);

					// The zip is offered to the client only if zipping reports success.
					if (module.ZipMailboxAsync(zipPath).Result)
					{
						var fileInfo = new LantavoFileInfo(zipPath);
						_fileTransferManager.InitiateFileInteraction(clientId, transferId, LantavoInteractionCategory.Transfer, fileInfo, null, null);
					}
				}, LantavoMailboxStatus.Calculating, module);
			}
			else
			{
				LantavoTracer.TraceWarning("Mailbox module with the id {0} not found.", mailboxId);
			}
		}

		#endregion
	}
}
