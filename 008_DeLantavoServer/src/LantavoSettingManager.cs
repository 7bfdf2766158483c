/*
 * Keeps the print server's settings, builds them from configuration and stored files, and passes
 * changes to connected clients. Reading ServerSetting the first time runs Load: it reads
 * app.config, merges the saved system and dynamic setting files, and hooks change handlers that
 * save the dynamic part and refresh the culture. The Update methods merge incoming values into
 * that loaded object, write the system file or scan counter file, and then call
 * AddChangeInfoToAllClients. Other methods read and change the machine's network adapter, domain
 * membership, time zone and clock through LantavoNetworkInfo and interop helpers. Network change
 * events refresh a cached network snapshot.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Crypto;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.SystemTool;
using De.Lantavo.Persistence;
using Ninject;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Environment = System.Environment;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace De.Lantavo.Server
{
    public sealed class LantavoSettingManager : ILantavoSettingManager, ILantavoWorkflowSettingsProvider, IDisposable
    {
        /// <summary>
        /// File names and folder names used when app.config gives no usable value. The setting file
        /// names are joined to ServerDataDirectory; the folder names are joined to an AppData or
        /// ProgramData folder.
        /// </summary>
        private const string _defaultSystemSettingFile = "PrintManagementSystemSetting.dat";
        private const string _defaultServerSettingFile = "PrintManagementServerSetting.dat";
        private const string _defaultServerDataDirectory = "PrintManagementService";
        private const string _defaultOfflineDataDirectory= "PrintManagementOffline";
        /// <summary>
        /// Caches the result of GetServerDataDirectory. An empty value means it has not been worked
        /// out yet, so the ServerDataDirectory getter computes it on first use.
        /// </summary>
        private string _serverDataDirectory = string.Empty;

        private readonly ILantavoSessionManager _sessionManager;
        private readonly ILantavoProviders _providers;
        private readonly ILantavoSimpleMasterSecretEncryptionProvider _simpleMasterSecretEncryptionProvider;

        /// <summary>
        /// Filled lazily by NetworkSetting. After that, network change events merge fresh values
        /// into this same object, so anyone holding a reference to it sees the updates.
        /// </summary>
        private LantavoNetworkSetting _networkSetting;
        /// <summary>
        /// Stays null until ServerSetting is first read. UpdateSystemSetting,
        /// UpdateCardReaderSetting and ResetClearPgfCacheOnStartup use this field directly, so
        /// ServerSetting must have been read before any of them is called.
        /// </summary>
        private LantavoServerSetting _serverSetting;
        private LantavoScanCounter _scanCounter;
        /// <summary>
        /// Set only inside the ScanCounter getter. UpdateScanCounter reads it, so it is valid only
        /// after the getter has run at least once.
        /// </summary>
        private string _scanCounterFile;
        private Dictionary<LantavoStandardPreviewSize, LantavoPixelSize> _standardPreviewSizeDictionary;

        private CultureInfo _currentCulture;

        private bool _disposed;

        /// <summary>
        /// Checks all three services for null and stores them, then registers this instance as the
        /// providers' WorkflowSettingProvider. It subscribes to the static job storage queue event
        /// and to the two system network events. The network handlers run RefreshNetworkSetting.
        /// The queue handler tells all clients that the database task count changed.
        /// </summary>
        [Inject]
        // ReSharper disable once TooManyDependencies
        public LantavoSettingManager(ILantavoSessionManager sessionManager, ILantavoProviders providers, LantavoServerType serverType, ILantavoSimpleMasterSecretEncryptionProvider simpleMasterSecretEncryptionProvider)
        {
            if (sessionManager == null)
            {
                throw new ArgumentNullException("sessionManager");
            }

            if (providers == null)
            {
                throw new ArgumentNullException("providers");
            }

            if (simpleMasterSecretEncryptionProvider == null)
            {
                throw new ArgumentNullException("simpleMasterSecretEncryptionProvider");
            }

            _sessionManager = sessionManager;
            _providers = providers;
            _simpleMasterSecretEncryptionProvider = simpleMasterSecretEncryptionProvider;

            ServerType = serverType;

            providers.WorkflowSettingProvider = this;

            LantavoJobStorage.DatabaseTasksQueueCountChanged += JobStorage_DatabaseTasksQueueCountChanged;

            NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
            NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
        }

        public event EventHandler<EventArgs> ServerTimeChanged;

        private void OnServerTimeChanged()
        {
            // Raise is given this instance as the sender and EventArgs.Empty. SetServerTime calls
            // this after the clock has been set.
            ServerTimeChanged.Raise(this, EventArgs.Empty);
        }

        public LantavoServerType ServerType { get; }

        public LantavoWorkflowSetting WorkflowSetting
        {
            // Both null-conditional steps return null when ServerSetting has not been loaded yet,
            // so this property does not trigger Load the way ServerSetting does.
            get { return _serverSetting?.SystemSetting?.WorkflowSetting; }
        }

        public string ServerDataDirectory
        {
            get
            {
                // The directory is computed once, using offline mode when ServerType says the
                // server is offline. An empty result would be computed again on the next read, but
                // GetServerDataDirectory always returns a combined or configured path.
                if (string.IsNullOrEmpty(_serverDataDirectory))
                {
                    _serverDataDirectory = GetServerDataDirectory(LantavoNewToolsPortable.IsOffline(ServerType));
                }
                return _serverDataDirectory;
            }
        }

        public LantavoNetworkSetting NetworkSetting
        {
            // The first read takes a fresh snapshot from the adapter. Later reads return the same
            // object, which RefreshNetworkSetting keeps current when the network changes.
            get { return _networkSetting ?? (_networkSetting = ReadNetworkSetting()); }
        }

        public LantavoServerSetting ServerSetting
        {
            get
            {
                // Lazy load. Handlers are attached right after Load so that changes to dynamic
                // values are saved to the server setting file and a change of DefaultLanguage
                // updates CurrentCulture. Load always returns a non-null object, so the property
                // chains cannot hit a null here.
                if (_serverSetting == null)
                {
                    _serverSetting = Load();
                    _serverSetting.ServerSettingDynamic.PropertyChanged += ServerSettingDynamic_PropertyChanged;
                    _serverSetting.SystemSetting.TouchClientSetting.PropertyChanged += TouchClientSetting_PropertyChanged;
                }
                return _serverSetting;
            }
        }

        public LantavoScanCounter ScanCounter
        {
            get
            {
                if (_scanCounter == null)
                {
                    // The counter file lives in the configured DatabaseDirectory, so reading this
                    // property also loads ServerSetting. A file that does not exist, or one that
                    // fails with SerializationException, gives a new empty LantavoScanCounter.
                    // Other exceptions from DeserializeFrom are not caught here.
                    _scanCounterFile = Path.Combine(ServerSetting.DatabaseDirectory, "scandata.ctr");
                    if (File.Exists(_scanCounterFile))
                    {
                        try
                        {
                            _scanCounter = LantavoXmlManager.DeserializeFrom<LantavoScanCounter>(_scanCounterFile);
                        }
                        catch (SerializationException x)
                        {
                            LantavoTracer.TraceExceptionMessageAndType(x);
                            _scanCounter = null;
                        }
                    }
                    if (_scanCounter == null)
                    {
                        _scanCounter = new LantavoScanCounter();
                    }
                }
                return _scanCounter;
            }
        }

        public string ScannerFirmware { get; set; }

        public string ScannerSerialNumber { get; set; }

        public Dictionary<LantavoStandardPreviewSize, LantavoPixelSize> StandardPreviewSizeDictionary
        {
            get
            {
                // Built once, with one entry for every LantavoStandardPreviewSize value, each
                // mapped by DefaultPixelSize. For example, Medium maps to 400 by 300. Enum values
                // that DefaultPixelSize does not handle map to null.
                return _standardPreviewSizeDictionary ?? (_standardPreviewSizeDictionary = Enum.GetValues(typeof(LantavoStandardPreviewSize)).Cast<LantavoStandardPreviewSize>().ToDictionary(s => s, DefaultPixelSize));
            }
        }

        public CultureInfo CurrentCulture
        {
            get
            {
                // The first read resolves the culture from the touch client's DefaultLanguage,
                // which loads ServerSetting if needed. After that,
                // TouchClientSetting_PropertyChanged keeps the value current.
                if (_currentCulture == null)
                {
                    SetCurrentCulture(ServerSetting.SystemSetting.TouchClientSetting);
                }

                return _currentCulture;
            }
            private set { _currentCulture = value; }
        }

        public int DatabaseTasksQueueCount
        {
            // Passes through the static counter in LantavoJobStorage. The constructor's
            // subscription to its change event is what lets clients hear about changes to this
            // value.
            get { return LantavoJobStorage.DatabaseTasksQueueCount; }
        }

        public LantavoCardReaderSetting GetEncryptedCardReaderSettings(string publicServerMasterKey)
        {
            // Works on a copy made with the Simple merge mode, so the stored card reader setting
            // keeps its own encrypted values. The copy has its keys re-encrypted for the caller's
            // public server master key.
            LantavoCardReaderSetting result = new LantavoCardReaderSetting();
            result.Merge(ServerSetting.SystemSetting.CardReaderSetting, LantavoCardReaderSettingMergeMode.Simple);

            string cardKeyA = null;
            string cardKeyB = null;

            // Key A is decrypted only when the mode uses it (AOnly or ABOnlyB) and the encrypted
            // value, public key and salt are all present. The nonce is passed as it is, even when
            // null.
            if ((result.CardKeyMode == LantavoCardKeyMode.AOnly || result.CardKeyMode == LantavoCardKeyMode.ABOnlyB) && result.CardKeyAEncrypted != null && result.CardKeyAPublicKey != null  && result.CardKeyASalt != null)
            {
                 cardKeyA = _providers.UserAccountingProvider.MasterSecretServerProvider.Decrypt(result.CardKeyAEncrypted, result.CardKeyAPublicKey, result.CardKeyASalt, result.CardKeyANonce);
            }

            // Same rule for key B, for the modes BOnly and ABOnlyB.
            if ((result.CardKeyMode == LantavoCardKeyMode.BOnly || result.CardKeyMode == LantavoCardKeyMode.ABOnlyB) && result.CardKeyBEncrypted != null && result.CardKeyBPublicKey != null && result.CardKeyBSalt != null)
            {
                cardKeyB = _providers.UserAccountingProvider.MasterSecretServerProvider.Decrypt(result.CardKeyBEncrypted, result.CardKeyBPublicKey, result.CardKeyBSalt, result.CardKeyBNonce);
            }

            // A decrypted key is encrypted again for publicServerMasterKey, and the four output
            // values replace the copy's fields when any of them differs. The plain key field is
            // then set to empty, so the returned object carries the key only in encrypted form.
            if (cardKeyA != null)
            {
                (string encodedPublicKey, string encryptedSecret, byte[] salt, byte[] nonce) = _simpleMasterSecretEncryptionProvider.Encrypt(cardKeyA, publicServerMasterKey);

                if (result.CardKeyAPublicKey != encodedPublicKey || result.CardKeyAEncrypted != encryptedSecret || result.CardKeyASalt != salt || result.CardKeyANonce != nonce)
                {
                    result.CardKeyAPublicKey = encodedPublicKey;
                    result.CardKeyAEncrypted = encryptedSecret;
                    result.CardKeyASalt = salt;
                    result.CardKeyANonce = nonce;
                }

                result.CardKeyA = string.Empty;
            }
            else
            {
                // A key that was not decrypted, because its mode does not use it or a stored part
                // was missing, has all of its fields cleared. The caller then gets no stale
                // encrypted data for it.
                result.CardKeyA = string.Empty;
                result.CardKeyAPublicKey = null;
                result.CardKeyAEncrypted = null;
                result.CardKeyASalt = null;
                result.CardKeyANonce = null;
            }

            // Key B follows the same re-encryption steps as key A, with its own four fields.
            if (cardKeyB != null)
            {
                (string encodedPublicKey, string encryptedSecret, byte[] salt, byte[] nonce) = _simpleMasterSecretEncryptionProvider.Encrypt(cardKeyB, publicServerMasterKey);

                if (result.CardKeyBPublicKey != encodedPublicKey || result.CardKeyBEncrypted != encryptedSecret || result.CardKeyBSalt != salt || result.CardKeyBNonce != nonce)
                {
                    result.CardKeyBPublicKey = encodedPublicKey;
                    result.CardKeyBEncrypted = encryptedSecret;
                    result.CardKeyBSalt = salt;
                    result.CardKeyBNonce = nonce;
                }

                result.CardKeyB = string.Empty;
            }
            else
            {
                // Clears every key B field when no plain key B was obtained.
                result.CardKeyB = string.Empty;
                result.CardKeyBPublicKey = null;
                result.CardKeyBEncrypted = null;
                result.CardKeyBSalt = null;
                result.CardKeyBNonce = null;
            }

            return result;
        }

        /// <summary>
        /// System settings are set there where they are read later
        /// such as timer settings are only read initially at start up
        /// so these values should not be changed after that time. 
        /// Setting the window size for example only works before 
        /// showing the state screen, but has no effect later on.
        /// </summary>
        /// <param name="setting"></param>
        public void UpdateSystemSetting(LantavoSystemSetting setting)
        {
            // Runs in this order: dispose check, null check, font check, merge, save, then notify
            // clients. Clients are told only after the file write has been attempted.
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (setting == null)
            {
                throw new ArgumentNullException("setting");
            }

            // A fallback font name is kept only if a file with that name exists in the system
            // Fonts folder. Otherwise the font is removed and the override flag is turned off, so
            // merging never stores a font that cannot be found.
            var fallbackFont = setting?.FileFormatSetting?.FallbackFont;
            if (!string.IsNullOrEmpty(fallbackFont) && !File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), fallbackFont)))
            {
                setting.FileFormatSetting.FallbackFont = null;
                setting.FileFormatSetting.EnableFontFallbackOverwrite = false;
            }

            // Merges into the loaded system setting rather than replacing it, then writes the
            // whole merged object to the system setting file.
            _serverSetting.SystemSetting.Merge(setting);
            SaveSystemSetting(_serverSetting.SystemSetting);

            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.ISettingManager);
        }

        public void ResetClearPgfCacheOnStartup()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // Changes only the in-memory flag and notifies clients. No setting file is written
            // here, so the file keeps whatever value it had.
            _serverSetting.SystemSetting.ClearPgfCacheOnStartup = false;
            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.ISettingManager);
        }

        public void UpdateCardReaderSetting(LantavoCardReaderSetting setting, LantavoCardReaderSettingMergeMode mergeMode)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (setting == null)
            {
                throw new ArgumentNullException("setting");
            }

            // The caller's merge mode decides how card reader fields are taken over. The result is
            // saved with the rest of the system setting.
            _serverSetting.SystemSetting.CardReaderSetting.Merge(setting, mergeMode);
            SaveSystemSetting(_serverSetting.SystemSetting);

            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.ISettingManager);
        }

        public void UpdateScanCounter(LantavoScanCounter counter)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (counter == null)
            {
                throw new ArgumentNullException("counter");
            }

            // Reading ScanCounter here makes sure the counter, and with it _scanCounterFile, is
            // loaded before the next line writes to that file path. Swapping these two steps would
            // write with an unset path the first time.
            ScanCounter.Merge(counter);
            LantavoXmlManager.SerializeInto(_scanCounterFile, ScanCounter);

            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.ScanCounter);
        }

        public void UpdateScannerFirmware(string scannerFirmware)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // Firmware and serial number are held only in memory, in the auto-properties, and are
            // not saved. Clients are sent the ScannerInformation change.
            ScannerFirmware = scannerFirmware;
            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.ScannerInformation);
        }

        public void UpdateScannerSerialNumber(string scannerSerialNumber)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            ScannerSerialNumber = scannerSerialNumber;
            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.ScannerInformation);
        }

        public LantavoTimeSetting RetrieveCurrentTimeSetting()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // Each call builds a new snapshot: all system time zones, the local time, and the id
            // of the local zone.
            LantavoTimeSetting result = new LantavoTimeSetting();


            // Clears the cached time zone data so that a zone change made by SetServerTime, or
            // elsewhere on the machine, shows up in TimeZoneInfo.Local.
            TimeZoneInfo.ClearCachedData();

            ReadOnlyCollection<TimeZoneInfo> systemTimeZones = TimeZoneInfo.GetSystemTimeZones();
            foreach (TimeZoneInfo timeZoneInfo in systemTimeZones)
            {
                result.TimeZones.Add(new LantavoTimeZone { DisplayName = timeZoneInfo.DisplayName, Id = timeZoneInfo.Id });
            }

            result.CurrentTime = DateTime.Now;

            string timeZoneInfoLocalId = TimeZoneInfo.Local.Id;

            // When the local zone's id is not in the list by an exact ordinal match, the method
            // looks for a zone whose StandardName equals that id and uses that zone's Id. For
            // example, a local id that only matches a StandardName gets that zone's Id. With no
            // match at all, the unmatched id is returned and an error is traced.
            if (!result.TimeZones.Any(x => x.Id.Equals(timeZoneInfoLocalId, StringComparison.Ordinal)))
            {
                TimeZoneInfo matchinTimeZone = systemTimeZones.FirstOrDefault(x => x.StandardName.Equals(timeZoneInfoLocalId, StringComparison.Ordinal));
                if (matchinTimeZone != null)
                {
                    timeZoneInfoLocalId = matchinTimeZone.Id;
                    LantavoTracer.TraceInfo("The time zone {0} could only be found using the StandardName property.", timeZoneInfoLocalId);
                }
                else
                {
                    LantavoTracer.TraceError("Could not find time zone id {0} in list of time zones.", timeZoneInfoLocalId);
                }
            }
            result.CurrentTimeZoneId = timeZoneInfoLocalId;
            return result;
        }


        /// <summary>
        /// Sets the server time and time zone. 
        /// The time zone will only be changed when it differs from the
        /// current setting. 
        /// </summary>
        /// <param name="time"></param>
        /// <param name="timeZoneId"></param>
        public void SetServerTime(DateTime time, string timeZoneId)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // Gets the current zone id and the known zones through RetrieveCurrentTimeSetting,
            // which also clears cached zone data.
            LantavoTimeSetting currentTimeSetting = RetrieveCurrentTimeSetting();

            // The zone is changed only when it differs, and only to an id in the system list. An
            // unknown id throws ArgumentException before anything is changed. The zone is set
            // before the clock, so SetTime is applied after the new zone is in effect.
            if (timeZoneId != currentTimeSetting.CurrentTimeZoneId)
            {
                if (!currentTimeSetting.TimeZones.Any(x => x.Id == timeZoneId))
                {
                    throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("Unknown timezone id {0}", timeZoneId));
                }

                DynamicTimeZoneInterop.SetDynamicTimeZone(TimeZoneInfo.FindSystemTimeZoneById(timeZoneId));
            }

            SystemTimeInterop.SetTime(time);

            OnServerTimeChanged();
        }

        public LantavoSystemSettingResult SetNetworkSetting(LantavoNetworkSetting setting)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (setting == null)
            {
                throw new ArgumentNullException("setting");
            }

            // The starting value is NoChange. Each step that returns a WMI result folds it in with
            // AddWmiResultToSettingResult, so one failure anywhere makes the final value Failure.
            LantavoSystemSettingResult result = LantavoSystemSettingResult.NoChange;
            LantavoWmiResult currentResult;
            LantavoNetworkInfo networkInfo = new LantavoNetworkInfo();

            // The current adapter values are read first. A step runs only when the requested
            // values differ from these.
            LantavoNetworkSetting oldSetting = NetworkSettingFromNetworkInfo(networkInfo);

            if (setting.IsIpAddressObtainedAutomatically)
            {
                // DHCP is switched on only when the adapter currently uses a static address. After
                // that a new LantavoNetworkInfo is read, and the gateway list is set from the
                // gateway the adapter now reports.
                if (oldSetting.IsIpAddressObtainedAutomatically != setting.IsIpAddressObtainedAutomatically)
                {
                    currentResult = networkInfo.ActivateDhcp();
                    result = AddWmiResultToSettingResult(currentResult, result);
                    LantavoTracer.TraceInfo("Obtaining IP address automatically.");

                    LantavoNetworkSetting newSetting = NetworkSettingFromNetworkInfo(new LantavoNetworkInfo());
                    currentResult = SetGateways1(setting, networkInfo, newSetting);
                    result = AddWmiResultToSettingResult(currentResult, result);
                }
            }
            else
            {
                
                // which value or values have changed
                if (oldSetting.IsIpAddressObtainedAutomatically != setting.IsIpAddressObtainedAutomatically || 
                    oldSetting.IpAddress != setting.IpAddress || 
                    oldSetting.SubnetMask != setting.SubnetMask || 
                    oldSetting.DefaultGateway != setting.DefaultGateway)
                {
                    currentResult = SetStaticIp(setting, networkInfo);
                    result = AddWmiResultToSettingResult(currentResult, result);
                    LantavoTracer.TraceInfo("Obtaining IP address manually: IP={0}; SubnetMask={1}; success={2}", setting.IpAddress, setting.SubnetMask, currentResult);

                    currentResult = SetGateways2(setting, networkInfo, oldSetting);
                    result = AddWmiResultToSettingResult(currentResult, result);
                }
            }

            // DNS and WINS servers are applied on every call, whatever the address mode, and their
            // results are folded into the overall result.
            currentResult = SetNameServers(setting, networkInfo);
            result = AddWmiResultToSettingResult(currentResult, result);

            currentResult = SetWinsServers(setting, networkInfo);
            result = AddWmiResultToSettingResult(currentResult, result);


            // The IPv6 steps follow the same compare-then-apply rule. Their outcome is not folded
            // into the returned result.
            if (setting.IsIpV6AddressObtainedAutomatically)
            {
                if (oldSetting.IsIpV6AddressObtainedAutomatically != setting.IsIpV6AddressObtainedAutomatically)
                {
                    LantavoNetworkInfo.ActivateIpV6Dhcp();
                    LantavoTracer.TraceInfo("Obtaining IPv6 address automatically.");
                }
            }
            else
            {
                if (oldSetting.IsIpV6AddressObtainedAutomatically != setting.IsIpV6AddressObtainedAutomatically ||
                    oldSetting.IpV6Address != setting.IpV6Address ||
                    oldSetting.IpV6DefaultGateway != setting.IpV6DefaultGateway ||
                    oldSetting.IpV6SubnetPrefixLength != setting.IpV6SubnetPrefixLength)
                {
                    // IPAddress.Parse throws for an empty or invalid IPv6 address or gateway, and
                    // that exception leaves this method.
                    LantavoNetworkInfo.SetStaticIpV6(IPAddress.Parse(setting.IpV6Address), setting.IpV6SubnetPrefixLength, IPAddress.Parse(setting.IpV6DefaultGateway));
                    LantavoTracer.TraceInfo("Obtaining IPv6 address manually: IP={0}; SubnetMaskPrefixLength={1}, Gateway={2}", setting.IpV6Address, setting.IpV6SubnetPrefixLength, setting.IpV6DefaultGateway);
                }
            }

            SetIpV6NameServers(setting);

            // The host name is compared untrimmed but set trimmed, with null for the two extra
            // arguments. Its WMI result is traced and folded into the overall result.
            if (networkInfo.HostName != setting.HostName)
            {
                currentResult = LantavoNetworkInfo.SetHostName(setting.HostName?.Trim(), null, null);
                LantavoTracer.TraceInfo("Set host name to {0} returned {1}", setting.HostName, currentResult);
                result = AddWmiResultToSettingResult(currentResult, result);
            }
            return result;
        }

        public void DoReboot()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // Only the dispose check happens before the reboot request.
            LantavoNetworkInfo.Reboot();
        }

        public (bool?, string) GetDomainInformation()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // The first value tells whether the machine is in a domain. Null means that could not
            // be found out. The second value is the current domain or workgroup name.
            return LantavoNetworkInfo.GetDomainInformation();
        }

        [SuppressMessage("ReSharper", "UseIndexFromEndExpression")]
        public LantavoWmiResult JoinDomainOrWorkgroup(string domainOrWorkgroupName, LantavoSecureUserSetting secureUserSetting, ILantavoMasterSecretDecryptionProvider masterSecretDecryptionProvider)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (string.IsNullOrWhiteSpace(domainOrWorkgroupName))
            {
                throw new ArgumentException("Invalid domain/work-group name", "domainOrWorkgroupName");
            }
            if (secureUserSetting == null)
            {
                throw new ArgumentNullException("secureUserSetting");
            }
            if (masterSecretDecryptionProvider == null)
            {
                throw new ArgumentNullException("masterSecretDecryptionProvider");
            }

            (bool? currentDomainPartOfDomain, string currentDomainOrWorkgroupName) = LantavoNetworkInfo.GetDomainInformation();

            // Joining is tried only when the machine is known to be outside a domain. If it is
            // already in a domain, or its state is unknown (null), the method returns Error
            // without changing anything.
            if (currentDomainPartOfDomain == false)
            {
                // The decryption provider is assigned first, ahead of the GetPassword call that
                // reads the password passed to the join.
                secureUserSetting.MasterSecretDecryptionProvider = masterSecretDecryptionProvider;
                LantavoWmiResult wmiResult = LantavoNetworkInfo.JoinDomainOrWorkgroup(domainOrWorkgroupName, secureUserSetting.UserName, secureUserSetting.GetPassword(), null);

                // Clients are told about the change when the result is Success or NoChange. The
                // WMI result is returned in every case.
                if (wmiResult == LantavoWmiResult.Success || wmiResult == LantavoWmiResult.NoChange)
                {
                    _sessionManager.AddChangeInfoToAllClients(LantavoChanges.ISettingManager);
                }

                return wmiResult;
            }
            if (currentDomainPartOfDomain == true)
            {
                LantavoTracer.TraceWarning("Machine is already in domain: '" + currentDomainOrWorkgroupName + "'");
                return LantavoWmiResult.Error;
            }
            
            LantavoTracer.TraceWarning("An error occurred");
            return LantavoWmiResult.Error;            
        }

        public LantavoWmiResult UnjoinDomainOrWorkgroup(LantavoSecureUserSetting secureUserSetting, ILantavoMasterSecretDecryptionProvider masterSecretDecryptionProvider)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (secureUserSetting == null)
            {
                throw new ArgumentNullException("secureUserSetting");
            }

            if (masterSecretDecryptionProvider == null)
            {
                throw new ArgumentNullException("masterSecretDecryptionProvider");
            }

            (bool? currentDomainPartOfDomain, string _) = LantavoNetworkInfo.GetDomainInformation();
            // The mirror image of the join: unjoining is tried only when the machine is known to
            // be in a domain. Not in a domain, or an unknown state, returns Error.
            if (currentDomainPartOfDomain == true)
            {
                secureUserSetting.MasterSecretDecryptionProvider = masterSecretDecryptionProvider;
                LantavoWmiResult wmiResult = LantavoNetworkInfo.UnjoinDomainOrWorkgroup(secureUserSetting.UserName, secureUserSetting.GetPassword());

                if (wmiResult == LantavoWmiResult.Success || wmiResult == LantavoWmiResult.NoChange)
                {
                    _sessionManager.AddChangeInfoToAllClients(LantavoChanges.ISettingManager);
                }

                return wmiResult;
            }

            if (currentDomainPartOfDomain == false)
            {
                LantavoTracer.TraceWarning("Machine is already not in domain");
                return LantavoWmiResult.Error;
            }
            LantavoTracer.TraceWarning("An error occurred");
            return LantavoWmiResult.Error;
        }

        /// <summary>
        /// Static so that it can run without an instance. It fills a new server setting with
        /// app.config values only, relative to the online or offline data directory. As a side
        /// effect it also sets the shredding tool values on LantavoNewTools.
        /// </summary>
        public static LantavoServerSetting GetStaticValuesFromAppSettings(bool isOfflineServer)
        {
            LantavoServerSetting result = new LantavoServerSetting();
            ReadStaticValuesFromAppSettings(result, GetServerDataDirectory(isOfflineServer));
            return result;
        }

        private bool RefreshNetworkSetting()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // Takes a fresh adapter snapshot and merges it into the cached object, creating that
            // object if needed. It returns whatever Merge reports.
            LantavoNetworkSetting current = ReadNetworkSetting();

            if (_networkSetting == null)
            {
                _networkSetting = new LantavoNetworkSetting();
            }
            return _networkSetting.Merge(current);
        }

        private static LantavoWmiResult SetStaticIp(LantavoNetworkSetting setting, LantavoNetworkInfo networkInfo)
        {
            try
            {
                // An address or mask that is null or not valid becomes Error, and SetStaticIp is
                // not called.
                return networkInfo.SetStaticIp(IPAddress.Parse(setting.IpAddress), IPAddress.Parse(setting.SubnetMask));
            }
            catch (FormatException)
            {
                return LantavoWmiResult.Error;
            }
            catch (ArgumentNullException)
            {
                return LantavoWmiResult.Error;
            }
        }

        private static LantavoWmiResult SetGateways1(LantavoNetworkSetting setting, LantavoNetworkInfo networkInfo, LantavoNetworkSetting newSetting)
        {
            List<IPAddress> ipAddresses = new List<IPAddress>();

            try
            {
                // Takes the gateway from the snapshot read after DHCP was enabled. If that gateway
                // is empty or not valid, an empty list is passed to SetGateways.
                ipAddresses.Add(IPAddress.Parse(newSetting.DefaultGateway));
            }
            catch (FormatException)
            {
            }
            catch (ArgumentNullException)
            {
            }
            LantavoTracer.TraceInfo("DefaultGateway set to IP={0}", setting.DefaultGateway);


            return networkInfo.SetGateways(ipAddresses);
        }

        private static LantavoWmiResult SetGateways2(LantavoNetworkSetting setting, LantavoNetworkInfo networkInfo, LantavoNetworkSetting currentSetting)
        {
            List<IPAddress> ipAddresses = new List<IPAddress>();

            // The requested gateway is used when it parses.
            if (!string.IsNullOrWhiteSpace(setting.DefaultGateway))
            {
                try
                {
                    ipAddresses.Add(IPAddress.Parse(setting.DefaultGateway));
                }
                catch (FormatException)
                {
                }
                catch (ArgumentNullException)
                {
                }
            }

            if (ipAddresses.Count == 0)
            {
                try
                {
                    // use the IP address as default gateway
                    // if IP is obtained automatically then this IP is the current IP
                    // if IP is set manually then setting.IpAddress is the current and new IP
                    if (currentSetting.IsIpAddressObtainedAutomatically)
                    {
                        ipAddresses.Add(IPAddress.Parse(currentSetting.IpAddress));
                    }
                    else
                    {
                        ipAddresses.Add(IPAddress.Parse(setting.IpAddress));
                    }
                }
                catch (FormatException)
                {
                }
                catch (ArgumentNullException)
                {
                }
            }

            IPAddress ipAddress = ipAddresses.FirstOrDefault();
            LantavoTracer.TraceInfo("DefaultGateway set to IP={0} ({1})", setting.DefaultGateway, ipAddress == null ? string.Empty : ipAddress.ToString());

            return networkInfo.SetGateways(ipAddresses);
        }
        private static LantavoWmiResult SetNameServers(LantavoNetworkSetting setting, LantavoNetworkInfo networkInfo)
        {
            List<IPAddress> ipAddresses = new List<IPAddress>();
            // Automatic DNS, or an empty or invalid address, passes an empty list. Otherwise the
            // list holds the single given server.
            if (!setting.IsDnsServerObtainedAutomatically && !string.IsNullOrWhiteSpace(setting.DnsServerAddress))
            {
                try
                {
                    ipAddresses.Add(IPAddress.Parse(setting.DnsServerAddress));
                }
                catch (FormatException)
                {
                }
                catch (ArgumentNullException)
                {
                }
            }
            return networkInfo.SetNameServers(ipAddresses);
        }

        private static LantavoWmiResult SetWinsServers(LantavoNetworkSetting setting, LantavoNetworkInfo networkInfo)
        {
            // we currently only set 1 WINS server. Reasons: 
            // WINS is obsolete and Windows currently provides no means to list more then 1 WINS address
            List<IPAddress> ipAddresses = new List<IPAddress>();
            // always set WINS, WINS settings is not supported in gui. 
            if (!string.IsNullOrWhiteSpace(setting.WinsServerAddress))
            {
                try
                {

                    ipAddresses.Add(IPAddress.Parse(setting.WinsServerAddress));
                }
                catch (FormatException)
                {
                }
                catch (ArgumentNullException)
                {
                }
            }
            return networkInfo.SetWinsServers(ipAddresses);

        }

        private static void SetIpV6NameServers(LantavoNetworkSetting setting)
        {
            // we currently set the pref and alternate dns server

            List<IPAddress> ipAddresses = new List<IPAddress>();
            // With manual IPv6 DNS, the preferred server comes first and the alternate second, and
            // blank entries are skipped. With automatic DNS, an empty list is passed.
            if (!setting.IsIpV6DnsServerObtainedAutomatically)
            {
                if (!string.IsNullOrWhiteSpace(setting.IpV6DnsServerAddress))
                {
                    ipAddresses.Add(IPAddress.Parse(setting.IpV6DnsServerAddress));
                }
                if (!string.IsNullOrWhiteSpace(setting.IpV6AlternateDnsServerAddress))
                {
                    ipAddresses.Add(IPAddress.Parse(setting.IpV6AlternateDnsServerAddress));
                }
            }

            LantavoNetworkInfo.SetIpV6NameServers(ipAddresses);
        }

        private static LantavoSystemSettingResult AddWmiResultToSettingResult(LantavoWmiResult wmiResult, LantavoSystemSettingResult result)
        {
            // Error and AccessDenied always set Failure. Success raises the result to Success
            // unless it is already Failure. Any other value leaves it as it is. For example,
            // NoChange then Success then Error then Success gives Failure.
            switch (wmiResult)
            {
                case LantavoWmiResult.Error:
                case LantavoWmiResult.AccessDenied:
                    result = LantavoSystemSettingResult.Failure;
                    break;
                case LantavoWmiResult.Success:
                    if (result != LantavoSystemSettingResult.Failure)
                    {
                        result = LantavoSystemSettingResult.Success;
                    }
                    break;
            }
            return result;
        }


        /// <summary>
        /// Changes the current culture and loads the culture specific settings. 
        /// If the culture is not available, the InvariantCulture will be used. 
        /// </summary>
        /// <param name="setting"></param>
        [SuppressMessage("ReSharper", "UseNullPropagation")]
        [SuppressMessage("ReSharper", "InvertIf")]
        private void SetCurrentCulture(LantavoTouchClientSetting setting)
        {
            // The second argument is passed as false. If no culture is found, the invariant
            // culture is used, so CurrentCulture is never left null after this runs.
            LantavoCultureWrapper culture = LantavoLocalization.GetAvailableCulture(setting.DefaultLanguage, false);

            if (culture != null)
            {
                CurrentCulture = culture.Culture;
            }
            else
            {
                LantavoTracer.TraceError("Culture '{0}' not found.", setting.DefaultLanguage ?? "null");
                CurrentCulture = CultureInfo.InvariantCulture;
            }
        }

        private static string GetServerDataDirectory(bool isOfflineServer)
        {
            AppSettingsReader reader = new AppSettingsReader();
            string serverDataDirectory;
            string specialFolder;

            // An offline server uses the per-user AppData folder; otherwise the machine-wide
            // ProgramData folder is used. Create makes sure the folder exists.
            if (isOfflineServer)
            {
                serverDataDirectory = _defaultOfflineDataDirectory;
                specialFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
            }
            else
            {
                serverDataDirectory = _defaultServerDataDirectory;
                specialFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.Create);
            }

            // The default folder name is passed as the fallback. A blank value, or one with
            // invalid path characters, becomes special folder plus default name. A relative value
            // is placed under the special folder, and a rooted value is kept as it is. For
            // example, "Data" in offline mode gives AppData\Data.
            string result = LantavoNewTools.ReadNonEnumValue(reader, "ServerDataDirectory", serverDataDirectory);
            if (string.IsNullOrWhiteSpace(result) || result.Intersect(Path.GetInvalidPathChars()).Any())
            {
                result = Path.Combine(specialFolder, serverDataDirectory);
            }
            else if (!Path.IsPathRooted(result))
            {
                result = Path.Combine(specialFolder, result);
            }
            return result;
        }

        private string GetSystemSettingFilePath()
        {
            AppSettingsReader reader = new AppSettingsReader();
            string settingFileName = LantavoNewTools.ReadNonEnumValue(reader, "SystemSettingFile", string.Empty);
            // A missing name, or one with any invalid file name character, falls back to the
            // default file name. The file is always placed in ServerDataDirectory, so a configured
            // path cannot point elsewhere.
            if (string.IsNullOrEmpty(settingFileName) || settingFileName.Any(x => Path.GetInvalidFileNameChars().Contains(x)))
            {
                settingFileName = _defaultSystemSettingFile;
            }

            return Path.Combine(ServerDataDirectory, settingFileName);
        }

        private string GetServerSettingFilePath()
        {
            AppSettingsReader reader = new AppSettingsReader();
            // Same rule as the system file, but with the SettingFile key and its own default name.
            string settingFileName = LantavoNewTools.ReadNonEnumValue(reader, "SettingFile", string.Empty);
            if (string.IsNullOrEmpty(settingFileName) || settingFileName.Any(x => Path.GetInvalidFileNameChars().Contains(x)))
            {
                settingFileName = _defaultServerSettingFile;
            }

            return Path.Combine(ServerDataDirectory, settingFileName);
        }

        private static LantavoNetworkSetting ReadNetworkSetting()
        {
            return NetworkSettingFromNetworkInfo(new LantavoNetworkInfo());
        }

        private static LantavoNetworkSetting NetworkSettingFromNetworkInfo(LantavoNetworkInfo networkInfo)
        {
            // Turns one adapter snapshot into a setting. For each field, the first address of the
            // matching family is taken (the gateway is the exception), and a missing value becomes
            // an empty string rather than null.
            LantavoNetworkSetting result = new LantavoNetworkSetting
            {
                IsIpAddressObtainedAutomatically = networkInfo.DhcpEnabled,
                IsDnsServerObtainedAutomatically = networkInfo.DnsObtainedAutomatically,
                MacAddress = networkInfo.MacAddress,
            };

            SetIpAddress(networkInfo, result);
            SetSubnetMask(networkInfo, result);
            SetDefaultGateway(networkInfo, result);
            SetDnsServerAddress(networkInfo, result);
            SetWinsServerAddress(networkInfo, result);

            result.HostName = networkInfo.HostName.Trim();

            SetIpV6(networkInfo, result);

            return result;
        }

        /// <summary>
        /// Sets all the IPv6 settings. Actually we expect only one IPv6 address, gateway and dns server 
        /// address so we simply take the first entry in list. If there is none then we add an empty string to the 
        /// result.
        /// </summary>
        /// <param name="networkInfo"></param>
        /// <param name="result"></param>
        private static void SetIpV6(LantavoNetworkInfo networkInfo, LantavoNetworkSetting result)
        {
            SetIpV6Address(networkInfo, result);

            SetIpV6DefaultGateway(networkInfo, result);

            // The filtered sequence is lazy and is enumerated twice, once for the first and once
            // for the second IPv6 name server.
            IEnumerable<IPAddress> nameServers = networkInfo.NameServers.Where(x => x.AddressFamily == AddressFamily.InterNetworkV6);

            IPAddress ipAddress = nameServers.FirstOrDefault();
            result.IpV6DnsServerAddress = ipAddress != null ? ipAddress.ToString() : string.Empty;

            ipAddress = nameServers.ElementAtOrDefault(1);
            result.IpV6AlternateDnsServerAddress = ipAddress != null ? ipAddress.ToString() : string.Empty;

            result.IpV6SubnetPrefixLength = networkInfo.IpV6SubnetPrefixLength;

            result.IsIpV6AddressObtainedAutomatically = networkInfo.IpV6DhcpEnabled;
            result.IsIpV6DnsServerObtainedAutomatically = networkInfo.IpV6DnsObtainedAutomatically;
        }

        private static void SetIpV6DefaultGateway(LantavoNetworkInfo networkInfo, LantavoNetworkSetting result)
        {
            IPAddress ipAddress = networkInfo.Gateways.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetworkV6);
            result.IpV6DefaultGateway = ipAddress != null ? ipAddress.ToString() : string.Empty;
        }

        private static void SetIpV6Address(LantavoNetworkInfo networkInfo, LantavoNetworkSetting result)
        {
            IPAddress ipAddress = networkInfo.IpAddresses.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetworkV6);
            result.IpV6Address = ipAddress != null ? ipAddress.ToString() : string.Empty;
        }

        private static void SetWinsServerAddress(LantavoNetworkInfo networkInfo, LantavoNetworkSetting result)
        {
            // Only IPv4 entries are taken.
            IPAddress ipAddress = networkInfo.WinsServers.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork);     // WINS only supports IPv4
            result.WinsServerAddress = ipAddress != null ? ipAddress.ToString() : string.Empty;
        }

        private static void SetDnsServerAddress(LantavoNetworkInfo networkInfo, LantavoNetworkSetting result)
        {
            IPAddress ipAddress = networkInfo.NameServers.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork);
            result.DnsServerAddress = ipAddress != null ? ipAddress.ToString() : string.Empty;
        }

        private static void SetDefaultGateway(LantavoNetworkInfo networkInfo, LantavoNetworkSetting result)
        {
            IPAddress ipAddress = networkInfo.Gateways.LastOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork);
            string defaultGateway = ipAddress != null ? ipAddress.ToString() : string.Empty;
            result.DefaultGateway = defaultGateway == "0.0.0.0" ? string.Empty : defaultGateway;
        }

        private static void SetSubnetMask(LantavoNetworkInfo networkInfo, LantavoNetworkSetting result)
        {
            IPAddress ipAddress = networkInfo.SubnetMasks.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork);
            result.SubnetMask = ipAddress != null ? ipAddress.ToString() : string.Empty;
        }

        private static void SetIpAddress(LantavoNetworkInfo networkInfo, LantavoNetworkSetting result)
        {
            IPAddress ipAddress = networkInfo.IpAddresses.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork);
            result.IpAddress = ipAddress != null ? ipAddress.ToString() : string.Empty;
        }

        private void SaveSystemSetting(LantavoSystemSetting setting)
        {
            // ArgumentException, SerializationException and LantavoSaveFileException from writing
            // are traced and not rethrown, so callers go on to notify clients either way.
            string settingFile = GetSystemSettingFilePath();
            try
            {
                LantavoTracer.TraceInfo("Using system setting path \"{0}\".", settingFile);
                LantavoNewTools.ToFile(settingFile, setting);
            }
            catch (ArgumentException ex)
            {
                LantavoTracer.TraceException(ex);
            }
            catch (SerializationException ex)
            {
                LantavoTracer.TraceException(ex);
            }
            catch (LantavoSaveFileException ex)
            {
                LantavoTracer.TraceException(ex);
            }
            LantavoTracer.TraceInfo("Successfully saved system settings");
        }

        private void SaveServerSettingDynamic(LantavoServerSettingDynamic setting)
        {
            // Same write and error handling as SaveSystemSetting, for the dynamic setting file.
            string settingFile = GetServerSettingFilePath();
            try
            {
                LantavoTracer.TraceInfo("Using server setting path \"{0}\".", settingFile);
                LantavoNewTools.ToFile(settingFile, setting);
            }
            catch (ArgumentException ex)
            {
                LantavoTracer.TraceException(ex);
            }
            catch (SerializationException ex)
            {
                LantavoTracer.TraceException(ex);
            }
            catch (LantavoSaveFileException ex)
            {
                LantavoTracer.TraceException(ex);
            }
            LantavoTracer.TraceInfo("Successfully saved dynamic server settings");
        }

        private LantavoServerSetting Load()
        {
            LantavoTracer.TraceInfo("Creating server setting.");

            // Layers the values: class defaults first, then app.config, then the saved files
            // merged on top. Saved values win over app.config. A file that is missing or fails to
            // load leaves the earlier layers in place.
            LantavoServerSetting result = new LantavoServerSetting();

            ReadStaticValuesFromAppSettings(result, ServerDataDirectory);
            ReadDynamicValuesFromAppSettings(result);

            LantavoSystemSetting systemSetting = LoadSettingFile<LantavoSystemSetting>(GetSystemSettingFilePath());
            if (systemSetting != null)
            {
                result.SystemSetting.Merge(systemSetting);
                LantavoTracer.TraceInfo("System setting successfully read and merged.");
            }

            LantavoServerSettingDynamic dynamicSetting = LoadSettingFile<LantavoServerSettingDynamic>(GetServerSettingFilePath());
            if (dynamicSetting != null)
            {
                result.ServerSettingDynamic.Merge(dynamicSetting);
                LantavoTracer.TraceInfo("Server setting successfully read and merged.");
            }

            return result;
        }

        private static T LoadSettingFile<T>(string settingFile)
        {
            // Returns default(T), which is null for these setting classes, when the file is
            // missing. An ArgumentException or CryptographicException while reading deletes the
            // file, so the next start uses defaults and app.config values. Other exceptions are
            // not caught here.
            T result = default(T);

            try
            {
                LantavoTracer.TraceInfo("Using settings path {0}.", settingFile);
                result = LantavoNewTools.FromFile<T>(settingFile);
            }
            catch (FileNotFoundException ex)
            {
                LantavoTracer.TraceException(ex, "The file {0} was not found.", settingFile);
            }
            catch (ArgumentException ex)
            {
                LantavoTracer.TraceException(ex);
                LantavoTracer.TraceWarning("Because the file {0} could not be loaded successfully, it will be deleted.", settingFile);
                File.Delete(settingFile);
            }
            catch (CryptographicException ex)
            {
                LantavoTracer.TraceException(ex);
                LantavoTracer.TraceWarning("Because the file {0} could not be loaded successfully, it will be deleted.", settingFile);
                File.Delete(settingFile);
            }
            return result;
        }

        private static void ReadStaticValuesFromAppSettings(LantavoServerSetting setting, string serverDataDirectory)
        {
            // Each key is read with the setting's current value as the fallback. Every directory
            // is then made rooted against serverDataDirectory, so relative paths in app.config end
            // up under the data directory.
            AppSettingsReader reader = new AppSettingsReader();
            // These assign static tool values as a side effect. They affect every user of
            // LantavoNewTools, not just this setting.
            LantavoNewTools.SecureFileShreddingTool = LantavoNewTools.ReadNonEnumValue(reader, "SecureFileShreddingTool", LantavoNewTools.SecureFileShreddingTool);
            LantavoNewTools.SecureFileShreddingToolArguments = LantavoNewTools.ReadNonEnumValue(reader, "SecureFileShreddingToolArguments", LantavoNewTools.SecureFileShreddingToolArguments);
            setting.DataSource = LantavoNewTools.ReadNonEnumValue(reader, "DataSource", setting.DataSource);
            setting.JobDatabaseName = LantavoNewTools.ReadNonEnumValue(reader, "JobDatabaseName", setting.JobDatabaseName);
            setting.AccountingDatabaseName = LantavoNewTools.ReadNonEnumValue(reader, "AccountingDatabaseName", setting.AccountingDatabaseName);

            setting.FilePoolDirectory = LantavoNewTools.ReadNonEnumValue(reader, "FilePoolDirectory", setting.FilePoolDirectory);
            setting.FilePoolDirectory = LantavoNewTools.GetRootedPath(setting.FilePoolDirectory, serverDataDirectory);

            setting.SheetDirectory = LantavoNewTools.ReadNonEnumValue(reader, "SheetDirectory", setting.SheetDirectory);
            setting.SheetDirectory = LantavoNewTools.GetRootedPath(setting.SheetDirectory, serverDataDirectory);

            setting.PreviewDirectory = LantavoNewTools.ReadNonEnumValue(reader, "PreviewDirectory", setting.PreviewDirectory);
            setting.PreviewDirectory = LantavoNewTools.GetRootedPath(setting.PreviewDirectory, serverDataDirectory);

            setting.JobTicketDebugDirectory = LantavoNewTools.ReadNonEnumValue(reader, "JobTicketDebugDirectory", setting.JobTicketDebugDirectory);
            setting.JobTicketDebugDirectory = LantavoNewTools.GetRootedPath(setting.JobTicketDebugDirectory, serverDataDirectory);

            setting.JobTicketImportDirectory = LantavoNewTools.ReadNonEnumValue(reader, "JobTicketImportDirectory", setting.JobTicketImportDirectory);
            setting.JobTicketImportDirectory = LantavoNewTools.GetRootedPath(setting.JobTicketImportDirectory, serverDataDirectory);

            setting.GraphicsEngineDataPath = LantavoNewTools.ReadNonEnumValue(reader, "GraphicsEngineDataPath", setting.GraphicsEngineDataPath);
            setting.GraphicsEngineDataPath = LantavoNewTools.GetRootedPath(setting.GraphicsEngineDataPath, serverDataDirectory);

            setting.GffVerboseMode = LantavoNewTools.ReadNonEnumValue(reader, "GffVerboseMode", setting.GffVerboseMode);
            setting.GffKillIdleGraphicsEngines = LantavoNewTools.ReadNonEnumValue(reader, "GffKillIdleGraphicsEngines", setting.GffKillIdleGraphicsEngines);

            setting.PdfFontName = LantavoNewTools.ReadNonEnumValue(reader, "PdfFontName", setting.PdfFontName);

            setting.JobDataDirectory = LantavoNewTools.ReadNonEnumValue(reader, "JobDataDirectory", setting.JobDataDirectory);
            setting.JobDataDirectory = LantavoNewTools.GetRootedPath(setting.JobDataDirectory, serverDataDirectory);

            setting.PrinterDirectory = LantavoNewTools.ReadNonEnumValue(reader, "PrinterDirectory", setting.PrinterDirectory);
            setting.PrinterDirectory = LantavoNewTools.GetRootedPath(setting.PrinterDirectory, serverDataDirectory);

            setting.StaticPrinterDirectory = LantavoNewTools.ReadNonEnumValue(reader, "StaticPrinterDirectory", setting.StaticPrinterDirectory);
            setting.StaticPrinterDirectory = LantavoNewTools.GetRootedPath(setting.StaticPrinterDirectory, serverDataDirectory);
            
            setting.ScannerDirectory = LantavoNewTools.ReadNonEnumValue(reader, "ScannerDirectory", setting.ScannerDirectory);
            setting.ScannerDirectory = LantavoNewTools.GetRootedPath(setting.ScannerDirectory, serverDataDirectory);

            setting.StaticScannerDirectory = LantavoNewTools.ReadNonEnumValue(reader, "StaticScannerDirectory", setting.StaticScannerDirectory);
            setting.StaticScannerDirectory = LantavoNewTools.GetRootedPath(setting.StaticScannerDirectory, serverDataDirectory);

            setting.UpdateRepository = LantavoNewTools.ReadNonEnumValue(reader, "UpdateRepository", setting.UpdateRepository);
            setting.UpdateRepository = LantavoNewTools.GetRootedPath(setting.UpdateRepository, serverDataDirectory);

            setting.PluginDirectory = LantavoNewTools.ReadNonEnumValue(reader, "PluginDirectory", setting.PluginDirectory);
            setting.PluginDirectory = LantavoNewTools.GetRootedPath(setting.PluginDirectory, serverDataDirectory);

            setting.DatabaseDirectory = LantavoNewTools.ReadNonEnumValue(reader, "DatabaseDirectory", setting.DatabaseDirectory);
            setting.DatabaseDirectory = LantavoNewTools.GetRootedPath(setting.DatabaseDirectory, serverDataDirectory);

            setting.ResourceDirectory = LantavoNewTools.ReadNonEnumValue(reader, "ResourceDirectory", setting.ResourceDirectory);
            setting.ResourceDirectory = LantavoNewTools.GetRootedPath(setting.ResourceDirectory, serverDataDirectory);

            setting.GraphicsEngineDebugPath = LantavoNewTools.ReadNonEnumValue(reader, "GraphicsEngineDebugPath", setting.GraphicsEngineDebugPath);
            setting.GraphicsEngineDebugPath = LantavoNewTools.GetRootedPath(setting.GraphicsEngineDebugPath, serverDataDirectory);

            setting.AccountingLogDirectory = LantavoNewTools.ReadNonEnumValue(reader, "AccountingLogDirectory", setting.AccountingLogDirectory);
            setting.AccountingLogDirectory = LantavoNewTools.GetRootedPath(setting.AccountingLogDirectory, serverDataDirectory);

            setting.SystemSettingStatic.PinFormat = LantavoNewTools.ReadNonEnumValue(reader, "PinFormat", setting.SystemSettingStatic.PinFormat);
            setting.LocalFileTransmissionMode = LantavoNewTools.ReadEnumValue(reader, "LocalFileTransmissionMode", setting.LocalFileTransmissionMode);
            setting.WebserverPort = LantavoNewTools.ReadNonEnumValue(reader, "WebServerPort", setting.WebserverPort);
            setting.JobManagerPollingInterval = LantavoNewTools.ReadNonEnumValue(reader, "JobManagerPollingInterval", setting.JobManagerPollingInterval);
            setting.NumberOfGffThreads = LantavoNewTools.ReadNonEnumValue(reader, "NumberOfGffThreads", setting.NumberOfGffThreads);
            // Any value below 1, such as 0 or a negative number, means auto-detection. On an
            // 8-processor machine this gives 8 threads.
            if (setting.NumberOfGffThreads < 1)
            {
                setting.NumberOfGffThreads = Environment.ProcessorCount;
                LantavoTracer.TraceInfo("Auto detected number of Gff threads. Using {0} threads.", setting.NumberOfGffThreads);
            }
            setting.UploadPackageSize = LantavoNewTools.ReadNonEnumValue(reader, "UploadPackageSize", setting.UploadPackageSize);
            setting.WebContent = LantavoNewTools.ReadNonEnumValue(reader, "WebContent", setting.WebContent);

            setting.ClickOncePrintProFolderName = LantavoNewTools.ReadNonEnumValue(reader, "ClickOncePrintProFolderName", setting.ClickOncePrintProFolderName);
            setting.ClickOncePrintProApplicationName = LantavoNewTools.ReadNonEnumValue(reader, "ClickOncePrintProApplicationName", setting.ClickOncePrintProApplicationName);
            setting.ClickOnceTrackFolderName = LantavoNewTools.ReadNonEnumValue(reader, "ClickOnceTrackFolderName", setting.ClickOnceTrackFolderName);
            setting.ClickOnceTrackApplicationName = LantavoNewTools.ReadNonEnumValue(reader, "ClickOnceTrackApplicationName", setting.ClickOnceTrackApplicationName);
            setting.ClickOnceStatusFolderName = LantavoNewTools.ReadNonEnumValue(reader, "ClickOnceStatusFolderName", setting.ClickOnceStatusFolderName);
            setting.ClickOnceStatusApplicationName = LantavoNewTools.ReadNonEnumValue(reader, "ClickOnceStatusApplicationName", setting.ClickOnceStatusApplicationName);
            setting.ClickOnceImageProFolderName = LantavoNewTools.ReadNonEnumValue(reader, "ClickOnceImageProFolderName", setting.ClickOnceImageProFolderName);
            setting.ClickOnceImageProApplicationName = LantavoNewTools.ReadNonEnumValue(reader, "ClickOnceImageProApplicationName", setting.ClickOnceImageProApplicationName);

            setting.AutoDetectionFallback = LantavoNewTools.ReadNonEnumValue(reader, "AutoDetectionFallback", setting.AutoDetectionFallback);

            setting.MailboxDirectory = LantavoNewTools.ReadNonEnumValue(reader, "MailboxDirectory", setting.MailboxDirectory);
            setting.MailboxDirectory = LantavoNewTools.GetRootedPath(setting.MailboxDirectory, serverDataDirectory);

            setting.CertificateThumbprint = LantavoNewTools.ReadNonEnumValue(reader, "CertificateThumbprint", setting.CertificateThumbprint);
            setting.MailboxAuthenticationTimer = LantavoNewTools.ReadNonEnumValue(reader,"MailboxAuthenticationTimer", setting.MailboxAuthenticationTimer);
            setting.MaximumTextRenderSize = LantavoNewTools.ReadNonEnumValue(reader, "MaximumTextRenderSize", setting.MaximumTextRenderSize);
            setting.UseCheckGamutEx = LantavoNewTools.ReadNonEnumValue(reader, "UseCheckGamutEx", setting.UseCheckGamutEx);
            setting.UseGsFontMapFile = LantavoNewTools.ReadNonEnumValue(reader, "UseGsFontMapFile", setting.UseGsFontMapFile);

            setting.SystemSettingStatic.SetSecurePrintingModeToRequireUserForUnauthenticatedUser = LantavoNewTools.ReadNonEnumValue(reader, "SetSecurePrintingModeToRequireUserForUnauthenticatedUser", setting.SystemSettingStatic.SetSecurePrintingModeToRequireUserForUnauthenticatedUser);
            // This key name is built with nameof, so renaming the property would also change the
            // app.config key it reads.
            setting.SystemSettingStatic.IdScope = LantavoNewTools.ReadNonEnumValue(reader, nameof(setting.SystemSettingStatic.IdScope), setting.SystemSettingStatic.IdScope);

            LantavoTracer.TraceInfo("Read static values from app.config.");
        }

        private static void ReadDynamicValuesFromAppSettings(LantavoServerSetting setting)
        {
            AppSettingsReader reader = new AppSettingsReader();
            // These three dynamic values are the ones ServerSettingDynamic_PropertyChanged
            // expects. Values read here can later be replaced by the saved dynamic setting file.
            setting.ServerSettingDynamic.KeyCode = LantavoNewTools.ReadNonEnumValue(reader, "KeyCode", setting.ServerSettingDynamic.KeyCode);
            setting.ServerSettingDynamic.IsJobManagerPaused = LantavoNewTools.ReadNonEnumValue(reader, "IsJobManagerPaused", setting.ServerSettingDynamic.IsJobManagerPaused);
            setting.ServerSettingDynamic.CleanPendingQueueAtStartup = LantavoNewTools.ReadNonEnumValue(reader, "CleanPendingQueueAtStartup", setting.ServerSettingDynamic.CleanPendingQueueAtStartup);

            LantavoSystemSetting systemSetting = setting.SystemSetting;
            systemSetting.UseTransportSecurity = LantavoNewTools.ReadNonEnumValue(reader, "UseTransportSecurity", systemSetting.UseTransportSecurity);

            ReadFileFormatSettingFromAppSettings(reader, systemSetting.FileFormatSetting);
            ReadWorkflowSettingFromAppSettings(reader, systemSetting.WorkflowSetting);
            ReadHostPrinterSettingFromAppSettings(reader, systemSetting.HostPrinterSetting);
            ReadScannerSettingFromAppSettings(reader, systemSetting.ScannerSetting);
            ReadHistoryQueueSettingsFromAppSettings(reader, systemSetting.HistoryQueueSetting);
            ReadPowerSaveSettingFromAppSettings(reader, systemSetting.PowerSaveSetting);

            systemSetting.DealerInfoSetting.Name = LantavoNewTools.ReadNonEnumValue(reader, "DealerName", systemSetting.DealerInfoSetting.Name);
            LantavoTracer.TraceInfo("Read dynamic values from app.config");
        }

        private static void ReadPowerSaveSettingFromAppSettings(AppSettingsReader reader, LantavoPowerSaveSetting powerSaveSetting)
        {
            powerSaveSetting.PowerSaveTimerTypes = LantavoNewTools.ReadEnumValue(reader, "PowerSaveTimerTypes", powerSaveSetting.PowerSaveTimerTypes);
            powerSaveSetting.PowerSaveColdSleepIdleTimerSuspendStateEnabled = LantavoNewTools.ReadNonEnumValue(reader, "PowerSaveColdSleepIdleTimerSuspendStateEnabled", powerSaveSetting.PowerSaveColdSleepIdleTimerSuspendStateEnabled);

            // Reads one idle time per power state, using the state's static key in the key name.
            // Only states already present in the dictionary are read.
            foreach (LantavoPrinterPowerState powerState in powerSaveSetting.PowerSaveIdleEvents.Keys)
            {
                LantavoIdleTimeEntry idleTimeEntry = powerSaveSetting.PowerSaveIdleEvents[powerState];
                idleTimeEntry.IdleTimeString = LantavoNewTools.ReadNonEnumValue(reader, "PowerSaveIdleEvent_IdleTime_" + LantavoPowerSaveSetting.GetStaticKey(powerState), idleTimeEntry.IdleTimeString);
            }

            LantavoPowerSaveUpDownSetting upDownPowerSaveSettings = powerSaveSetting.PowerSaveUpDownSetting;
            upDownPowerSaveSettings.UseMondayForAllDaysOfWeek = LantavoNewTools.ReadNonEnumValue(reader, "PowerSaveUseMondayForAllDaysOfWeek", upDownPowerSaveSettings.UseMondayForAllDaysOfWeek);
            // Each weekday already in the dictionary gets three keys, for active, power up and
            // power down, built from that day's static key.
            foreach (DayOfWeek dayOfWeek in upDownPowerSaveSettings.PowerSaveUpDownEvents.Keys)
            {
                LantavoPowerUpDownEntry powerUpDownEntry = upDownPowerSaveSettings.PowerSaveUpDownEvents[dayOfWeek];
                powerUpDownEntry.Active = LantavoNewTools.ReadNonEnumValue(reader, "PowerSaveUpDownEvents_Active_" + LantavoPowerSaveSetting.GetStaticKey(dayOfWeek), powerUpDownEntry.Active);
                powerUpDownEntry.PowerUpString = LantavoNewTools.ReadNonEnumValue(reader, "PowerSaveUpDownEvents_PowerUp_" + LantavoPowerSaveSetting.GetStaticKey(dayOfWeek), powerUpDownEntry.PowerUpString);
                powerUpDownEntry.PowerDownString = LantavoNewTools.ReadNonEnumValue(reader, "PowerSaveUpDownEvents_PowerDown_" + LantavoPowerSaveSetting.GetStaticKey(dayOfWeek), powerUpDownEntry.PowerDownString);
            }
        }

        private static void ReadHistoryQueueSettingsFromAppSettings(AppSettingsReader reader, LantavoHistoryQueueSetting historyQueueSetting)
        {
            // Fills the history and stored queue limits and their switches from separate keys.
            historyQueueSetting.QueueSize = LantavoNewTools.ReadNonEnumValue(reader, "HistoryQueueSize", historyQueueSetting.QueueSize);
            historyQueueSetting.MaxQueueSize = LantavoNewTools.ReadNonEnumValue(reader, "HistoryMaxQueueSize", historyQueueSetting.MaxQueueSize);
            historyQueueSetting.MaximumNumberOfJobs = LantavoNewTools.ReadNonEnumValue(reader, "HistoryQueueMaximumNumberOfJobs", historyQueueSetting.MaximumNumberOfJobs);
            historyQueueSetting.PurgeByJobCountEnabled = LantavoNewTools.ReadNonEnumValue(reader, "HistoryPurgeByJobCountEnabled", historyQueueSetting.PurgeByJobCountEnabled);
            historyQueueSetting.SecureFileShredding = LantavoNewTools.ReadNonEnumValue(reader, "SecureFileShredding", historyQueueSetting.SecureFileShredding);

            historyQueueSetting.StoredQueueSize = LantavoNewTools.ReadNonEnumValue(reader, "StoredQueueSize", historyQueueSetting.StoredQueueSize);
            historyQueueSetting.MaximumNumberOfStoredJobs = LantavoNewTools.ReadNonEnumValue(reader, "StoredQueueMaximumNumberOfJobs", historyQueueSetting.MaximumNumberOfStoredJobs);
            historyQueueSetting.StoredJobsQuotaByCountEnabled = LantavoNewTools.ReadNonEnumValue(reader, "StoredJobsQuotaByCountEnabled", historyQueueSetting.StoredJobsQuotaByCountEnabled);
            historyQueueSetting.SecureFileShredding = LantavoNewTools.ReadNonEnumValue(reader, "SecureFileShredding", historyQueueSetting.SecureFileShredding);
        }

        private static void ReadScannerSettingFromAppSettings(AppSettingsReader reader, LantavoSystemScannerSetting scannerSetting)
        {
            scannerSetting.StartButtonEnabled = LantavoNewTools.ReadNonEnumValue(reader, "StartButtonEnabled", scannerSetting.StartButtonEnabled);
            scannerSetting.ScanSpeed = LantavoNewTools.ReadEnumValue(reader, "ScanSpeed", scannerSetting.ScanSpeed);
            scannerSetting.CurrentScannerId = LantavoNewTools.ReadNonEnumValue(reader, "CurrentScannerId", scannerSetting.CurrentScannerId);
        }

        private static void ReadHostPrinterSettingFromAppSettings(AppSettingsReader reader, LantavoHostPrinterSetting hostPrinterSetting)
        {
            hostPrinterSetting.MasterLeadCopy = LantavoNewTools.ReadNonEnumValue(reader, "MasterLeadCopy", hostPrinterSetting.MasterLeadCopy);
            hostPrinterSetting.MasterTrailCopy = LantavoNewTools.ReadNonEnumValue(reader, "MasterTrailCopy", hostPrinterSetting.MasterTrailCopy);
            hostPrinterSetting.MasterLeadPrint = LantavoNewTools.ReadNonEnumValue(reader, "MasterLeadPrint", hostPrinterSetting.MasterLeadPrint);
            hostPrinterSetting.MasterTrailPrint = LantavoNewTools.ReadNonEnumValue(reader, "MasterTrailPrint", hostPrinterSetting.MasterTrailPrint);
            hostPrinterSetting.MaximumImageLength = LantavoNewTools.ReadNonEnumValue(reader, "MaximumImageLength", hostPrinterSetting.MaximumImageLength);
            hostPrinterSetting.MaximumImageLengthBehavior = LantavoNewTools.ReadEnumValue(reader, "MaximumImageLengthBehavior", hostPrinterSetting.MaximumImageLengthBehavior);
            hostPrinterSetting.QueueingMode = LantavoNewTools.ReadEnumValue(reader, "HostPrinterQueueingMode", hostPrinterSetting.QueueingMode);
            hostPrinterSetting.MediaSizeMode = LantavoNewTools.ReadEnumValue(reader, "HostPrinterMediaSizeMode", hostPrinterSetting.MediaSizeMode);
        }

        private static void ReadWorkflowSettingFromAppSettings(AppSettingsReader reader, LantavoWorkflowSetting workflowSetting)
        {
            // The config value is in seconds and may have a fraction. For example, 2.5 gives a
            // delay of 2.5 seconds. The current delay in seconds is the fallback.
            workflowSetting.DelayBetweenSets = TimeSpan.FromSeconds(LantavoNewTools.ReadNonEnumValue(reader, "DelayBetweenSets", workflowSetting.DelayBetweenSets.TotalSeconds));
            workflowSetting.PrintJobSeparatorFields = LantavoNewTools.ReadEnumValue(reader, "PrintJobSeparatorFields", workflowSetting.PrintJobSeparatorFields);
            workflowSetting.PrintSetSeparatorFields = LantavoNewTools.ReadEnumValue(reader, "PrintSetSeparatorFields", workflowSetting.PrintSetSeparatorFields);
            workflowSetting.RollWidthTolerance = LantavoNewTools.ReadNonEnumValue(reader, "RollWidthTolerance", workflowSetting.RollWidthTolerance);
            workflowSetting.SeparatorSheetHeight = LantavoNewTools.ReadNonEnumValue(reader, "SeparatorSheetHeight", workflowSetting.SeparatorSheetHeight);
            workflowSetting.SeparatorSheetHeightMode = LantavoNewTools.ReadEnumValue(reader, "SeparatorSheetHeightMode", workflowSetting.SeparatorSheetHeightMode);
        }

        private static void ReadFileFormatSettingFromAppSettings(AppSettingsReader reader, LantavoFileFormatSetting fileFormatSetting)
        {
            // Null as the fallback marks a missing key, and then the list is left untouched. A
            // value such as "pdf;tif,jpg" is split on commas and semicolons into three entries,
            // normalized, and replaces the current collection.
            string excludedExtensionsAsString = LantavoNewTools.ReadNonEnumValue(reader, "ExcludedFileExtensions", (string)null);

            if (excludedExtensionsAsString != null)
            {
                string[] excludedExtensions = LantavoFileFormatSetting.NormalizeStrings(excludedExtensionsAsString.Split(',', ';'));
                LantavoNewToolsPortable.ReplaceCollection(fileFormatSetting.ExcludedFileExtensions, excludedExtensions, true);
            }

            fileFormatSetting.HpglMinimumLineWidth = LantavoNewTools.ReadNonEnumValue(reader, "HpglMinimumLineWidth", fileFormatSetting.HpglMinimumLineWidth);
            fileFormatSetting.HpglMinimumGrayscale = LantavoNewTools.ReadNonEnumValue(reader, "HpglMinimumGrayscale", fileFormatSetting.HpglMinimumGrayscale);
            fileFormatSetting.HpglMinimumDitheredLineWidth = LantavoNewTools.ReadNonEnumValue(reader, "HpglMinimumDitheredLineWidth", fileFormatSetting.HpglMinimumDitheredLineWidth);
            fileFormatSetting.PostscriptMinimumFeatureSize = LantavoNewTools.ReadNonEnumValue(reader, "PostscriptMinimumFeatureSize", fileFormatSetting.PostscriptMinimumFeatureSize);
            fileFormatSetting.PostscriptMinimumLineWidth = LantavoNewTools.ReadNonEnumValue(reader, "PostscriptMinimumLineWidth", fileFormatSetting.PostscriptMinimumLineWidth);
            fileFormatSetting.PostscriptMonochromeDitherMode = LantavoNewTools.ReadEnumValue(reader, "PostscriptMonochromeDitherMode", fileFormatSetting.PostscriptMonochromeDitherMode);
            fileFormatSetting.CalcompStepsPerInch = LantavoNewTools.ReadNonEnumValue(reader, "CalcompStepsPerInch", fileFormatSetting.CalcompStepsPerInch);
            fileFormatSetting.DetectColor = LantavoNewTools.ReadNonEnumValue(reader, "DetectColor", fileFormatSetting.DetectColor);
            fileFormatSetting.EnableFontFallbackOverwrite = LantavoNewTools.ReadNonEnumValue(reader, "EnableFontFallbackOverwrite", fileFormatSetting.EnableFontFallbackOverwrite);
            fileFormatSetting.FallbackFont = LantavoNewTools.ReadNonEnumValue(reader, "FallbackFont", fileFormatSetting.FallbackFont);
        }

        private static LantavoPixelSize DefaultPixelSize(LantavoStandardPreviewSize standardPreviewSize)
        {
            // Fixed pixel sizes for the three known preview sizes. Any other value returns null.
            switch (standardPreviewSize)
            {
                case LantavoStandardPreviewSize.Small:
                    return new LantavoPixelSize(128, 96);
                case LantavoStandardPreviewSize.Medium:
                    return new LantavoPixelSize(400, 300);
                case LantavoStandardPreviewSize.Large:
                    return new LantavoPixelSize(1024, 768);
            }
            return null;
        }

        private void ServerSettingDynamic_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Every property change is saved. The three known names are saved silently, and
                // any other name is saved with a warning. Exceptions are traced and kept inside
                // the handler so they do not reach whoever raised the event.
                switch (e.PropertyName)
                {
                    case nameof(LantavoServerSettingDynamic.KeyCode):
                    case nameof(LantavoServerSettingDynamic.IsJobManagerPaused):
                    case nameof(LantavoServerSettingDynamic.CleanPendingQueueAtStartup):
                        SaveServerSettingDynamic(_serverSetting.ServerSettingDynamic);
                        break;
                    default:
                        LantavoTracer.TraceWarning("Saving server setting for unexpected changed property {0}.", e.PropertyName);
                        SaveServerSettingDynamic(_serverSetting.ServerSettingDynamic);
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void TouchClientSetting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Only a DefaultLanguage change on a LantavoTouchClientSetting sender updates
                // CurrentCulture. All other changes are ignored here.
                if (e.PropertyName == "DefaultLanguage")
                {
                    LantavoTouchClientSetting setting = sender as LantavoTouchClientSetting;
                    if (setting != null)
                    {
                        SetCurrentCulture(setting);
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobStorage_DatabaseTasksQueueCountChanged(object sender, EventArgs e)
        {
            // Only tells clients that the count changed. They read the new value through
            // DatabaseTasksQueueCount.
            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.DatabaseTasksQueueCount);
        }

        #region IDisposable Members

        private void Dispose(bool disposing)
        {
            // Runs once: later calls do nothing. It detaches the dynamic setting handler if
            // ServerSetting was loaded, then marks the instance disposed, so public methods throw
            // ObjectDisposedException after that.
            if (!_disposed)
            {
                if (disposing)
                {
                    try
                    {
                        if (_serverSetting != null)
                        {
                            _serverSetting.ServerSettingDynamic.PropertyChanged -= ServerSettingDynamic_PropertyChanged;
                        }
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                    }
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            // There is no finalizer in this class. SuppressFinalize follows the usual Dispose
            // pattern.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members


        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            try
            {
                // After Dispose, RefreshNetworkSetting throws ObjectDisposedException, which this
                // handler traces so the event source never sees it.
                RefreshNetworkSetting();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            try
            {
                // Same refresh and exception handling as the availability handler, triggered by
                // address changes.
                RefreshNetworkSetting();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
    }
}
