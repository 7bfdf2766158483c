namespace De.Lantavo.Common.Model
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.Serialization;

    /// <summary>
    /// The system settings of the server; they are saved to the system setting file.
    /// </summary>
    [DataContract]
    public class LantavoSystemSetting : INotifyPropertyChanged
    {
        private bool _useTransportSecurity;
        private bool _clearPgfCacheOnStartup;
        private bool _useDorrelorConnect;
        private string _roleToForceSubmitPaused;
        private LantavoWorkflowSetting _workflowSetting;
        private LantavoFileFormatSetting _fileFormatSetting;
        private LantavoHostPrinterSetting _hostPrinterSetting;
        private LantavoSystemScannerSetting _scannerSetting;
        private LantavoHistoryQueueSetting _historyQueueSetting;
        private LantavoPowerSaveSetting _powerSaveSetting;
        private LantavoDealerInfoSetting _dealerInfoSetting;
        private LantavoSmtpSetting _smtpSetting;
        private LantavoTouchClientSetting _touchClientSetting;
        private LantavoCardReaderSetting _cardReaderSetting;
        private LantavoWpdSetting _wpdSetting;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoSystemSetting"/> class with its defaults.
        /// </summary>
        public LantavoSystemSetting()
        {
            SetDefaults();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets whether the service endpoints use transport security.
        /// </summary>
        [DataMember]
        public bool UseTransportSecurity
        {
            get { return _useTransportSecurity; }
            set { SetValue(ref _useTransportSecurity, value, nameof(UseTransportSecurity)); }
        }

        /// <summary>
        /// Gets or sets whether the PGF cache is cleared when the server starts.
        /// </summary>
        [DataMember]
        public bool ClearPgfCacheOnStartup
        {
            get { return _clearPgfCacheOnStartup; }
            set { SetValue(ref _clearPgfCacheOnStartup, value, nameof(ClearPgfCacheOnStartup)); }
        }

        /// <summary>
        /// Gets or sets whether the cloud connector is used.
        /// </summary>
        [DataMember]
        public bool UseDorrelorConnect
        {
            get { return _useDorrelorConnect; }
            set { SetValue(ref _useDorrelorConnect, value, nameof(UseDorrelorConnect)); }
        }

        /// <summary>
        /// Gets or sets the role whose users always submit paused.
        /// </summary>
        [DataMember]
        public string RoleToForceSubmitPaused
        {
            get { return _roleToForceSubmitPaused; }
            set { SetValue(ref _roleToForceSubmitPaused, value, nameof(RoleToForceSubmitPaused)); }
        }

        /// <summary>
        /// Gets or sets the settings of the print workflow.
        /// </summary>
        [DataMember]
        public LantavoWorkflowSetting WorkflowSetting
        {
            get { return _workflowSetting; }
            set { _workflowSetting = value; }
        }

        /// <summary>
        /// Gets or sets the settings of the file formats.
        /// </summary>
        [DataMember]
        public LantavoFileFormatSetting FileFormatSetting
        {
            get { return _fileFormatSetting; }
            set { _fileFormatSetting = value; }
        }

        /// <summary>
        /// Gets or sets the settings of the host printer.
        /// </summary>
        [DataMember]
        public LantavoHostPrinterSetting HostPrinterSetting
        {
            get { return _hostPrinterSetting; }
            set { _hostPrinterSetting = value; }
        }

        /// <summary>
        /// Gets or sets the settings of the scanner.
        /// </summary>
        [DataMember]
        public LantavoSystemScannerSetting ScannerSetting
        {
            get { return _scannerSetting; }
            set { _scannerSetting = value; }
        }

        /// <summary>
        /// Gets or sets the quotas of the job queues.
        /// </summary>
        [DataMember]
        public LantavoHistoryQueueSetting HistoryQueueSetting
        {
            get { return _historyQueueSetting; }
            set { _historyQueueSetting = value; }
        }

        /// <summary>
        /// Gets or sets the power save settings.
        /// </summary>
        [DataMember]
        public LantavoPowerSaveSetting PowerSaveSetting
        {
            get { return _powerSaveSetting; }
            set { _powerSaveSetting = value; }
        }

        /// <summary>
        /// Gets or sets the dealer information.
        /// </summary>
        [DataMember]
        public LantavoDealerInfoSetting DealerInfoSetting
        {
            get { return _dealerInfoSetting; }
            set { _dealerInfoSetting = value; }
        }

        /// <summary>
        /// Gets or sets the mail server notifications are sent through.
        /// </summary>
        [DataMember]
        public LantavoSmtpSetting SmtpSetting
        {
            get { return _smtpSetting; }
            set { _smtpSetting = value; }
        }

        /// <summary>
        /// Gets or sets the settings of the touch client.
        /// </summary>
        [DataMember]
        public LantavoTouchClientSetting TouchClientSetting
        {
            get { return _touchClientSetting; }
            set { _touchClientSetting = value; }
        }

        /// <summary>
        /// Gets or sets the settings of the card reader.
        /// </summary>
        [DataMember]
        public LantavoCardReaderSetting CardReaderSetting
        {
            get { return _cardReaderSetting; }
            set { _cardReaderSetting = value; }
        }

        /// <summary>
        /// Gets or sets the setting of the Windows printer driver path; the server sets it from the licence, so
        /// <see cref="Merge"/> does not take it over.
        /// </summary>
        [DataMember]
        public LantavoWpdSetting WpdSetting
        {
            get { return _wpdSetting; }
            set { _wpdSetting = value; }
        }

        /// <summary>
        /// Takes over the values of the given setting (the nested settings are merged, the file format setting is taken over whole).
        /// </summary>
        /// <param name="setting">The setting to take the values from; null changes nothing.</param>
        public void Merge(LantavoSystemSetting setting)
        {
            if (setting == null)
            {
                return;
            }

            UseTransportSecurity = setting.UseTransportSecurity;
            ClearPgfCacheOnStartup = setting.ClearPgfCacheOnStartup;
            UseDorrelorConnect = setting.UseDorrelorConnect;
            RoleToForceSubmitPaused = setting.RoleToForceSubmitPaused;
            WorkflowSetting.Merge(setting.WorkflowSetting);
            FileFormatSetting = setting.FileFormatSetting ?? FileFormatSetting;
            HostPrinterSetting.Merge(setting.HostPrinterSetting);
            ScannerSetting.Merge(setting.ScannerSetting);
            HistoryQueueSetting.Merge(setting.HistoryQueueSetting);
            PowerSaveSetting.Merge(setting.PowerSaveSetting);
            DealerInfoSetting.Merge(setting.DealerInfoSetting);
            SmtpSetting = setting.SmtpSetting ?? SmtpSetting;
            TouchClientSetting.Merge(setting.TouchClientSetting);
            CardReaderSetting.Merge(setting.CardReaderSetting, LantavoCardReaderSettingMergeMode.Simple);
        }

        /// <summary>
        /// Gives a copy of this setting that shares no object with it.
        /// </summary>
        public LantavoSystemSetting DeepClone()
        {
            var serializer = new DataContractSerializer(typeof(LantavoSystemSetting));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, this);
                stream.Position = 0;
                return (LantavoSystemSetting)serializer.ReadObject(stream);
            }
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            _useTransportSecurity = false;
            _clearPgfCacheOnStartup = false;
            _useDorrelorConnect = false;
            _roleToForceSubmitPaused = null;
            _workflowSetting = new LantavoWorkflowSetting();
            _fileFormatSetting = new LantavoFileFormatSetting();
            _hostPrinterSetting = new LantavoHostPrinterSetting();
            _scannerSetting = new LantavoSystemScannerSetting();
            _historyQueueSetting = new LantavoHistoryQueueSetting();
            _powerSaveSetting = new LantavoPowerSaveSetting();
            _dealerInfoSetting = new LantavoDealerInfoSetting();
            _smtpSetting = new LantavoSmtpSetting();
            _touchClientSetting = new LantavoTouchClientSetting();
            _cardReaderSetting = new LantavoCardReaderSetting();
            _wpdSetting = new LantavoWpdSetting();
        }

        private void SetValue<T>(ref T field, T value, string propertyName)
        {
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
