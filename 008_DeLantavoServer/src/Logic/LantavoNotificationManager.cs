using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Helpers;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.DirectoryServices.AccountManagement;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml.Serialization;

namespace De.Lantavo.Server.Logic
{
	public class LantavoNotificationManager : LantavoPresetManager<LantavoNotificationEntry>, ILantavoNotificationManager, ILantavoPresetManager<LantavoNotificationEntry>
	{
		//Logs notifications already sent(eg how many prints)
		public const string SENT_NOTIFICATIONS_FILE_NAME = "sent_notifications.xml";

		//If this bit is set in the printer status, the printer is waiting for the deck setting on the printer
		//There is no way to clear the request for setting the deck from our application, but there are no
		//settings being made at the deck.
		//Two scenarios exist where settings can be made at the deck:
		//	a. If the deck of the printer is missing the denoting yellow plate
		//	b. If the denoting yellow plate is present, but differs from the settings made at the machine deck.
		//In both cases a denoting message is send. Depending on the configuration on the machine, the message is sent only
		//once in the lifetime run of the machine(it stays locked until unlocked via machine UI) or the message is sent every
		//wake-up, but the machine is unlocked with the first print job.
		//If such a scenario exists, defer the sending of the notification if no other error states prevent clearing of the state.
		//If the condition remains until some other issue prevents clearing, the notification is sent anyhow.
		const long _requestingTheDeckSetting = 0x1000000;

		private readonly ILantavoTargetManager _targetManager = null;
		private readonly ILantavoJobManager _jobManager = null;
		private readonly ILantavoAccountingLogManager _accountingLogManager = null;
		private readonly ILantavoCallbackManager<ILantavoServiceCallback> _callbackManager = null;
		private readonly ILantavoEmailSender _emailSender = null;
		private readonly ILantavoLicenseManager _licenseManager = null;
		private readonly ILantavoDorrelorConnectManager _dorrelorConnectManager = null;
		//To manage their the usage of the single instance, store a reference of the installed printer object model member of interest with a unifying interface. 
		private readonly List<LantavoNotificationPlaceholder> _placeholders = null;
		private LantavoInstalledPrinter _hostPrinter = null;
		private LantavoNotificationManagerPersistentData _persistentData = null;
		private readonly Timer _meteredNotificationTimer = null;
		private readonly TimeSpan _meteredNotificationTimerDueTime = new TimeSpan(0, 1, 0); //One minute after start
		private readonly TimeSpan _meteredNotificationTimerPeriod = new TimeSpan(0, 0, 0, 0, Timeout.Infinite);
		private readonly IList<RollInfo> _lastValidRollInfos = new List<RollInfo>();
		private readonly Dictionary<LantavoOpenApiCapableCounter, LantavoNotificationPlaceholder> _placeholderForCounters = new Dictionary<LantavoOpenApiCapableCounter, LantavoNotificationPlaceholder>();
		private readonly List<LantavoNotificationEntry> _registeredNotification = new List<LantavoNotificationEntry>();
		private readonly ILantavoUserAccountingProvider _userAccountingProvider = null;
		private readonly Dictionary<LantavoOpenApiCapableCounter, LantavoNotificationPlaceholder> _placeholderForCounterUnits = new Dictionary<LantavoOpenApiCapableCounter, LantavoNotificationPlaceholder>();

		private bool _isInMediaConfiguration = false;
		private DeviceMessageKinds _alreadySentMessageKind = (DeviceMessageKinds)0;
		private long _lastPrintCountSent = 0;
		private long _lastScanCountSent = 0;

		public ReadOnlyCollection<LantavoNotificationPlaceholder> Placeholders
		{
			get
			{
				ReaderWriterLock.EnterReadLock();
				try
				{
					return _placeholders.ToList().AsReadOnly();
				}
				finally
				{
					ReaderWriterLock.ExitReadLock();
				}
			}
		}
		public LantavoNotificationManager(
			ILantavoSessionManager sessionManager,
			ILantavoSettingManager settingManager,
			ILantavoTargetManager targetManager,
			ILantavoJobManager jobManager,
			ILantavoAccountingLogManager accountingLogManager,
			ILantavoCallbackManager<ILantavoServiceCallback> callbackManager,
			ILantavoUserAccountingProvider userAccountingProvider,
			ILantavoEmailSender emailSender,
			ILantavoLicenseManager licenseManager,
			ILantavoDorrelorConnectManager dorrelorConnectManager) : base(LantavoChanges.NotificationManager, "notifications.xml", sessionManager, settingManager, false, null, true)
		{
			_targetManager = targetManager ?? throw new ArgumentNullException(nameof(targetManager));
			_jobManager = jobManager ?? throw new ArgumentNullException(nameof(jobManager));
			_accountingLogManager = accountingLogManager ?? throw new ArgumentNullException(nameof(accountingLogManager));
			_callbackManager = callbackManager ?? throw new ArgumentNullException(nameof(callbackManager));
			_emailSender = emailSender ?? throw new ArgumentNullException(nameof(emailSender));
			_licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
			_dorrelorConnectManager = dorrelorConnectManager ?? throw new ArgumentNullException(nameof(dorrelorConnectManager));
			_placeholders = new List<LantavoNotificationPlaceholder>();
			_persistentData = new LantavoNotificationManagerPersistentData();
			_targetManager.TargetChanged += TargetManager_TargetChanged;
			_jobManager.PendingJobsCollectionChanged += JobManager_PendingJobsCollectionChanged;
			// The timer starts in the constructor with a one-minute delay, and its handler waits
			// for initialization.
			_meteredNotificationTimer = new Timer(MeteredNotification_TimerEvent, null, _meteredNotificationTimerDueTime, _meteredNotificationTimerPeriod);
			_userAccountingProvider = userAccountingProvider ?? throw new ArgumentNullException(nameof(userAccountingProvider));

			// There is one baseline slot per roll index, seven in all, so rolls can be compared by
			// position.
			_lastValidRollInfos.Add(new RollInfo());
			_lastValidRollInfos.Add(new RollInfo());
			_lastValidRollInfos.Add(new RollInfo());
			_lastValidRollInfos.Add(new RollInfo());
			_lastValidRollInfos.Add(new RollInfo());
			_lastValidRollInfos.Add(new RollInfo());
			_lastValidRollInfos.Add(new RollInfo());
		}
		private void TargetManager_TargetChanged(object sender, LantavoTargetChangedEventArgs e)
		{
			try
			{
				if (e.ChangeType.HasFlag(LantavoTargetChangeTypes.TargetCreated) || e.ChangeType.HasFlag(LantavoTargetChangeTypes.TargetExchanged) || e.ChangeType.HasFlag(LantavoTargetChangeTypes.TargetRemoved))
				{
					//Manage the instances of the installed printer object models which have to survive when the IsOnline becomes false
					RegisterHostPrinter(_targetManager.HostPrinter);
				}

				if (_hostPrinter != null)
				{
					if (e.ChangeType.HasFlag(LantavoTargetChangeTypes.TargetChanged) && e.TargetId == _hostPrinter.Id)
					{
						CheckPrinterStateErrorChanged();
						CheckPrinterStateWarningAndActivtiesChanged();
					}
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void DorrelorConnectConnector_DesiredKeyCodeChanged(object sender, DesiredKeyCodeChangedEventArgs e)
		{
			SetNewKeyCode(e.DesiredKeyCode);
		}

		private void FeederState_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				if (_hostPrinter.PrinterStateInfo.BidiState.State == LantavoBidiState.Online)
				{
					// Feeders are matched by their state object, because the event sender is the
					// state and not the feeder.
					var feeder = _hostPrinter.PrinterStateInfo.Feeders.Where(x => x.State == sender).FirstOrDefault();
					// Slot feeders are excluded from feeder notifications.
					if (feeder != null && feeder.Type != LantavoFeederType.Slot)
					{
						uint feederIndex = feeder.Index;
						if (e.PropertyName == nameof(LantavoFeederState.Errors))
						{
							var newErrors = feeder.State.Errors;
							var lastErrors = LantavoFeederErrors.None;
							// On the first event for an index, the new value is stored as the
							// baseline and compared against None. This can still raise a notice
							// for an error already present.
							if (!_persistentData.LastFeederErrors.TryGetValue(feederIndex, out var tmp))
							{
								_persistentData.LastFeederErrors[feederIndex] = newErrors;
							}
							else
							{
								lastErrors = tmp;
							}
							//Feeder emptyly
							//check for transitioning inactive to active because it is maps to send 
							//both, metered and placeholder oriented notifications
							if (!lastErrors.HasFlag(LantavoFeederErrors.Empty) && newErrors.HasFlag(LantavoFeederErrors.Empty))
							{
								DoNotify(LantavoNotificationTypes.FeederEmpty, feederIndex);
							}
							else if (lastErrors != LantavoFeederErrors.None && newErrors == LantavoFeederErrors.None)
							{
								DoNotify(LantavoNotificationTypes.Problem, feederIndex);
							}
							else if (lastErrors != newErrors)
							{
								DoNotify(LantavoNotificationTypes.FeederInstable, feederIndex);
							}
							// The state is stored after notifying. A notice that throws is caught
							// below, and the baseline is then not advanced.
							_persistentData.LastFeederErrors[feederIndex] = newErrors;
						}
						else if (e.PropertyName == nameof(LantavoFeederState.Warnings))
						{
							var newWarnings = feeder.State.Warnings;
							var lastWarnings = LantavoFeederWarnings.None;
							if (!_persistentData.LastFeederWarnings.TryGetValue(feederIndex, out var tmp))
							{
								_persistentData.LastFeederWarnings[feederIndex] = newWarnings;
							}
							else
							{
								lastWarnings = tmp;
							}
							// Warnings report only the edge from none to some and from some to
							// none. A change between two non-empty warning sets sends nothing.
							if (lastWarnings == LantavoFeederWarnings.None && newWarnings != LantavoFeederWarnings.None)
							{
								DoNotify(LantavoNotificationTypes.FeederWarning, feederIndex);
							}
							else if (lastWarnings != LantavoFeederWarnings.None && newWarnings == LantavoFeederWarnings.None)
							{
								DoNotify(LantavoNotificationTypes.Problem, feederIndex);
							}
							_persistentData.LastFeederWarnings[feederIndex] = newWarnings;
						}
					}
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}
		private LantavoColorantCartridge CartridgeSendingStateChange(object sender)
		{
			if (_hostPrinter.PrinterStateInfo.BidiState.State == LantavoBidiState.Online)
			{
				return _hostPrinter.PrinterStateInfo.ColorantCartridges.FirstOrDefault(x => x.State == sender);
			}
			return null;
		}
		private void TonerState_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				switch (e.PropertyName)
				{
					case nameof(LantavoColorantCartridgeState.Errors):
						LantavoColorantCartridge cartridge = CartridgeSendingStateChange(sender);
						if (cartridge != null)
						{
							uint cartridgeIndex = cartridge.Index;
							LantavoCartridgeErrors newErrors = cartridge.State.Errors;
							LantavoCartridgeErrors lastErrors = LantavoCartridgeErrors.None;
							if (!_persistentData.LastCartridgeErrors.TryGetValue(cartridgeIndex, out var tmp))
							{
								_persistentData.LastCartridgeErrors[cartridgeIndex] = newErrors;
							}
							else
							{
								lastErrors = tmp;
							}
							//toner out
							//check for transitioning inactive to active because it is maps to send 
							//both, metered and placeholder oriented notifications
							if (!lastErrors.HasFlag(LantavoCartridgeErrors.Empty) && newErrors.HasFlag(LantavoCartridgeErrors.Empty))
							{
								DoNotify(LantavoNotificationTypes.TonerEmpty, cartridgeIndex);
							}
							else if (lastErrors != LantavoCartridgeErrors.None && newErrors == LantavoCartridgeErrors.None)
							{
								DoNotify(LantavoNotificationTypes.Problem, cartridgeIndex);
							}
							else if (lastErrors != newErrors)
							{
								DoNotify(LantavoNotificationTypes.TonerInstable, cartridgeIndex);
							}
							_persistentData.LastCartridgeErrors[cartridgeIndex] = newErrors;
						}
						break;

					case nameof(LantavoColorantCartridgeState.Warnings):
						cartridge = CartridgeSendingStateChange(sender);
						if (cartridge != null)
						{
							uint cartridgeIndex = cartridge.Index;
							LantavoCartridgeWarnings newWarnings = cartridge.State.Warnings;
							LantavoCartridgeWarnings lastWarnings = LantavoCartridgeWarnings.None;
							if (!_persistentData.LastCartridgeWarnings.TryGetValue(cartridgeIndex, out var tmp))
							{
								_persistentData.LastCartridgeWarnings[cartridgeIndex] = newWarnings;
							}
							else
							{
								lastWarnings = tmp;
							}
							//toner low
							//check for transitioning inactive to active because it is maps to send 
							//both, metered and placeholder oriented notifications
							if (!lastWarnings.HasFlag(LantavoCartridgeWarnings.TonerLow) && newWarnings.HasFlag(LantavoCartridgeWarnings.TonerLow))
							{
								DoNotify(LantavoNotificationTypes.TonerLow, cartridgeIndex);
							}
							//toner out is warning and error so it should show info that the cartridge is working again
							else if (lastWarnings != LantavoCartridgeWarnings.None && newWarnings == LantavoCartridgeWarnings.None)
							{
								DoNotify(LantavoNotificationTypes.Problem, cartridgeIndex);
							}
							else if (lastWarnings != newWarnings)
							{
								DoNotify(LantavoNotificationTypes.TonerInstable, cartridgeIndex);
							}
							_persistentData.LastCartridgeWarnings[cartridgeIndex] = newWarnings;
						}
						break;
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}
		private void WebCleanerState_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				//Can only set by sending as value, hence:
				if (_hostPrinter.PrinterStateInfo.BidiState.State == LantavoBidiState.Online)
				{
					// The sender is matched against the web cleaner state objects. A sender that
					// is not found leaves this null.
					var adapterWebCleaner = _hostPrinter.PrinterStateInfo.ExtraCartridges.FirstOrDefault(x => x.State == sender);
					switch (e.PropertyName)
					{
						case nameof(LantavoColorantCartridgeState.Warnings):
							//Warning state is only maintained out of adapterStateInfo.BidiState.WebCleaner from the AdapterWebCleaner.Error property
							var lastWarnings = _persistentData.LastWebStateWarning;
							var newWarnings = adapterWebCleaner.State.Warnings;
							// The web cleaner reuses the cartridge flags: TonerLow stands for its
							// warning and Empty for its empty state. Only rising edges notify, and
							// there is no cleared notice.
							if (!lastWarnings.HasFlag(LantavoCartridgeWarnings.TonerLow) && newWarnings.HasFlag(LantavoCartridgeWarnings.TonerLow))
							{
								DoNotify(LantavoNotificationTypes.WebStateWarning, 0);
							}
							_persistentData.LastWebStateWarning = newWarnings;
							break;

						case nameof(LantavoColorantCartridgeState.Errors):
							var lastErrors = _persistentData.LastWebStateError;
							var newErrors = adapterWebCleaner.State.Errors;
							if (!lastErrors.HasFlag(LantavoCartridgeErrors.Empty) && newErrors.HasFlag(LantavoCartridgeErrors.Empty))
							{
								DoNotify(LantavoNotificationTypes.WebStateEmpty, 0);
							}
							_persistentData.LastWebStateError = newErrors;
							break;
					}
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}
		private void PrinterStateCounter_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				//The counter is updated perodically
				if (e.PropertyName == nameof(LantavoCommonCounter.TotalCounter))
				{
					DoNotify(LantavoNotificationTypes.Counter, 0);
				}
				//And the change where a counter is enabled by the printer
				else if (e.PropertyName == nameof(LantavoOpenApiCounters.SupportedCounters))
				{
					UpdateCounterPlaceholders();
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}
		/// <summary>
		/// The timer is one-shot with an infinite period and is re-armed after every run, including
		/// failing runs. Ticks therefore never overlap and the check repeats every minute.
		/// </summary>
		private void MeteredNotification_TimerEvent(object sender)
		{
			try
			{
				// Ticks before initialization are skipped, because presets and persistent data may
				// not be loaded yet.
				if (Initialized)
					DoNotify(LantavoNotificationTypes.Metered, 0);
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceExceptionMessageAndType(ex);
			}
			// Re-arming sits outside the try block so an exception cannot stop the periodic check.
			_meteredNotificationTimer.Change(_meteredNotificationTimerDueTime, _meteredNotificationTimerPeriod);
		}
		private void JobManager_PendingJobsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			try
			{
				switch (e.Action)
				{
					case NotifyCollectionChangedAction.Remove:
						if (e.OldItems != null)
						{
							foreach (object oldItem in e.OldItems)
							{
								//Notify when someting spooled and finished after spooling and when they landed in output after printing on the machine, ignore locally forwarded jobs
								var jobItem = oldItem as LantavoJobItemSubset;
								var statuses = jobItem.GetStatuses();
								// Successful completion and local forwarding are removed before
								// comparing, so a job that only finished spooling matches exactly.
								// A locally forwarded job still matches, which is how it gets
								// ignored here.
								statuses &= ~LantavoProcessingStatuses.ProcessingFinishedSuccessfully;
								statuses &= ~LantavoProcessingStatuses.LocallyForwarded;
								if (statuses == LantavoProcessingStatuses.FinishedSpooling)
									DoNotify(LantavoNotificationTypes.PrintOrScanFinishedSpool, jobItem.Id);
								// The at-printer notice depends only on the output location, so
								// one removal can send both notices.
								if (statuses.HasFlag(LantavoProcessingStatuses.JobLocationOutput))
									DoNotify(LantavoNotificationTypes.PrintOrScanFinishedAtPrinter, jobItem.Id);
							}
						}
						break;

					case NotifyCollectionChangedAction.Add:
						if (e.NewItems != null)
						{
							foreach (object newItem in e.NewItems)
							{
								//Notify when a job enters PendingJobs
								var jobItem = newItem as LantavoJobItemSubset;
								// Every job added to the pending list sends the
								// processing-finished notice.
								DoNotify(LantavoNotificationTypes.PrintOrScanFinishedProcessing, jobItem.Id);
							}
						}
						break;
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}
		private void This_EntriesChanged(object sender, EventArgs eventArgs)
		{
			try
			{
				//InitList initializes to unchanged state and removes all links to property changed handlers
				//then it binds to all items willing to listen to the changed event
				//i do not know how to unbind from all items willing to listen for changes or detect who is listening
				InitListEntries();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}
		private void NotificationEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				if (sender is LantavoNotificationEntry notificationEntry)
				{
					switch (e.PropertyName)
					{
						// Changes to the schedule need no action, because the next sending time is
						// computed from the entry on every check.
						case nameof(LantavoNotificationEntry.EmailSendingDayOfMonth):
						case nameof(LantavoNotificationEntry.EmailSendingInterval):
						case nameof(LantavoNotificationEntry.EmailSendingTime):
						case nameof(LantavoNotificationEntry.EmailSendingWeekday):
							break;
						case nameof(LantavoNotificationEntry.MaintenanceThreshold):
							// Changing the threshold resets the counter baseline to zero, so the
							// next counter check compares against the full total.
							LastEmailSendData(notificationEntry).TotalCounter = 0;
							break;
					}
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}
		private void ExtraCartridges_CollectionChanged(object sender, NotifyCollectionChangedEventArgs eventArgs)
		{
			try
			{
				if (eventArgs.Action == NotifyCollectionChangedAction.Add)
				{
					if (eventArgs.NewItems != null)
						foreach (object newItem in eventArgs.NewItems)
						{
							var extraCartridge = newItem as LantavoExtraCartridge; //Only accept extra cartridges that are actually the web cleaner
							if (extraCartridge != null && extraCartridge.Type == LantavoExtraCartridgeType.WebCleaner)
							{
								extraCartridge.State.PropertyChanged += WebCleanerState_PropertyChanged;
							}
						}
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}
		#region ILantavoSharedManager<LantavoNotificationEntry> Members
		public override void Initialize(bool doCheckList)
		{
			// The base initialization runs first, so the presets exist before the send data and
			// handlers are set up.
			base.Initialize(doCheckList);
			EntriesChanged += This_EntriesChanged;
			InitListEntries();
		}
		#endregion ILantavoSharedManager<LantavoNotificationEntry> Members
		#region LantavoListManagerBase<LantavoNotificationEntry, long> Members
		/// <summary>
		/// The placeholders must exist before the printer is registered, because registering
		/// updates their visibility. Persisted data must be loaded before registering, so the
		/// printer id comparison sees the stored id.
		/// </summary>
		protected override void InitSystemList()
		{
			InitPlaceholderList();
			LoadPersistentSetting();
			RegisterHostPrinter(_targetManager.HostPrinter);
		}
		private void InitPlaceholderList()
		{
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.NotificationPlaceholder_EventMessage_Name,
				Description = LantavoCommonResource.NotificationPlaceholder_EventMessage_Description,
				LocalizationKey = "NotificationPlaceholder_EventMessage_Tooltip",
				NotificationEvents = LantavoNotificationTypes.FeederEmpty | LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.PrinterWarmup | LantavoNotificationTypes.PrinterColdStart | LantavoNotificationTypes.PrinterError | LantavoNotificationTypes.PrintOrScanFinishedProcessing | LantavoNotificationTypes.PrintOrScanFinishedSpool | LantavoNotificationTypes.PrintOrScanFinishedAtPrinter | LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter | LantavoNotificationTypes.WebStateWarning | LantavoNotificationTypes.TonerLow | LantavoNotificationTypes.WebStateEmpty | LantavoNotificationTypes.AdapterPositionError,
				IsActive = true,
				IsVisible = true,
				Id = 0,
				ReaderWriterLock = ReaderWriterLock
			});
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.CommonPlaceholder_PrinterName_Name,
				Description = LantavoCommonResource.CommonPlaceholder_PrinterName_Description,
				LocalizationKey = "Placeholder_PrinterName_Tooltip",
				NotificationEvents = LantavoNotificationTypes.FeederEmpty | LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.PrinterWarmup | LantavoNotificationTypes.PrinterColdStart | LantavoNotificationTypes.PrinterError | LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter | LantavoNotificationTypes.WebStateWarning | LantavoNotificationTypes.TonerLow | LantavoNotificationTypes.WebStateEmpty | LantavoNotificationTypes.AdapterPositionError,
				IsActive = true,
				IsVisible = true,
				Id = 1,
				ReaderWriterLock = ReaderWriterLock
			});
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.CommonPlaceholder_PrinterIp_Name,
				Description = LantavoCommonResource.CommonPlaceholder_PrinterIp_Description,
				LocalizationKey = "NotificationPlaceholder_PrinterIp_Tooltip",
				NotificationEvents = LantavoNotificationTypes.FeederEmpty | LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.PrinterWarmup | LantavoNotificationTypes.PrinterColdStart | LantavoNotificationTypes.PrinterError | LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter | LantavoNotificationTypes.WebStateWarning | LantavoNotificationTypes.TonerLow | LantavoNotificationTypes.WebStateEmpty | LantavoNotificationTypes.AdapterPositionError,
				IsActive = true,
				IsVisible = true,
				Id = 2,
				ReaderWriterLock = ReaderWriterLock
			});
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.CommonPlaceholder_PrinterSerialNumber_Name,
				Description = LantavoCommonResource.CommonPlaceholder_PrinterSerialNumber_Description,
				LocalizationKey = "NotificationPlaceholder_PrinterSerialNumber_Tooltip",
				NotificationEvents = LantavoNotificationTypes.FeederEmpty | LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.PrinterWarmup | LantavoNotificationTypes.PrinterColdStart | LantavoNotificationTypes.PrinterError | LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter | LantavoNotificationTypes.WebStateWarning | LantavoNotificationTypes.TonerLow | LantavoNotificationTypes.WebStateEmpty | LantavoNotificationTypes.AdapterPositionError,
				IsActive = true,
				IsVisible = true,
				Id = 3,
				ReaderWriterLock = ReaderWriterLock
			});
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.NotificationPlaceholder_DealerName_Name,
				Description = LantavoCommonResource.NotificationPlaceholder_DealerName_Description,
				LocalizationKey = "NotificationPlaceholder_DealerName_Tooltip",
				NotificationEvents = LantavoNotificationTypes.FeederEmpty | LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.PrinterWarmup | LantavoNotificationTypes.PrinterColdStart | LantavoNotificationTypes.PrinterError | LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter | LantavoNotificationTypes.WebStateWarning | LantavoNotificationTypes.TonerLow | LantavoNotificationTypes.WebStateEmpty | LantavoNotificationTypes.AdapterPositionError,
				IsActive = true,
				IsVisible = true,
				Id = 4,
				ReaderWriterLock = ReaderWriterLock
			});
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.NotificationPlaceholder_DealerPhone_Name,
				Description = LantavoCommonResource.NotificationPlaceholder_DealerPhone_Description,
				LocalizationKey = "NotificationPlaceholder_DealerPhone_Tooltip",
				NotificationEvents = LantavoNotificationTypes.FeederEmpty | LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.PrinterWarmup | LantavoNotificationTypes.PrinterColdStart | LantavoNotificationTypes.PrinterError | LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter | LantavoNotificationTypes.WebStateWarning | LantavoNotificationTypes.TonerLow | LantavoNotificationTypes.WebStateEmpty | LantavoNotificationTypes.AdapterPositionError,
				IsActive = true,
				IsVisible = true,
				Id = 5,
				ReaderWriterLock = ReaderWriterLock
			});
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.CommonPlaceholder_CounterA_Name,
				Description = LantavoCommonResource.CommonPlaceholder_CounterA_Description,
				LocalizationKey = "NotificationPlaceholder_PrintedArea_Tooltip",
				NotificationEvents = LantavoNotificationTypes.FeederEmpty | LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.PrinterWarmup | LantavoNotificationTypes.PrinterColdStart | LantavoNotificationTypes.PrinterError | LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter | LantavoNotificationTypes.WebStateWarning | LantavoNotificationTypes.TonerLow | LantavoNotificationTypes.WebStateEmpty | LantavoNotificationTypes.AdapterPositionError,
				IsActive = true,
				IsVisible = true,
				Id = 6,
				ReaderWriterLock = ReaderWriterLock
			});
			// The map links each counter kind to its placeholder so visibility can follow the
			// printer's supported counters.
			_placeholderForCounters[LantavoOpenApiCapableCounter.CounterA] = _placeholders.Last();
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.CommonPlaceholder_CounterAUnit_Name,
				Description = LantavoCommonResource.CommonPlaceholder_CounterAUnit_Description,
				LocalizationKey = "NotificationPlaceholder_PrintedAreaUnit_Tooltip",
				NotificationEvents = LantavoNotificationTypes.FeederEmpty | LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.PrinterWarmup | LantavoNotificationTypes.PrinterColdStart | LantavoNotificationTypes.PrinterError | LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter | LantavoNotificationTypes.WebStateWarning | LantavoNotificationTypes.TonerLow | LantavoNotificationTypes.WebStateEmpty | LantavoNotificationTypes.AdapterPositionError,
				IsActive = true,
				IsVisible = true,
				Id = 7,
				ReaderWriterLock = ReaderWriterLock
			});
			_placeholderForCounterUnits[LantavoOpenApiCapableCounter.CounterA] = _placeholders.Last();
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.CommonPlaceholder_CounterB_Name,
				Description = LantavoCommonResource.CommonPlaceholder_CounterB_Description,
				LocalizationKey = "NotificationPlaceholder_PrintedLength_Tooltip",
				NotificationEvents = LantavoNotificationTypes.FeederEmpty | LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.PrinterWarmup | LantavoNotificationTypes.PrinterColdStart | LantavoNotificationTypes.PrinterError | LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter | LantavoNotificationTypes.WebStateWarning | LantavoNotificationTypes.TonerLow | LantavoNotificationTypes.WebStateEmpty | LantavoNotificationTypes.AdapterPositionError,
				IsActive = true,
				IsVisible = true,
				Id = 8,
				ReaderWriterLock = ReaderWriterLock
			});
			_placeholderForCounters[LantavoOpenApiCapableCounter.CounterB] = _placeholders.Last();
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.CommonPlaceholder_CounterBUnit_Name,
				Description = LantavoCommonResource.CommonPlaceholder_CounterBUnit_Description,
				LocalizationKey = "NotificationPlaceholder_PrintedLengthUnit_Tooltip",
				NotificationEvents = LantavoNotificationTypes.FeederEmpty | LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.PrinterWarmup | LantavoNotificationTypes.PrinterColdStart | LantavoNotificationTypes.PrinterError | LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter | LantavoNotificationTypes.WebStateWarning | LantavoNotificationTypes.TonerLow | LantavoNotificationTypes.WebStateEmpty | LantavoNotificationTypes.AdapterPositionError,
				IsActive = true,
				IsVisible = true,
				Id = 9,
				ReaderWriterLock = ReaderWriterLock
			});
			_placeholderForCounterUnits[LantavoOpenApiCapableCounter.CounterB] = _placeholders.Last();

			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.CommonPlaceholder_TotalRun_Name,
				Description = LantavoCommonResource.CommonPlaceholder_TotalRun_Description,
				LocalizationKey = "NotificationPlaceholder_TotalRun_Tooltip",
				NotificationEvents = LantavoNotificationTypes.FeederEmpty | LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.PrinterWarmup | LantavoNotificationTypes.PrinterColdStart | LantavoNotificationTypes.PrinterError | LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter | LantavoNotificationTypes.WebStateWarning | LantavoNotificationTypes.TonerLow | LantavoNotificationTypes.WebStateEmpty | LantavoNotificationTypes.AdapterPositionError,
				IsActive = true,
				IsVisible = true,
				Id = 10,
				ReaderWriterLock = ReaderWriterLock
			});
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.CommonPlaceholder_DateTime_Name,
				Description = LantavoCommonResource.CommonPlaceholder_DateTime_Description,
				LocalizationKey = "NotificationPlaceholder_DateTime_Tooltip",
				NotificationEvents = LantavoNotificationTypes.FeederEmpty | LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.PrinterWarmup | LantavoNotificationTypes.PrinterColdStart | LantavoNotificationTypes.PrinterError | LantavoNotificationTypes.PrintOrScanFinishedProcessing | LantavoNotificationTypes.PrintOrScanFinishedSpool | LantavoNotificationTypes.PrintOrScanFinishedAtPrinter | LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter | LantavoNotificationTypes.WebStateWarning | LantavoNotificationTypes.TonerLow | LantavoNotificationTypes.WebStateEmpty | LantavoNotificationTypes.AdapterPositionError,
				IsActive = true,
				IsVisible = true,
				Id = 11,
				ReaderWriterLock = ReaderWriterLock
			});
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.CommonPlaceholder_JobTicket_Name,
				Description = LantavoCommonResource.CommonPlaceholder_JobTicket_Description,
				LocalizationKey = "NotificationPlaceholder_HolderJobTicket_Tooltip",
				NotificationEvents = LantavoNotificationTypes.PrintOrScanFinishedSpool | LantavoNotificationTypes.PrintOrScanFinishedProcessing | LantavoNotificationTypes.PrintOrScanFinishedAtPrinter,
				IsActive = true,
				IsVisible = true,
				Id = 12,
				ReaderWriterLock = ReaderWriterLock
			});
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.CommonPlaceholder_JobUser_Name,
				Description = LantavoCommonResource.CommonPlaceholder_JobUser_Description,
				LocalizationKey = "Placeholder_UserName_Tooltip",
				NotificationEvents = LantavoNotificationTypes.PrintOrScanFinishedSpool | LantavoNotificationTypes.PrintOrScanFinishedProcessing | LantavoNotificationTypes.PrintOrScanFinishedAtPrinter,
				IsActive = true,
				IsVisible = true,
				Id = 13,
				ReaderWriterLock = ReaderWriterLock
			});
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.CommonPlaceholder_AccountingTagOne_Name,
				Description = LantavoCommonResource.CommonPlaceholder_AccountingTagOne_Description,
				LocalizationKey = "Placeholder_AccountingTagOne_Tooltip",
				NotificationEvents = LantavoNotificationTypes.PrintOrScanFinishedSpool | LantavoNotificationTypes.PrintOrScanFinishedProcessing | LantavoNotificationTypes.PrintOrScanFinishedAtPrinter,
				IsActive = true,
				IsVisible = true,
				Id = 14,
				ReaderWriterLock = ReaderWriterLock
			});
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.CommonPlaceholder_AccountingTagTwo_Name,
				Description = LantavoCommonResource.CommonPlaceholder_AccountingTagTwo_Description,
				LocalizationKey = "Placeholder_AccountingTagTwo_Tooltip",
				NotificationEvents = LantavoNotificationTypes.PrintOrScanFinishedSpool | LantavoNotificationTypes.PrintOrScanFinishedProcessing | LantavoNotificationTypes.PrintOrScanFinishedAtPrinter,
				IsActive = true,
				IsVisible = true,
				Id = 15,
				ReaderWriterLock = ReaderWriterLock
			});
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.NotificationPlaceholder_VolumeCopy_Name,
				Description = LantavoCommonResource.NotificationPlaceholder_VolumeCopy_Description,
				LocalizationKey = "NotificationPlaceholder_VolumeCopy_Tooltip",
				NotificationEvents = LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter,
				IsActive = false,
				IsVisible = false,
				Id = 16,
				ReaderWriterLock = ReaderWriterLock
			});
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.NotificationPlaceholder_VolumeNetworkPrinting_Name,
				Description = LantavoCommonResource.NotificationPlaceholder_VolumeNetworkPrinting_Description,
				LocalizationKey = "NotificationPlaceholder_VolumeNetworkPrinting_Tooltip",
				NotificationEvents = LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter,
				IsActive = false,
				IsVisible = false,
				Id = 17,
				ReaderWriterLock = ReaderWriterLock
			});
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.NotificationPlaceholder_VolumeScanToFile_Name,
				Description = LantavoCommonResource.NotificationPlaceholder_VolumeScanToFile_Description,
				LocalizationKey = "NotificationPlaceholder_VolumeScanToFile_Tooltip",
				NotificationEvents = LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter,
				IsActive = false,
				IsVisible = false,
				Id = 18,
				ReaderWriterLock = ReaderWriterLock
			});
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.CommonPlaceholder_CounterC_Name,
				Description = LantavoCommonResource.CommonPlaceholder_CounterC_Description,
				LocalizationKey = "NotificationPlaceholder_CounterC_Tooltip",
				NotificationEvents = LantavoNotificationTypes.FeederEmpty | LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.PrinterWarmup | LantavoNotificationTypes.PrinterColdStart | LantavoNotificationTypes.PrinterError | LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter | LantavoNotificationTypes.WebStateWarning | LantavoNotificationTypes.TonerLow | LantavoNotificationTypes.WebStateEmpty | LantavoNotificationTypes.AdapterPositionError,
				IsActive = true,
				IsVisible = false,
				Id = 19,
				ReaderWriterLock = ReaderWriterLock
			});
			_placeholderForCounters[LantavoOpenApiCapableCounter.CounterC] = _placeholders.Last();
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.CommonPlaceholder_CounterCUnit_Name,
				Description = LantavoCommonResource.CommonPlaceholder_CounterCUnit_Description,
				LocalizationKey = "NotificationPlaceholder_CounterCUnit_Tooltip",
				NotificationEvents = LantavoNotificationTypes.FeederEmpty | LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.PrinterWarmup | LantavoNotificationTypes.PrinterColdStart | LantavoNotificationTypes.PrinterError | LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter | LantavoNotificationTypes.WebStateWarning | LantavoNotificationTypes.TonerLow | LantavoNotificationTypes.WebStateEmpty | LantavoNotificationTypes.AdapterPositionError,
				IsActive = true,
				IsVisible = false,
				Id = 20,
				ReaderWriterLock = ReaderWriterLock
			});
			_placeholderForCounterUnits[LantavoOpenApiCapableCounter.CounterC] = _placeholders.Last();
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.CommonPlaceholder_CounterD_Name,
				Description = LantavoCommonResource.CommonPlaceholder_CounterD_Description,
				LocalizationKey = "NotificationPlaceholder_CounterD_Tooltip",
				NotificationEvents = LantavoNotificationTypes.FeederEmpty | LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.PrinterWarmup | LantavoNotificationTypes.PrinterColdStart | LantavoNotificationTypes.PrinterError | LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter | LantavoNotificationTypes.WebStateWarning | LantavoNotificationTypes.TonerLow | LantavoNotificationTypes.WebStateEmpty | LantavoNotificationTypes.AdapterPositionError,
				IsActive = true,
				IsVisible = false,
				Id = 21,
				ReaderWriterLock = ReaderWriterLock
			});
			_placeholderForCounters[LantavoOpenApiCapableCounter.CounterD] = _placeholders.Last();
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.CommonPlaceholder_CounterDUnit_Name,
				Description = LantavoCommonResource.CommonPlaceholder_CounterDUnit_Description,
				LocalizationKey = "NotificationPlaceholder_CounterDUnit_Tooltip",
				NotificationEvents = LantavoNotificationTypes.FeederEmpty | LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.PrinterWarmup | LantavoNotificationTypes.PrinterColdStart | LantavoNotificationTypes.PrinterError | LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter | LantavoNotificationTypes.WebStateWarning | LantavoNotificationTypes.TonerLow | LantavoNotificationTypes.WebStateEmpty | LantavoNotificationTypes.AdapterPositionError,
				IsActive = true,
				IsVisible = false,
				Id = 22,
				ReaderWriterLock = ReaderWriterLock
			});
			_placeholderForCounterUnits[LantavoOpenApiCapableCounter.CounterD] = _placeholders.Last();
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.CommonPlaceholder_CounterE_Name,
				Description = LantavoCommonResource.CommonPlaceholder_CounterE_Description,
				LocalizationKey = "NotificationPlaceholder_CounterE_Tooltip",
				NotificationEvents = LantavoNotificationTypes.FeederEmpty | LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.PrinterWarmup | LantavoNotificationTypes.PrinterColdStart | LantavoNotificationTypes.PrinterError | LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter | LantavoNotificationTypes.WebStateWarning | LantavoNotificationTypes.TonerLow | LantavoNotificationTypes.WebStateEmpty | LantavoNotificationTypes.AdapterPositionError,
				IsActive = true,
				IsVisible = false,
				Id = 23,
				ReaderWriterLock = ReaderWriterLock
			});
			_placeholderForCounters[LantavoOpenApiCapableCounter.CounterE] = _placeholders.Last();
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.CommonPlaceholder_CounterEUnit_Name,
				Description = LantavoCommonResource.CommonPlaceholder_CounterEUnit_Description,
				LocalizationKey = "NotificationPlaceholder_CounterEUnit_Tooltip",
				NotificationEvents = LantavoNotificationTypes.FeederEmpty | LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.PrinterWarmup | LantavoNotificationTypes.PrinterColdStart | LantavoNotificationTypes.PrinterError | LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter | LantavoNotificationTypes.WebStateWarning | LantavoNotificationTypes.TonerLow | LantavoNotificationTypes.WebStateEmpty | LantavoNotificationTypes.AdapterPositionError,
				IsActive = true,
				IsVisible = false,
				Id = 24,
				ReaderWriterLock = ReaderWriterLock
			});
			_placeholderForCounterUnits[LantavoOpenApiCapableCounter.CounterE] = _placeholders.Last();
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.CommonPlaceholder_CounterF_Name,
				Description = LantavoCommonResource.CommonPlaceholder_CounterF_Description,
				LocalizationKey = "NotificationPlaceholder_CounterF_Tooltip",
				NotificationEvents = LantavoNotificationTypes.FeederEmpty | LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.PrinterWarmup | LantavoNotificationTypes.PrinterColdStart | LantavoNotificationTypes.PrinterError | LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter | LantavoNotificationTypes.WebStateWarning | LantavoNotificationTypes.TonerLow | LantavoNotificationTypes.WebStateEmpty | LantavoNotificationTypes.AdapterPositionError,
				IsActive = true,
				IsVisible = false,
				Id = 25,
				ReaderWriterLock = ReaderWriterLock
			});
			_placeholderForCounters[LantavoOpenApiCapableCounter.CounterF] = _placeholders.Last();
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.CommonPlaceholder_CounterFUnit_Name,
				Description = LantavoCommonResource.CommonPlaceholder_CounterFUnit_Description,
				LocalizationKey = "NotificationPlaceholder_CounterFUnit_Tooltip",
				NotificationEvents = LantavoNotificationTypes.FeederEmpty | LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.PrinterWarmup | LantavoNotificationTypes.PrinterColdStart | LantavoNotificationTypes.PrinterError | LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter | LantavoNotificationTypes.WebStateWarning | LantavoNotificationTypes.TonerLow | LantavoNotificationTypes.WebStateEmpty | LantavoNotificationTypes.AdapterPositionError,
				IsActive = true,
				IsVisible = false,
				Id = 26,
				ReaderWriterLock = ReaderWriterLock
			});
			_placeholderForCounterUnits[LantavoOpenApiCapableCounter.CounterF] = _placeholders.Last();
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.CommonPlaceholder_CounterG_Name,
				Description = LantavoCommonResource.CommonPlaceholder_CounterG_Description,
				LocalizationKey = "NotificationPlaceholder_CounterG_Tooltip",
				NotificationEvents = LantavoNotificationTypes.FeederEmpty | LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.PrinterWarmup | LantavoNotificationTypes.PrinterColdStart | LantavoNotificationTypes.PrinterError | LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter | LantavoNotificationTypes.WebStateWarning | LantavoNotificationTypes.TonerLow | LantavoNotificationTypes.WebStateEmpty | LantavoNotificationTypes.AdapterPositionError,
				IsActive = true,
				IsVisible = false,
				Id = 27,
				ReaderWriterLock = ReaderWriterLock
			});
			_placeholderForCounters[LantavoOpenApiCapableCounter.CounterG] = _placeholders.Last();
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.CommonPlaceholder_CounterGUnit_Name,
				Description = LantavoCommonResource.CommonPlaceholder_CounterGUnit_Description,
				LocalizationKey = "NotificationPlaceholder_CounterGUnit_Tooltip",
				NotificationEvents = LantavoNotificationTypes.FeederEmpty | LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.PrinterWarmup | LantavoNotificationTypes.PrinterColdStart | LantavoNotificationTypes.PrinterError | LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter | LantavoNotificationTypes.WebStateWarning | LantavoNotificationTypes.TonerLow | LantavoNotificationTypes.WebStateEmpty | LantavoNotificationTypes.AdapterPositionError,
				IsActive = true,
				IsVisible = false,
				Id = 28,
				ReaderWriterLock = ReaderWriterLock
			});
			_placeholderForCounterUnits[LantavoOpenApiCapableCounter.CounterG] = _placeholders.Last();
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.NotificationPlaceholder_ScanLength_Name,
				Description = LantavoCommonResource.NotificationPlaceholder_ScanLength_Description,
				LocalizationKey = "NotificationPlaceholder_ScanLength_Tooltip",
				NotificationEvents = LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter,
				IsActive = true,
				IsVisible = true,
				Id = 30,
				ReaderWriterLock = ReaderWriterLock
			});
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.NotificationPlaceholder_ScanCount_Name,
				Description = LantavoCommonResource.NotificationPlaceholder_ScanCount_Description,
				LocalizationKey = "NotificationPlaceholder_ScanCount_Tooltip",
				NotificationEvents = LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter,
				IsActive = true,
				IsVisible = true,
				Id = 31,
				ReaderWriterLock = ReaderWriterLock
			});
			//Must not be localized becaues of entry name token may go into non localized text
			//See also Placeholder expander
			_placeholders.Add(new LantavoNotificationPlaceholder()
			{
				DisplayName = LantavoCommonResource.NotificationPlaceholder_TierInfo_Name,
				Description = LantavoCommonResource.NotificationPlaceholder_TierInfo_Description,
				LocalizationKey = "NotificationPlaceholder_TierInfo_Tooltip",
				NotificationEvents = LantavoNotificationTypes.Metered | LantavoNotificationTypes.Counter,
				IsActive = true,
				IsVisible = true,
				Id = 32,
				ReaderWriterLock = ReaderWriterLock
			});
			// Counter visibility is adjusted once the list is complete. Without a host printer
			// this leaves the defaults as set.
			UpdateCounterPlaceholders();
		}
		#endregion LantavoListManagerBase<LantavoNotificationEntry, long> Members
		/// <summary>
		/// Set a new key key either if the current is not specified, or it does not agree with the one of DORRELOR Connect.
		/// </summary>
		/// <param name="keyCode">The desired 20 digit DORRELOR Connect key code</param>
		private void SetNewKeyCode(string keyCode)
		{
			if (!string.IsNullOrEmpty(keyCode))
			{
				// An empty installed key is filled from the service, and a different key is
				// overwritten. An empty key from the service never clears the licence.
				if (string.IsNullOrEmpty(_licenseManager.LicenseData?.KeyCode))
				{
					_licenseManager.UpdateLicense(keyCode);
					LantavoTracer.TraceInfo("Because there was no key code, set the code from DORRELOR Connect.");
				}
				else if (_licenseManager.LicenseData.KeyCode != keyCode)
				{
					_licenseManager.UpdateLicense(keyCode);
					LantavoTracer.TraceInfo("The installed key code is different from the one from DORRELOR Connect. Hence, updated the installed key code.");
				}
			}
			else
			{
				LantavoTracer.TraceWarning("SetNewKeyCode was called, but no valid key code was set.");
			}
		}
		private void UpdateCounterPlaceholders()
		{
			// Nothing is changed when there is no printer or no printer-specific data, and the
			// placeholders keep their initial visibility.
			if (_hostPrinter != null && _hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi != null)
			{
				var supportedCounters = _hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Counter;
				foreach (var counterType in Enum.GetValues(typeof(LantavoOpenApiCapableCounter)).Cast<LantavoOpenApiCapableCounter>())
				{
					if (_placeholderForCounterUnits.TryGetValue(counterType, out var placeholder))
					{
						// A counter placeholder and its unit placeholder are shown only when the
						// printer reports that counter as supported. Counters without a
						// placeholder in the map are skipped.
						placeholder.IsVisible = supportedCounters.SupportedCounters.HasFlag(counterType);
					}
					if (_placeholderForCounters.TryGetValue(counterType, out var placeholder2))
					{
						placeholder2.IsVisible = supportedCounters.SupportedCounters.HasFlag(counterType);
					}
				}
				// Clients are told the configuration changed so they refresh the visible
				// placeholder list.
				SessionManager.AddChangeInfoToAllClients(LantavoChanges.ConfigurationChanged);
			}
		}
		private void CheckPrinterStateWarningAndActivtiesChanged()
		{
			if (_hostPrinter.PrinterStateInfo.BidiState.State == LantavoBidiState.Online)
			{
				bool sendWarning = false;
				var warnings = _hostPrinter.PrinterStateInfo.State.Warnings;
				var lastWarnings = _persistentData.LastPrinterStateWarning;
				// The stored warnings are updated before the check, so a repeated event with the
				// same state does nothing.
				if (lastWarnings != warnings)
				{
					_persistentData.LastPrinterStateWarning = warnings;
					// Only the disappearance of consumables-low counts as a cleared problem. Its
					// appearance is reported by the per-cartridge handlers instead.
					if (lastWarnings.HasFlag(LantavoPrinterWarnings.ConsumablesLow) && !warnings.HasFlag(LantavoPrinterWarnings.ConsumablesLow))
					{
						sendWarning = true;
					}
				}
				var activities = _hostPrinter.PrinterStateInfo.State.Activities;
				var lastActivities = _persistentData.LastPrinterStateActivities;
				if (lastActivities != activities)
				{
					_persistentData.LastPrinterStateActivities = activities;
					// Entering sleep or pause notifies directly. Leaving either, or dropping to no
					// activity at all, is only folded into the single cleared notice below.
					if (!lastActivities.HasFlag(LantavoPrinterActivities.SleepMode) && activities.HasFlag(LantavoPrinterActivities.SleepMode) ||
						!lastActivities.HasFlag(LantavoPrinterActivities.Pause) && activities.HasFlag(LantavoPrinterActivities.Pause))
					{
						DoNotify(LantavoNotificationTypes.PrinterSleepOrPause, 0);
					}
					else if (lastActivities.HasFlag(LantavoPrinterActivities.SleepMode) && !activities.HasFlag(LantavoPrinterActivities.SleepMode) ||
						lastActivities.HasFlag(LantavoPrinterActivities.Pause) && !activities.HasFlag(LantavoPrinterActivities.Pause) ||
						lastActivities != LantavoPrinterActivities.None && activities == LantavoPrinterActivities.None)
					{
						sendWarning = true;
					}
				}
				if (sendWarning)
				{
					DoNotify(LantavoNotificationTypes.Problem, 0);
				}
			}
		}
		private void CheckPrinterStateErrorChanged()
		{
			if (_hostPrinter.PrinterStateInfo.BidiState.State == LantavoBidiState.Online)
			{
				bool sendPrinterError = false;
				//Defer notification when the printer requires the deck setting, but only if nothing else prohibits it

				var currentRequiresDeckSetting = _hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi?.Status.RequiresDeckSetting == true;
				// Clearing of the deck-setting request only raises the "problem cleared" notice.
				// Its setting produces no notice here, which defers the message while the state
				// may still clear.
				if (currentRequiresDeckSetting != _persistentData.LastRequiresDeckSetting)
				{
					_persistentData.LastRequiresDeckSetting = currentRequiresDeckSetting;
					if (!currentRequiresDeckSetting)
					{
						sendPrinterError = true;
					}
				}
				var currentRequiresShortPaperConfirmation = _hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi?.Status.RequiresShortPaperConfirmation == true;
				if (currentRequiresShortPaperConfirmation != _persistentData.LastRequiresShortPaperConfirmation)
				{
					_persistentData.LastRequiresShortPaperConfirmation = currentRequiresShortPaperConfirmation;
					if (!currentRequiresShortPaperConfirmation)
					{
						sendPrinterError = true;
					}
				}

				var errors = _hostPrinter.PrinterStateInfo.State.Errors;
				var lastErrors = _persistentData.LastPrinterStateError;
				if (lastErrors != errors)
				{
					_persistentData.LastPrinterStateError = errors;
					//Do not send message when printer is wakeing up due cold start or service interaction required or cover open error
					if (!lastErrors.HasFlag(LantavoPrinterErrors.ColdStart) && errors.HasFlag(LantavoPrinterErrors.ColdStart))
					{
						DoNotify(LantavoNotificationTypes.PrinterColdStart, 0);
					}
					else if (lastErrors.HasFlag(LantavoPrinterErrors.ColdStart) && !errors.HasFlag(LantavoPrinterErrors.ColdStart))
					{
						sendPrinterError = true;
					}

					//Same for iWarmup
					if (!lastErrors.HasFlag(LantavoPrinterErrors.InWarmup) && errors.HasFlag(LantavoPrinterErrors.InWarmup))
					{
						DoNotify(LantavoNotificationTypes.PrinterWarmup, 0);
					}
					else if (lastErrors.HasFlag(LantavoPrinterErrors.InWarmup) && !errors.HasFlag(LantavoPrinterErrors.InWarmup))
					{
						sendPrinterError = true;
					}

					//Same for AdapterPositionError
					if (!lastErrors.HasFlag(LantavoPrinterErrors.AdaptorAtInterventionPosition) && errors.HasFlag(LantavoPrinterErrors.AdaptorAtInterventionPosition))
					{
						DoNotify(LantavoNotificationTypes.AdapterPositionError, 0);
					}
					else if (lastErrors.HasFlag(LantavoPrinterErrors.AdaptorAtInterventionPosition) && !errors.HasFlag(LantavoPrinterErrors.AdaptorAtInterventionPosition))
					{
						sendPrinterError = true;
					}

					//Same for AdapterElectricalDefect
					if (!lastErrors.HasFlag(LantavoPrinterErrors.AdaptorElectricalDefect) && errors.HasFlag(LantavoPrinterErrors.AdaptorElectricalDefect))
					{
						DoNotify(LantavoNotificationTypes.AdapterPositionError, 0);
					}
					else if (lastErrors.HasFlag(LantavoPrinterErrors.AdaptorElectricalDefect) && !errors.HasFlag(LantavoPrinterErrors.AdaptorElectricalDefect))
					{
						sendPrinterError = true;
					}
					//Make a printer error notification if error(apart of covers open, jams and covers) and it is the first one
					var maskedErrors = errors;

					//Enable PDL error with conditional notification ==> implemented condition for first error notification 
					maskedErrors &= ~LantavoPrinterErrors.AdaptorElectricalDefect;
					maskedErrors &= ~LantavoPrinterErrors.AdaptorAtInterventionPosition;
					maskedErrors &= ~LantavoPrinterErrors.ColdStart;
					maskedErrors &= ~LantavoPrinterErrors.InWarmup;
					//Exclude all errors that where present before
					maskedErrors &= ~lastErrors;
					var lastMaskedErrors = lastErrors;
					
					//Identical masking for checing purpose only
					lastMaskedErrors &= ~LantavoPrinterErrors.AdaptorElectricalDefect;
					lastMaskedErrors &= ~LantavoPrinterErrors.AdaptorAtInterventionPosition;
					lastMaskedErrors &= ~LantavoPrinterErrors.ColdStart;
					lastMaskedErrors &= ~LantavoPrinterErrors.InWarmup;

					if (maskedErrors != LantavoPrinterErrors.None)
					{
						DoNotify(LantavoNotificationTypes.PrinterError, 0);
					}
					else if (maskedErrors != lastMaskedErrors)
					{
						sendPrinterError = true;
					}
				}
				//Make a printer error OK notification if error remains and left the sendPrinterError state unset
				if (sendPrinterError)
				{
					DoNotify(LantavoNotificationTypes.Problem, 0);
				}
			}
		}
		private void InitListEntries()
		{
			foreach (LantavoNotificationEntry notification in Presets)
			{
				//Check if there are already values.
				LastEmailSendData(notification);
				//Check if the notification is already registered so that we only register each notification once.
				if (!_registeredNotification.Contains(notification))
				{
					// The list guards against subscribing the same entry twice, since
					// entries-changed reruns this for all presets.
					notification.PropertyChanged += NotificationEntry_PropertyChanged;
					_registeredNotification.Add(notification);
				}
			}
			// This is saved so that newly created send data survives a restart.
			SavePersistentSetting();
		}
		private void RegisterHostPrinter(LantavoInstalledPrinter printer)
		{
			if (_hostPrinter != printer)
			{
				// All handlers are detached from the old printer before switching, so events from
				// a replaced printer cannot reach this manager.
				if (_hostPrinter != null)
				{
					if (_hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi != null)
					{
						_hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Counter.PropertyChanged -= PrinterStateCounter_PropertyChanged;
					}
					foreach (LantavoColorantCartridge colorant in _hostPrinter.PrinterStateInfo.ColorantCartridges)
					{
						colorant.State.PropertyChanged -= TonerState_PropertyChanged;
					}
					_hostPrinter.PrinterStateInfo.ExtraCartridges.CollectionChanged -= ExtraCartridges_CollectionChanged;
					foreach (var extraCartridge in _hostPrinter.PrinterStateInfo.ExtraCartridges.Where(x => x.Type == LantavoExtraCartridgeType.WebCleaner))
					{
						extraCartridge.State.PropertyChanged -= WebCleanerState_PropertyChanged;
					}
					foreach (LantavoFeeder feeder in _hostPrinter.PrinterStateInfo.Feeders)
					{
						feeder.State.PropertyChanged -= FeederState_PropertyChanged;
					}
				}
				_hostPrinter = printer;
				if (_hostPrinter != null)
				{
					if (_hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi != null)
					{
						_hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Counter.PropertyChanged += PrinterStateCounter_PropertyChanged;
					}
					foreach (LantavoColorantCartridge colorant in _hostPrinter.PrinterStateInfo.ColorantCartridges)
					{
						colorant.State.PropertyChanged += TonerState_PropertyChanged;
					}
					foreach (LantavoFeeder feeder in _hostPrinter.PrinterStateInfo.Feeders)
					{
						feeder.State.PropertyChanged += FeederState_PropertyChanged;
					}
					// Web cleaners appearing later are picked up through the collection event. The
					// ones already present are hooked here.
					_hostPrinter.PrinterStateInfo.ExtraCartridges.CollectionChanged += ExtraCartridges_CollectionChanged;
					foreach (var extraCartridge in _hostPrinter.PrinterStateInfo.ExtraCartridges.Where(x => x.Type == LantavoExtraCartridgeType.WebCleaner))
					{
						extraCartridge.State.PropertyChanged += WebCleanerState_PropertyChanged;
					}

					// Placeholder visibility follows the counters supported by the new printer.
					UpdateCounterPlaceholders();
				}
				ClearPersistentData(printer);
			}
		}
		private void ClearPersistentData(LantavoInstalledPrinter printer)
		{
			// The baselines are reset only when the printer id differs from the persisted one.
			// Re-registering the same printer keeps the old state, so changes made while the
			// server was down are still noticed.
			if (printer != null && printer.Id != _persistentData.HostPrinterId)
			{
				//Initialize important values so no notifications are send on printer change just because values are unexpected
				_persistentData.LastCartridgeErrors.Clear();
				_persistentData.LastCartridgeWarnings.Clear();
				_persistentData.LastFeederErrors.Clear();
				_persistentData.LastFeederWarnings.Clear();
				_persistentData.HostPrinterId = printer.Id;
				// The baselines are seeded from the current state so that the mere change of
				// printer raises no notifications.
				_persistentData.LastPrinterStateError = _hostPrinter.PrinterStateInfo.State.Errors;
				_persistentData.LastPrinterStateWarning = _hostPrinter.PrinterStateInfo.State.Warnings;
				_persistentData.LastPrinterStateActivities = _hostPrinter.PrinterStateInfo.State.Activities;
				foreach (LantavoColorantCartridge colorant in _hostPrinter.PrinterStateInfo.ColorantCartridges)
				{
					_persistentData.LastCartridgeErrors[colorant.Index] = colorant.State.Errors;
					_persistentData.LastCartridgeWarnings[colorant.Index] = colorant.State.Warnings;
				}
				foreach (LantavoFeeder feeder in _hostPrinter.PrinterStateInfo.Feeders)
				{
					_persistentData.LastFeederErrors[feeder.Index] = feeder.State.Errors;
					_persistentData.LastFeederWarnings[feeder.Index] = feeder.State.Warnings;
				}
				var webCleaner = _hostPrinter.PrinterStateInfo.ExtraCartridges.FirstOrDefault(x => x.Type == LantavoExtraCartridgeType.WebCleaner);
				// This also reads the live state object of the new host printer, not the printer
				// parameter.
				if (webCleaner != null) //Cannot clear them because it is not a rational multi instance object
				{
					_persistentData.LastWebStateWarning = webCleaner.State.Warnings;
				}
			}
		}
		private void DoNotify(LantavoNotificationTypes notificationType, long value)
		{
			// The remote upload runs before any mail filtering, so it does not depend on whether
			// an e-mail entry is configured or active.
			ProcessDorrelorConnect(notificationType);

			var relevantNotifications = ActiveListEntries.Where(x => (x.Notifications & notificationType) != 0).ToList();
			long currentTotalCounter = GetCurrentTotalCounter();
			if (notificationType.HasFlag(LantavoNotificationTypes.Counter))
			{
				// Counter entries fire only once the total has moved by at least the threshold
				// since their last send. Example: threshold 1000 and last total 5000 means nothing
				// is sent until the total reaches 6000.
				relevantNotifications.RemoveAll(x => x.MaintenanceThreshold + LastEmailSendData(x).TotalCounter > currentTotalCounter);
			}
			if (notificationType.HasFlag(LantavoNotificationTypes.Metered))
			{
				//if current time is 
				//less-equal or greater-equal than or equal to last external email
				//plus EmailSendingInterval days, EmailSendingTime hours after last email sent send the mail
				relevantNotifications.RemoveAll(x => DateTime.Now.CompareTo(x.NextMeteredEmailSendingTime(LastEmailSendData(x).SendingDate)) < 0);

				// With a metered trigger and the printer offline, the method returns before
				// sending and before the send data is updated, so the due entries stay due for the
				// next timer tick.
				if (_hostPrinter == null || _hostPrinter.PrinterStateInfo.BidiState.State != LantavoBidiState.Online)
				{
					//If printer is offline, exit without sending opposed to time based mail to ease testing large timeouts
					return;
				}
			}

			if (relevantNotifications.Count > 0)
			{
				ILantavoBasicJobData jobData = null;
				// The job is looked up only when the type is a subset of the job-related flags.
				// For other types the value is a feeder, cartridge or zero index and is not
				// treated as a job id.
				if (LantavoNotificationTypes.JobRelated.HasFlag(notificationType))
				{
					jobData = _jobManager.GetBasicJobData(value);
				}
				foreach (var notification in relevantNotifications)
				{
					//Check kind of notification and act accordingly
					PrepareAndSendNotification(notification, null, value, jobData, notificationType);
					//Fill in current state after trying to send for user, so changes can be treated but an only simple event driven can be resend in case error occured during sending mail
					if (notification.Notifications.HasFlag(LantavoNotificationTypes.Counter))
					{
						// The counter baseline and send date are updated even when sending fails
						// or runs on later. Mailing happens on a background thread, so its result
						// is not known here.
						LastEmailSendData(notification).TotalCounter = currentTotalCounter;
					}
					if (notification.Notifications.HasFlag(LantavoNotificationTypes.Metered))
					{
						//Push next changed/set at tick here as it was detect an trigger to send email
						LastEmailSendData(notification).SendingDate = DateTime.Now;
					}
				}
				// This saves once per notify after all entries were processed. If nothing was
				// relevant, nothing is written.
				SavePersistentSetting();
			}
		}
		private void ProcessDorrelorConnect(LantavoNotificationTypes notificationType)
		{
			if (_dorrelorConnectManager.UseDorrelorConnect)
			{
				// The guard passes when the notification type is one of the listed single flags.
				// Metered, Counter and the processing-finished job event are not listed, so they
				// never upload.
				if (LantavoNotificationTypes.FeederEmpty.HasFlag(notificationType)
					|| LantavoNotificationTypes.TonerEmpty.HasFlag(notificationType)
					|| LantavoNotificationTypes.PrinterWarmup.HasFlag(notificationType)
					|| LantavoNotificationTypes.PrinterColdStart.HasFlag(notificationType)
					|| LantavoNotificationTypes.PrinterError.HasFlag(notificationType)
					|| LantavoNotificationTypes.PrintOrScanFinishedSpool.HasFlag(notificationType)
					|| LantavoNotificationTypes.PrintOrScanFinishedAtPrinter.HasFlag(notificationType)
					|| LantavoNotificationTypes.WebStateWarning.HasFlag(notificationType)
					|| LantavoNotificationTypes.TonerLow.HasFlag(notificationType)
					|| LantavoNotificationTypes.WebStateEmpty.HasFlag(notificationType)
					|| LantavoNotificationTypes.AdapterPositionError.HasFlag(notificationType)
					|| LantavoNotificationTypes.Problem.HasFlag(notificationType)
					|| LantavoNotificationTypes.PrinterSleepOrPause.HasFlag(notificationType)
					|| LantavoNotificationTypes.FeederWarning.HasFlag(notificationType)
					|| LantavoNotificationTypes.FeederInstable.HasFlag(notificationType)
					|| LantavoNotificationTypes.TonerInstable.HasFlag(notificationType)
					)
				{
					try
					{
						DeviceMessageKinds messageKind = 0;

						var openApi = _hostPrinter?.PrinterStateInfo?.PrinterSpecific?.PrinterStatePrinterSpecificOpenApi;
						if (openApi != null)
						{
							// Each device message kind is reported once per occurrence: it is set
							// in the outgoing kind and remembered, and it can be reported again
							// only after its code has gone back to zero.
							if (openApi.Status.CodeError != 0 && !_alreadySentMessageKind.HasFlag(DeviceMessageKinds.Error))
							{
								messageKind |= DeviceMessageKinds.Error;
								_alreadySentMessageKind |= DeviceMessageKinds.Error;
							}
							else if (openApi.Status.CodeError == 0)
							{
								_alreadySentMessageKind &= ~DeviceMessageKinds.Error;
							}

							if ((openApi.Folder.Status.ErrorCode1) != 0 ||
								(openApi.Folder.Status.ErrorCode2) != 0 ||
								(openApi.Folder.Status.ErrorCode3) != 0)
							{
								if (!_alreadySentMessageKind.HasFlag(DeviceMessageKinds.FolderError))
								{
									messageKind |= DeviceMessageKinds.FolderError;
									_alreadySentMessageKind |= DeviceMessageKinds.FolderError;
								}
							}
							else if (openApi.Folder.Status.ErrorCode1 == 0 &&
								openApi.Folder.Status.ErrorCode2 == 0 &&
								openApi.Folder.Status.ErrorCode3 == 0)
							{
								_alreadySentMessageKind &= ~DeviceMessageKinds.FolderError;
							}


							if (openApi.Status.CodeOpCall != 0 ||
							openApi.Status.CodeOpCallSystem != 0)
							{
								if (!_alreadySentMessageKind.HasFlag(DeviceMessageKinds.Operator))
								{
									messageKind |= DeviceMessageKinds.Operator;
									_alreadySentMessageKind |= DeviceMessageKinds.Operator;
								}
							}
							else if (openApi.Status.CodeOpCall == 0 &&
								openApi.Status.CodeOpCallSystem == 0)
							{
								_alreadySentMessageKind &= ~DeviceMessageKinds.Operator;
							}


							if (openApi.Status.CodeOpCallToner != 0 && !_alreadySentMessageKind.HasFlag(DeviceMessageKinds.Toner))
							{
								messageKind |= DeviceMessageKinds.Toner;
								_alreadySentMessageKind |= DeviceMessageKinds.Toner;
							}
							else if (openApi.Status.CodeOpCallToner == 0)
							{
								_alreadySentMessageKind &= ~DeviceMessageKinds.Toner;
							}

							if (openApi.Status.CodePaperJam != 0 && !_alreadySentMessageKind.HasFlag(DeviceMessageKinds.Jam))
							{
								messageKind |= DeviceMessageKinds.Jam;
								_alreadySentMessageKind |= DeviceMessageKinds.Jam;
							}
							else if (openApi.Status.CodePaperJam == 0)
							{
								_alreadySentMessageKind &= ~DeviceMessageKinds.Jam;
							}

							if (openApi.Status.CodeDoorOpen != 0 && !_alreadySentMessageKind.HasFlag(DeviceMessageKinds.Door))
							{
								messageKind |= DeviceMessageKinds.Door;
								_alreadySentMessageKind |= DeviceMessageKinds.Door;
							}
							else if (openApi.Status.CodeDoorOpen == 0)
							{
								_alreadySentMessageKind &= ~DeviceMessageKinds.Door;
							}

							if (openApi.Status.CodeOpCallWarning != 0 && !_alreadySentMessageKind.HasFlag(DeviceMessageKinds.SuppliesWarning))
							{
								messageKind |= DeviceMessageKinds.SuppliesWarning;
								_alreadySentMessageKind |= DeviceMessageKinds.SuppliesWarning;
							}
							else if (openApi.Status.CodeOpCallWarning == 0)
							{
								_alreadySentMessageKind &= ~DeviceMessageKinds.SuppliesWarning;
							}

							// Counter is flagged whenever the print or scan total differs from the
							// last uploaded values, with no once-only latch. The remembered values
							// advance at the same moment they are flagged.
							if (openApi.Counter.TotalCounter != _lastPrintCountSent || SettingManager.ScanCounter.Count != _lastScanCountSent)
							{
								messageKind |= DeviceMessageKinds.Counter;
								_lastPrintCountSent = openApi.Counter.TotalCounter;
								_lastScanCountSent = SettingManager.ScanCounter.Count;
							}

							// This maps the folder component onto the small codes 1 to 7 used in
							// the upload. Any other component becomes 0.
							short folderErrorCode3;
							switch (openApi.Folder.Status.ErrorCode3)
							{
								case LantavoOpenApiFolderComponent.InnerFinisher:
									folderErrorCode3 = 1;
									break;

								case LantavoOpenApiFolderComponent.SaddleFinisher:
									folderErrorCode3 = 2;
									break;

								case LantavoOpenApiFolderComponent.PrinterFinisher:
									folderErrorCode3 = 3;
									break;

								case LantavoOpenApiFolderComponent.PunchOptionRaiseOutputTray:
									folderErrorCode3 = 4;
									break;

								case LantavoOpenApiFolderComponent.Print2:
									folderErrorCode3 = 5;
									break;

								case LantavoOpenApiFolderComponent.TrimmerPrinter2:
									folderErrorCode3 = 6;
									break;

								case LantavoOpenApiFolderComponent.InnerJobSeparatorTray3:
									folderErrorCode3 = 7;
									break;

								default:
									folderErrorCode3 = 0;
									break;
							}

							var deviceStatus = new DeviceStatusAndCounter
							{
								//Device related
								AvailableUnit = openApi.Status.CodeAvailableUnit,
								ReadyStatus = openApi.Status.ReadyStatus,
								PrinterStatus = openApi.Status.Status,
								Opcall = openApi.Status.CodeOpCall,
								OpcallToner = openApi.Status.CodeOpCallToner,
								OpcallPaperjamCode = openApi.Status.CodePaperJam,
								OpcallDooropenCode = openApi.Status.CodeDoorOpen,
								OpcallSystem = openApi.Status.CodeOpCallSystem,
								CecallCode = openApi.Status.CodeError,
								Warning = openApi.Status.CodeOpCallWarning,
								FolderConnectionStatus = openApi.Status.CodeFolderConnectionStatus,
								FolderOnlineStatus = (int)openApi.Folder.Status.Online,
								FolderFullStatus = (int)openApi.Folder.Status.Full,
								FolderEmptyStatus = (int)openApi.Folder.Status.Empty,
								FolderErrorCode1 = openApi.Folder.Status.ErrorCode1,
								FolderErrorCode2 = openApi.Folder.Status.ErrorCode2,
								FolderErrorCode3 = folderErrorCode3,

								//Costumer related
								TotalScanCount = SettingManager.ScanCounter.Count,
								ScannerErrors = -1, //-1 means unknown
								ScannedAreaBw = SettingManager.ScanCounter.MonoArea,
								ScannedAreaColor = SettingManager.ScanCounter.ColorArea,

								//Counter
								TotalCounter = openApi.Counter.TotalCounter,
								CounterA = openApi.Counter.CounterA.Value,
								UnitCounterA = openApi.Counter.CounterA.Unit,
								CounterB = openApi.Counter.CounterB.Value,
								UnitCounterB = openApi.Counter.CounterB.Unit,
								CounterC = openApi.Counter.CounterC.Value,
								UnitCounterC = openApi.Counter.CounterC.Unit,
								CounterD = openApi.Counter.CounterD.Value,
								UnitCounterD = openApi.Counter.CounterD.Unit,
								CounterE = openApi.Counter.CounterE.Value,
								UnitCounterE = openApi.Counter.CounterE.Unit,
								CounterF = openApi.Counter.CounterF.Value,
								UnitCounterF = openApi.Counter.CounterF.Unit,
								CounterG = openApi.Counter.CounterG.Value,
								UnitCounterG = openApi.Counter.CounterG.Unit,

								//Tier counter
								TierCounter = _accountingLogManager
									.GetAccountingTierInfo(default)
									.Select(x => new TierInfo
									{
										DisplayName = x.TierEntry.DisplayName,
										Min = x.TierEntry.MinimumCoverage,
										Max = x.TierEntry.MaximumCoverage,
										Area = x.AreaInSquareMillimeter,
										IsColor = x.TierEntry.IsColor,
									})
									.ToList(),

								//Feeders
								PaperFeeders = _hostPrinter.PrinterStateInfo.Feeders
									.Select(x =>
									{
										double balance = 0d;
										if (!x.State.Errors.HasFlag(LantavoFeederErrors.Empty) &&
										!x.State.Errors.HasFlag(LantavoFeederErrors.PaperJam) &&
										!x.State.Warnings.HasFlag(LantavoFeederWarnings.PaperStoreEmptyAndTrayPaperGuideIsFull))
										{
											balance = x.LoadedMedia.RemainingPaper.Value;
										}
										return new FeederInfo
										{
											CodePaperWidth = x.LoadedMedia.MediaSize.PrinterSpecificId,
											MediaType = x.LoadedMedia.MediaTypeBidi.MediaTypeParameter,
											MediaId = x.LoadedMedia.MediaIdBidi.MediaId,
											Warnings = (int)x.State.Warnings,
											Errors = (int)x.State.Errors,
											Balance = balance
										};
									})
									.ToList(),

								//PMCounter
								PmCounters = openApi.Counter.PreventiveMaintenance
									.Select(x =>
									new PmCounterInfo
									{
										Value = x.Value,
										Maximun = x.Maximum
									}
									).ToList(),

								//Toner
								TonerCartridges = new List<TonerCartridgeInfo>
								{
									new TonerCartridgeInfo
									{
										Color = (int)_hostPrinter.PrinterStateInfo.ColorantCartridges[0].Color.Color,
										Level = _hostPrinter.PrinterStateInfo.ColorantCartridges[0].Level.Level,
									},
									new TonerCartridgeInfo
									{
										Color = (int)_hostPrinter.PrinterStateInfo.ColorantCartridges[1].Color.Color,
										Level = _hostPrinter.PrinterStateInfo.ColorantCartridges[1].Level.Level,
									},
									new TonerCartridgeInfo
									{
										Color = (int)_hostPrinter.PrinterStateInfo.ColorantCartridges[2].Color.Color,
										Level = _hostPrinter.PrinterStateInfo.ColorantCartridges[2].Level.Level,
									},
									new TonerCartridgeInfo
									{
										Color = (int)_hostPrinter.PrinterStateInfo.ColorantCartridges[3].Color.Color,
										Level = _hostPrinter.PrinterStateInfo.ColorantCartridges[3].Level.Level,
									},
								},
							};

							var rollsChanged = new List<RollInfo>();
							var doorStatus = openApi.Status.CodeDoorOpen;
							// The roll snapshot is taken only while the deck-setting bit is clear
							// and either a media configuration phase is being closed or no door is
							// open. Rolls read in any other state are not trusted as the new
							// baseline.
							if (((openApi.Status.Status & _requestingTheDeckSetting) == 0) && (_isInMediaConfiguration || doorStatus == 0))
							{
								// The roll index follows feeder order and is used against the
								// baseline list, which was filled with seven entries in the
								// constructor. A feeder list longer than that would run past the
								// baseline.
								byte rollIndex = 0;
								foreach (var feeder in deviceStatus.PaperFeeders)
								{
									var currentRollInfo = new RollInfo
									{
										CodePaperWidth = feeder.CodePaperWidth,
										MediaType = feeder.MediaType,
										MediaId = feeder.MediaId,
										Balance = feeder.Balance
									};

									// A roll counts as replaced only when its remaining paper grew
									// during the configuration phase. Example: a balance of 12.5
									// before and 50 after is reported; 50 before and 40 after is
									// not.
									if (_isInMediaConfiguration && _lastValidRollInfos[rollIndex].Balance < feeder.Balance)
									{
										rollsChanged.Add(currentRollInfo);
									}

									//Do not update the rolls when the printer is in a state that may be set by the roll change
									if (doorStatus == 0)
									{
										// The baseline is refreshed only with every door closed,
										// so an open door during a roll change cannot overwrite
										// the last good values with transient readings.
										_lastValidRollInfos[rollIndex] = currentRollInfo;
									}

									rollIndex++;
								}

								//Changing rolls state has ended;
								if (_isInMediaConfiguration)
								{
									// Leaving the configuration phase here means a later
									// deck-setting request starts a new phase, and the
									// replaced-roll comparison runs only once per phase.
									_isInMediaConfiguration = false;
								}
							}
							else if (((openApi.Status.Status & _requestingTheDeckSetting) > 0) && !_isInMediaConfiguration)
							{
								// This enters the configuration phase on the rising edge of the
								// deck-setting bit only. While the bit stays set, the flag is not
								// touched again.
								_isInMediaConfiguration = true;
							}

							var jsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings
							{
								Error = delegate (object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
								{
									// Serialization errors are logged and marked handled, so one
									// unreadable member does not stop the whole status upload.
									LantavoTracer.TraceError(args.ErrorContext.Error.Message);
									args.ErrorContext.Handled = true;
								},
							};

							// The loop runs at least once, so one upload always happens even with
							// no replaced roll. Each further replaced roll adds one more upload,
							// each with its own timestamp and the Media kind set.
							do
							{
								var rollInfo = rollsChanged.FirstOrDefault();
								if (rollInfo != null)
								{
									rollsChanged.Remove(rollInfo);
									deviceStatus.RollReplaced = rollInfo;
									messageKind |= DeviceMessageKinds.Media;
								}

								// The message kind accumulates across iterations, so once Media is
								// set it stays set on every later upload of this call.
								deviceStatus.MessageKind = messageKind;
								deviceStatus.TimeStampUtc = DateTime.UtcNow;
								_dorrelorConnectManager.UploadData(Newtonsoft.Json.JsonConvert.SerializeObject(deviceStatus, jsonSerializerSettings));
							} while (rollsChanged.Count > 0);
						}
						else
						{
							LantavoTracer.TraceWarning($"Cannot access printer specific data to create DORRELORConnect entry.");
						}
					}
					catch (Exception ex)
					{
						LantavoTracer.TraceException(ex);
					}
				}
			}
		}
		private long GetCurrentTotalCounter()
		{
			long ret = 0;
			if (_hostPrinter != null && _hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi != null)
			{
				ret = _hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Counter.TotalCounter;
			}
			return ret;
		}
		/// <summary>
		/// Sends a notification e-mail, optionally with an attachment PDF and renames an existing attachment.
		/// </summary>
		/// <param name="notification">The notification container with information about what to send an e-mail when.</param>
		/// <param name="expander">The expander to prepare the string in the notification.</param>
		/// <param name="additionalRecipient">An additional e-mail recipient</param>
		/// <param name="attachmentPaths">A list of files to attach.</param>
		/// <param name="deleteAttachments">Whether or not to delete the attachments, after the e-mail transmission is completed.</param>
		/// <param name="reportSmtpState">A method to call, after the SMTP transmission is complete.</param>
		/// <param name="pdfFileName">An optional PDF file name, without extension. If this is set, a PDF will be added as an attachment.</param>
		/// <param name="attachmentBasePath">If a PDF should be added, this parameter is the path, where the PDF will be written to.</param>
		private void DoSendNotification(LantavoNotificationEntry notification, LantavoNotificationPlaceholderExpander expander, string additionalRecipient, IEnumerable<string> attachmentPaths, bool deleteAttachments, Action<int> reportSmtpState, string pdfFileName, string attachmentBasePath)
		{
			// Invalid SMTP settings skip sending completely, including PDF creation and cleanup of
			// the attachment directory.
			if (SettingManager.ServerSetting.SystemSetting.SmtpSetting.Valid())
			{
				var text = (!string.IsNullOrWhiteSpace(notification.Text)) ? notification.Text : string.Empty;
				var subject = (!string.IsNullOrWhiteSpace(notification.Subject)) ? notification.Subject : string.Empty;
				var currentDateTime = DateTime.Now;
				var expandedText = expander.ExpandText(text);
				subject = expander.ExpandText(subject);
				var localAttachmentPath = new List<string>(attachmentPaths);
				// Empty recipients are dropped, and the job owner's address is added when one is
				// given.
				var recipients = new List<string>(notification.Recipients.Where(x => !string.IsNullOrEmpty(x)));
				if (!string.IsNullOrEmpty(additionalRecipient))
				{
					recipients.Add(additionalRecipient);
				}

				if (recipients.Count > 0)
				{
					// Sending runs on a background thread so slow SMTP does not block printer
					// event handling. The thread does not keep the process alive.
					new Thread(
						() =>
						{
							var smtpResult = 0;
							try
							{
								if (!string.IsNullOrWhiteSpace(pdfFileName))
								{
									PdfDocument document = null;
									try
									{
										var pdfPath = Path.Combine(attachmentBasePath, pdfFileName + ".pdf");
										document = new PdfDocument();
										var fontName = SettingManager.ServerSetting.PdfFontName;
										if (string.IsNullOrWhiteSpace(fontName))
										{
											// Without a configured font, one is picked from the
											// first two letters of the client's default language.
											fontName = SettingManager.ServerSetting.SystemSetting.TouchClientSetting.DefaultLanguage.Substring(0, 2).TwoLetterISOLanguageNameToFontName();
										}

										var title = GetTitleFromSubject(subject, notification);
										document.ApplyDocumentSettings("DORRELOR", title, subject, null, currentDateTime, "DORRELOR System K");

										document.CreatePage(
											title,
											expandedText,
											SettingManager.ServerSetting.SystemSetting.DealerInfoSetting.DealerLogoData,
											fontName,
											20,
											14,
											true
										);

										document.Save(pdfPath);
										LantavoTracer.TraceInfo($@"Created PDF ""{pdfFileName}"" using font ""{fontName}"".");
										localAttachmentPath.Add(pdfPath);
									}
									catch (Exception pdfException)
									{
										LantavoTracer.TraceException(pdfException);
									}
									finally
									{
										document?.Dispose();
									}
								}

								smtpResult = _emailSender.DoSendEmail(recipients, subject, expandedText, localAttachmentPath, SettingManager.ServerSetting.SystemSetting.SmtpSetting);
							}
							catch (Exception ex)
							{
								LantavoTracer.TraceException(ex);
								smtpResult = -1;
							}
							finally
							{
								//This deletes local PDFs
								//It cannot be known which attachmenst were created on the fly so they are deleted unconditionally in this case
								//And the PDFs given as attachments (if any) are handled (again) later.
								var delete = new List<string>();
								// When attachments are owned by this call, every attachment and
								// the whole temporary directory are removed after sending,
								// whatever the result.
								if (deleteAttachments)
								{
									delete.AddRange(localAttachmentPath);
								}
								else
								{
									delete.Add(pdfFileName);
								}

								foreach (var path in delete)
								{
									try
									{
										File.Delete(path);
									}
									catch (IOException ioEx)
									{
										LantavoTracer.TraceExceptionMessageAndType(ioEx, "path = {0}", path);
									}
								}

								//The directory is deleted in any case
								if (deleteAttachments)
								{
									try
									{
										Directory.Delete(attachmentBasePath, true);
									}
									catch (IOException ioEx)
									{
										LantavoTracer.TraceExceptionMessageAndType(ioEx, "path = {0}", attachmentBasePath);
									}
								}
							}

							if (smtpResult == LantavoEmailSender.SmtpResultSuccess)
							{
								LantavoTracer.TraceInfo("Notification email sent to {0}.", string.Join(", ", notification.Recipients));
							}
							else
							{
								LantavoTracer.TraceError("Notification email sending to {0} failed with state {1}", string.Join(", ", notification.Recipients), smtpResult);
							}
							// The callback receives the SMTP result even after a failure, and -1
							// means an exception.
							reportSmtpState?.Invoke(smtpResult);
						}
					)
					{ IsBackground = true, Name = "LantavoNotificationManager" }.Start();
				}
				else
				{
					LantavoTracer.TraceInfo("Notification email failed because no recipient was set.");
				}
			}
			else
			{
				LantavoTracer.TraceInfo("Notification email failed because SMTP settings incomplete.");
			}
		}
		private string CreateAccountingTierCsv(string path, IEnumerable<LantavoAccountingTierInfo> tieredAccountingInfo)
		{
			var columnSeparator = string.Empty;
			if (tieredAccountingInfo != null && tieredAccountingInfo.Any())
			{
				// Select currently used media size unit.
				//If metric printer, conversion = metric = 1milimeter. else if US = 0.394inch
				var isMetric = LantavoConversion.GetFallbackSystem(SettingManager.CurrentCulture);

				// If there is a host printer, use its metric setting.
				if (_hostPrinter != null)
				{
					isMetric = LantavoConversion.AvailableSystems.FirstOrDefault(x => x.IsImperial == !_hostPrinter.IsMetric);
				}

				try
				{
					//Write File

					columnSeparator = Path.Combine(path, "accountingtiers.csv");
					// An old CSV is deleted first so that stale data is never attached.
					File.Delete(columnSeparator);
					using (var file = new StreamWriter(columnSeparator, false, System.Text.Encoding.UTF8))
					using (var csv = new CsvHelper.CsvWriter(file, CultureInfo.InvariantCulture, false))//leaveOpen: false -  no need to leave file open in server
					{
						var groupedByTier = tieredAccountingInfo.GroupBy(x => x.TierEntry.Id);

						//Write headers:  Date1 Date2 DateN for all dates
						csv.WriteField("Tier");//First field

						// The header dates are taken from the first tier group only, which assumes
						// every tier has entries for the same months, newest first.
						var entriesDescendingStartDate = groupedByTier.First().OrderByDescending(x => x.StartDate);
						foreach (var info in entriesDescendingStartDate)
						{
							csv.WriteField(info.StartDate.ToString("yyyy-MM", CultureInfo.InvariantCulture));
						}

						csv.NextRecord();
						//Write values for a specific entry: tier;val1;val2 ... valN
						foreach (var group in groupedByTier)
						{
							csv.WriteField(group.First().TierEntry.DisplayName);

							var entriesDescendingStartDateByGroup = group.OrderByDescending(x => x.StartDate);
							foreach (var entry in entriesDescendingStartDateByGroup)
							{
								// The area is scaled by 1000 twice before unit conversion.
								// Example: 2.5 becomes 2,500,000 in standard units.
								csv.WriteField(isMetric.Area.FromStandardRounded(entry.Area * 1000d * 1000d).ToString(SettingManager.CurrentCulture));
							}

							csv.NextRecord();
						}
					}
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceException(ex);
					// On failure, an empty path is returned and the caller attaches no CSV.
					columnSeparator = string.Empty;
				}
			}
			return columnSeparator;
		}
		private static string MeterReportFileNameWithoutExtension(LantavoNotificationEntry notificationEntry, DateTime creationDate)
		{
			string fileName;
			if (notificationEntry.Notifications.HasFlag(LantavoNotificationTypes.Metered))
			{
				// The name combines the interval and the date, for example "Monthly Meter
				// Report20240131" when the interval prints as Monthly. Invalid filename characters
				// then become underscores.
				fileName = string.Format(CultureInfo.InvariantCulture, "{0} Meter Report{1:yyyyMMdd}", notificationEntry.EmailSendingInterval, creationDate);
			}
			else
			{
				fileName = string.Empty;
			}
			foreach (var invalidCharacter in Path.GetInvalidFileNameChars())
			{
				fileName = fileName.Replace(invalidCharacter, '_');
			}

			return fileName;
		}

		private static string GetTitleFromSubject(string subject, LantavoNotificationEntry notification)
		{
			string ret;
			if (!string.IsNullOrWhiteSpace(subject))
			{
				// Use everything before the first colon as title.
				var firstColon = subject.IndexOf(":", StringComparison.OrdinalIgnoreCase);
				// The title is the subject up to the first colon. Example: "Toner: cyan low" gives
				// "Toner".
				ret = firstColon == -1 ? subject : subject.Substring(0, firstColon);

			}
			else
			{
				ret = string.Empty;
			}

			// Append notification name if set.
			if (!string.IsNullOrEmpty(notification?.DisplayName))
			{
				ret += " - " + notification.DisplayName;
			}

			return ret;
		}

		/// <summary>
		/// Sends an email to the customer.
		/// </summary>
		/// <param name="notificationEntry">The notification entry for which to send an e-mail</param>
		/// <param name="resultCallback">Optional handler for the result of the attempt of sending</param>
		/// <param name="value">Argument for certain placeholders, if needed, ignored otherwise.</param>
		/// <param name="jobData">Use this for job related placeholders (printer name, job ticket, user name, account codes), ignored otherwise.</param>
		/// <param name="notificationType">Most importatnt type of event to send</param>
		private void PrepareAndSendNotification(LantavoNotificationEntry notificationEntry, Action<int> resultCallback, long value, ILantavoBasicJobData jobData, LantavoNotificationTypes notificationType)
		{
			//Make all attachments for given timestamp
			var creationDate = DateTime.Now;
			// Each send gets its own temporary directory, so parallel sends do not overwrite each
			// other's attachments.
			var localAttachmentPath = LantavoNewTools.GetTempFileName(Guid.NewGuid().ToString(), false);
			Directory.CreateDirectory(localAttachmentPath);

			var userEmail = string.Empty;
			if (jobData != null && notificationEntry.IncludeJobOwner)
			{
				//Find user owning job that has an email address registered, empty string if none found
				var user = _userAccountingProvider.GetUserBySid(jobData.UserSid);
				if (user != null)
				{
					userEmail = user.Email;
				}
			}
			var attachmentFileName = MeterReportFileNameWithoutExtension(notificationEntry, creationDate);

			//Base Data for both accounting related things is tier related.
			IEnumerable<LantavoAccountingTierInfo> tierCount = null;
			IEnumerable<LantavoAccountingTierInfo> sumTierCount = null;

			// Tier data is loaded only when the text uses the tier placeholder or a metered entry
			// attaches raw info.
			if (notificationEntry.Text.Contains("{" + LantavoCommonResource.NotificationPlaceholder_TierInfo_Name + "}")
				|| (notificationEntry.AttachRawInfo && notificationEntry.Notifications.HasFlag(LantavoNotificationTypes.Metered))) //Retrieve data if we need it
			{
				tierCount = _accountingLogManager.RetrieveAccountingTierInfo(DateTime.MinValue);

				if (tierCount == null)
				{
					LantavoTracer.TraceWarning("Can not add accounting tier info to notification, because data is missing");
				}
				else
				{
					sumTierCount = LantavoAccountingTierInfo.AccumulateTierInfo(tierCount);
				}
			}

			var expander = new LantavoNotificationPlaceholderExpander(_hostPrinter, SettingManager.NetworkSetting, jobData, SettingManager.ScanCounter, SettingManager.CurrentCulture, SettingManager.ServerSetting.SystemSetting.DealerInfoSetting, notificationType, sumTierCount, value);

			var attachmentList = new List<string>();
			attachmentList.AddRange(GetAttachmentsForNotification(localAttachmentPath, notificationEntry, creationDate));
			
			//Metered notification due to counter changes or notification monitoring the changes TierAccounting policy
			if (tierCount != null && tierCount.Any() && notificationEntry.AttachRawInfo)
			{
				var tmp = CreateAccountingTierCsv(localAttachmentPath, tierCount);
				if (!string.IsNullOrEmpty(tmp))
				{
					attachmentList.Add(tmp);
				}
				else
				{
					LantavoTracer.TraceWarning("No accounting tier CSV created despite data available.");
				}
			}

			// The PDF file name is passed only when raw info is attached, and otherwise no PDF is
			// made.
			DoSendNotification(notificationEntry, expander, userEmail, attachmentList, true, resultCallback, notificationEntry.AttachRawInfo ? attachmentFileName : string.Empty, localAttachmentPath);
		}
		public void SendTestEmail(Guid clientId, LantavoSmtpSetting setting, Guid id, string recipient, string subject, string emailBody)
		{
			if (setting == null)
			{
				throw new ArgumentNullException(nameof(setting));
			}

			new Thread(
				() =>
				{
					int smtpResult = 0;
					try
					{
						var recipients = new List<string>
						{
							recipient
						};
						// A test mail goes to exactly the one given recipient with no attachments,
						// and the result is reported back to the calling client.
						smtpResult = _emailSender.DoSendEmail(recipients, subject, emailBody, new List<string>(), setting);

					}
					catch (Exception)
					{
						smtpResult = -1;
					}
					_callbackManager.Execute(
						clientId,
						(service) => { service.ServiceCallbackReportTestEmailResult(id, smtpResult); }
					);
				}
			)
			{ IsBackground = true, Name = "LantavoNotificationManager" }.Start();
		}
		public void SendTestNotificationEmail(Guid clientId, Guid interactionId, LantavoNotificationEntry notificationEntry)
		{
			if (notificationEntry == null)
			{
				throw new ArgumentNullException(nameof(notificationEntry));
			}

			new Thread(
				() =>
				{
					int smtpResult = 0;
					try
					{
						PrepareAndSendNotification(
							notificationEntry,
							(result) => { _callbackManager.Execute(clientId, (service) => { service.ServiceCallbackReportTestEmailResult(interactionId, result); }); },
							value: 0L,
							jobData: null,
							notificationType: notificationEntry.Notifications);
					}
					catch (Exception)
					{
						smtpResult = -1;
						_callbackManager.Execute(clientId, (service) => { service.ServiceCallbackReportTestEmailResult(interactionId, smtpResult); });
					}
				}
			)
			{ IsBackground = true, Name = "LantavoNotificationManager" }.Start();
		}
		protected override void Dispose(bool disposing)
		{
			if (!Disposed)
			{
				if (disposing)
				{
					// The printer handlers are detached before the timer is disposed.
					RegisterHostPrinter(null);
					if (_meteredNotificationTimer != null)
					{
						_meteredNotificationTimer.Dispose();
					}
					foreach (LantavoNotificationEntry entry in _registeredNotification)
					{
						entry.PropertyChanged -= NotificationEntry_PropertyChanged;
					}
					_registeredNotification.Clear();
					RegisterHostPrinter(null);
					_targetManager.TargetChanged -= TargetManager_TargetChanged;
					_jobManager.PendingJobsCollectionChanged -= JobManager_PendingJobsCollectionChanged;
					EntriesChanged -= This_EntriesChanged;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets the data of the last e-mail sent for the given notification, creating it if there is none yet.
		/// </summary>
		/// <param name="notification"></param>
		private LantavoLastNotificationSendData LastEmailSendData(LantavoNotificationEntry notification)
		{
			if (!_persistentData.LastSendingData.TryGetValue(notification.Id, out var ret))
			{
				// A new entry starts with counter 0, so its first counter notice comes once the
				// total reaches the threshold.
				ret = new LantavoLastNotificationSendData() { TotalCounter = 0, SendingDate = DateTime.Now };
				_persistentData.LastSendingData[notification.Id] = ret;
			}
			return ret;
		}

		private void SavePersistentSetting()
		{
			var xmlPath = Path.Combine(SettingManager.ServerSetting.DatabaseDirectory, SENT_NOTIFICATIONS_FILE_NAME);

			//Write them to XML
			try
			{
				// Only serialization failures are caught. Other I/O errors reach the caller.
				LantavoXmlManager.SerializeInto(xmlPath, _persistentData);
			}
			catch (SerializationException e)
			{
				LantavoTracer.TraceException(e);
			}
		}
		private void LoadPersistentSetting()
		{
			//Read backup stats from XML file
			var xmlPath = Path.Combine(SettingManager.ServerSetting.DatabaseDirectory, SENT_NOTIFICATIONS_FILE_NAME);
			if (File.Exists(xmlPath))
			{
				//Read settings if available
				try
				{
					LantavoTracer.TraceInfo("Using settings path " + xmlPath);
					// The file replaces the in-memory state completely. If it is missing, the
					// fresh instance from the constructor is kept.
					_persistentData = LantavoXmlManager.DeserializeFrom<LantavoNotificationManagerPersistentData>(xmlPath);
				}
				catch (SerializationException e)
				{
					LantavoTracer.TraceException(e);
					// An unreadable file falls back to empty state instead of failing startup.
					// Only serialization errors are handled here.
					_persistentData = new LantavoNotificationManagerPersistentData();
				}
			}
		}
		private List<string> GetAttachmentsForNotification(string basePath, LantavoNotificationEntry notification, DateTime creationDate)
		{
			List<string> ret = new List<string>();
			if (notification.AttachRawInfo && notification.Notifications.HasFlag(LantavoNotificationTypes.Metered))
			{
				//Before oldest raw data is lost, possibly granularity is per day only
				//Optimum gives no guarantee all notifications are digested 24/7 in the poll radius
				//Report that day as it is after last notification sent for interval
				var rawLog = _accountingLogManager.RetrieveRawLogFileArchive(DateTime.MinValue);
				var countTotalCounterFileName = Path.Combine(basePath, _accountingLogManager.AccountingArchiveName(creationDate));
				try
				{
					File.Delete(countTotalCounterFileName);
					// The raw log is moved into the attachment directory under an archive name. If
					// that fails, the original file is attached instead.
					File.Move(rawLog, countTotalCounterFileName);
				}
				catch (IOException e)
				{
					LantavoTracer.TraceError(@"Problem renaming {0} to {1}: {2}", rawLog, countTotalCounterFileName, e.Message);
					countTotalCounterFileName = rawLog;
				}
				ret.Add(countTotalCounterFileName);
			}

			return ret;
		}
	}
}
