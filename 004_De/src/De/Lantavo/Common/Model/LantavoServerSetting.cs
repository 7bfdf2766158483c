namespace De.Lantavo.Common.Model
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// All settings of the server: the static values of the application configuration (paths, database, ports), the system setting and the dynamic server setting.
    /// </summary>
    [DataContract]
    public class LantavoServerSetting
    {
        private string _dataSource;
        private string _jobDatabaseName;
        private string _accountingDatabaseName;
        private string _filePoolDirectory;
        private string _sheetDirectory;
        private string _previewDirectory;
        private string _jobTicketDebugDirectory;
        private string _jobTicketImportDirectory;
        private string _graphicsEngineDataPath;
        private string _graphicsEngineDebugPath;
        private bool _gffVerboseMode;
        private bool _gffKillIdleGraphicsEngines;
        private string _pdfFontName;
        private string _jobDataDirectory;
        private string _printerDirectory;
        private string _staticPrinterDirectory;
        private string _scannerDirectory;
        private string _staticScannerDirectory;
        private string _updateRepository;
        private string _pluginDirectory;
        private string _databaseDirectory;
        private string _resourceDirectory;
        private string _accountingLogDirectory;
        private string _mailboxDirectory;
        private LantavoLocalFileTransmissionMode _localFileTransmissionMode;
        private int _webserverPort;
        private int _jobManagerPollingInterval;
        private int _numberOfGffThreads;
        private int _uploadPackageSize;
        private string _webContent;
        private string _clickOncePrintProFolderName;
        private string _clickOncePrintProApplicationName;
        private string _clickOnceTrackFolderName;
        private string _clickOnceTrackApplicationName;
        private string _clickOnceStatusFolderName;
        private string _clickOnceStatusApplicationName;
        private string _clickOnceImageProFolderName;
        private string _clickOnceImageProApplicationName;
        private string _autoDetectionFallback;
        private string _certificateThumbprint;
        private int _mailboxAuthenticationTimer;
        private int _maximumTextRenderSize;
        private bool _useCheckGamutEx;
        private bool _useGsFontMapFile;
        private LantavoSystemSettingStatic _systemSettingStatic;
        private LantavoSystemSetting _systemSetting;
        private LantavoServerSettingDynamic _serverSettingDynamic;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoServerSetting"/> class with its defaults.
        /// </summary>
        public LantavoServerSetting()
        {
            SetDefaults();
        }

        /// <summary>
        /// Gets or sets the database server.
        /// </summary>
        [DataMember]
        public string DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }

        /// <summary>
        /// Gets or sets the name of the job database.
        /// </summary>
        [DataMember]
        public string JobDatabaseName
        {
            get { return _jobDatabaseName; }
            set { _jobDatabaseName = value; }
        }

        /// <summary>
        /// Gets or sets the name of the accounting database.
        /// </summary>
        [DataMember]
        public string AccountingDatabaseName
        {
            get { return _accountingDatabaseName; }
            set { _accountingDatabaseName = value; }
        }

        /// <summary>
        /// Gets or sets the directory of the file pool.
        /// </summary>
        [DataMember]
        public string FilePoolDirectory
        {
            get { return _filePoolDirectory; }
            set { _filePoolDirectory = value; }
        }

        /// <summary>
        /// Gets or sets the directory of the sheets.
        /// </summary>
        [DataMember]
        public string SheetDirectory
        {
            get { return _sheetDirectory; }
            set { _sheetDirectory = value; }
        }

        /// <summary>
        /// Gets or sets the directory of the previews.
        /// </summary>
        [DataMember]
        public string PreviewDirectory
        {
            get { return _previewDirectory; }
            set { _previewDirectory = value; }
        }

        /// <summary>
        /// Gets or sets the directory job tickets are written to for debugging; empty writes none.
        /// </summary>
        [DataMember]
        public string JobTicketDebugDirectory
        {
            get { return _jobTicketDebugDirectory; }
            set { _jobTicketDebugDirectory = value; }
        }

        /// <summary>
        /// Gets or sets the directory job tickets are imported from; empty imports none.
        /// </summary>
        [DataMember]
        public string JobTicketImportDirectory
        {
            get { return _jobTicketImportDirectory; }
            set { _jobTicketImportDirectory = value; }
        }

        /// <summary>
        /// Gets or sets the data directory of the graphics engine.
        /// </summary>
        [DataMember]
        public string GraphicsEngineDataPath
        {
            get { return _graphicsEngineDataPath; }
            set { _graphicsEngineDataPath = value; }
        }

        /// <summary>
        /// Gets or sets the debug directory of the graphics engine.
        /// </summary>
        [DataMember]
        public string GraphicsEngineDebugPath
        {
            get { return _graphicsEngineDebugPath; }
            set { _graphicsEngineDebugPath = value; }
        }

        /// <summary>
        /// Gets or sets whether the graphics engine traces verbosely.
        /// </summary>
        [DataMember]
        public bool GffVerboseMode
        {
            get { return _gffVerboseMode; }
            set { _gffVerboseMode = value; }
        }

        /// <summary>
        /// Gets or sets whether idle graphics engine workers are ended.
        /// </summary>
        [DataMember]
        public bool GffKillIdleGraphicsEngines
        {
            get { return _gffKillIdleGraphicsEngines; }
            set { _gffKillIdleGraphicsEngines = value; }
        }

        /// <summary>
        /// Gets or sets the font of PDF output.
        /// </summary>
        [DataMember]
        public string PdfFontName
        {
            get { return _pdfFontName; }
            set { _pdfFontName = value; }
        }

        /// <summary>
        /// Gets or sets the directory of the job data.
        /// </summary>
        [DataMember]
        public string JobDataDirectory
        {
            get { return _jobDataDirectory; }
            set { _jobDataDirectory = value; }
        }

        /// <summary>
        /// Gets or sets the directory of the printers.
        /// </summary>
        [DataMember]
        public string PrinterDirectory
        {
            get { return _printerDirectory; }
            set { _printerDirectory = value; }
        }

        /// <summary>
        /// Gets or sets the directory of the static printer data.
        /// </summary>
        [DataMember]
        public string StaticPrinterDirectory
        {
            get { return _staticPrinterDirectory; }
            set { _staticPrinterDirectory = value; }
        }

        /// <summary>
        /// Gets or sets the directory of the scanners.
        /// </summary>
        [DataMember]
        public string ScannerDirectory
        {
            get { return _scannerDirectory; }
            set { _scannerDirectory = value; }
        }

        /// <summary>
        /// Gets or sets the directory of the static scanner data.
        /// </summary>
        [DataMember]
        public string StaticScannerDirectory
        {
            get { return _staticScannerDirectory; }
            set { _staticScannerDirectory = value; }
        }

        /// <summary>
        /// Gets or sets the directory of the update packages.
        /// </summary>
        [DataMember]
        public string UpdateRepository
        {
            get { return _updateRepository; }
            set { _updateRepository = value; }
        }

        /// <summary>
        /// Gets or sets the directory of the plugins.
        /// </summary>
        [DataMember]
        public string PluginDirectory
        {
            get { return _pluginDirectory; }
            set { _pluginDirectory = value; }
        }

        /// <summary>
        /// Gets or sets the directory of the databases and the list files.
        /// </summary>
        [DataMember]
        public string DatabaseDirectory
        {
            get { return _databaseDirectory; }
            set { _databaseDirectory = value; }
        }

        /// <summary>
        /// Gets or sets the directory of the resources.
        /// </summary>
        [DataMember]
        public string ResourceDirectory
        {
            get { return _resourceDirectory; }
            set { _resourceDirectory = value; }
        }

        /// <summary>
        /// Gets or sets the directory of the accounting logs.
        /// </summary>
        [DataMember]
        public string AccountingLogDirectory
        {
            get { return _accountingLogDirectory; }
            set { _accountingLogDirectory = value; }
        }

        /// <summary>
        /// Gets or sets the directory of the local mailbox.
        /// </summary>
        [DataMember]
        public string MailboxDirectory
        {
            get { return _mailboxDirectory; }
            set { _mailboxDirectory = value; }
        }

        /// <summary>
        /// Gets or sets how a client on the server machine hands files to the server.
        /// </summary>
        [DataMember]
        public LantavoLocalFileTransmissionMode LocalFileTransmissionMode
        {
            get { return _localFileTransmissionMode; }
            set { _localFileTransmissionMode = value; }
        }

        /// <summary>
        /// Gets or sets the port of the web server.
        /// </summary>
        [DataMember]
        public int WebserverPort
        {
            get { return _webserverPort; }
            set { _webserverPort = value; }
        }

        /// <summary>
        /// Gets or sets the polling interval of the job managers in milliseconds.
        /// </summary>
        [DataMember]
        public int JobManagerPollingInterval
        {
            get { return _jobManagerPollingInterval; }
            set { _jobManagerPollingInterval = value; }
        }

        /// <summary>
        /// Gets or sets the number of graphics engine threads; 0 or less means one per processor.
        /// </summary>
        [DataMember]
        public int NumberOfGffThreads
        {
            get { return _numberOfGffThreads; }
            set { _numberOfGffThreads = value; }
        }

        /// <summary>
        /// Gets or sets the size of a file transfer package in bytes.
        /// </summary>
        [DataMember]
        public int UploadPackageSize
        {
            get { return _uploadPackageSize; }
            set { _uploadPackageSize = value; }
        }

        /// <summary>
        /// Gets or sets the web content.
        /// </summary>
        [DataMember]
        public string WebContent
        {
            get { return _webContent; }
            set { _webContent = value; }
        }

        /// <summary>
        /// Gets or sets the folder of the PrintPro installation.
        /// </summary>
        [DataMember]
        public string ClickOncePrintProFolderName
        {
            get { return _clickOncePrintProFolderName; }
            set { _clickOncePrintProFolderName = value; }
        }

        /// <summary>
        /// Gets or sets the application of the PrintPro installation.
        /// </summary>
        [DataMember]
        public string ClickOncePrintProApplicationName
        {
            get { return _clickOncePrintProApplicationName; }
            set { _clickOncePrintProApplicationName = value; }
        }

        /// <summary>
        /// Gets or sets the folder of the track client installation.
        /// </summary>
        [DataMember]
        public string ClickOnceTrackFolderName
        {
            get { return _clickOnceTrackFolderName; }
            set { _clickOnceTrackFolderName = value; }
        }

        /// <summary>
        /// Gets or sets the application of the track client installation.
        /// </summary>
        [DataMember]
        public string ClickOnceTrackApplicationName
        {
            get { return _clickOnceTrackApplicationName; }
            set { _clickOnceTrackApplicationName = value; }
        }

        /// <summary>
        /// Gets or sets the folder of the status client installation.
        /// </summary>
        [DataMember]
        public string ClickOnceStatusFolderName
        {
            get { return _clickOnceStatusFolderName; }
            set { _clickOnceStatusFolderName = value; }
        }

        /// <summary>
        /// Gets or sets the application of the status client installation.
        /// </summary>
        [DataMember]
        public string ClickOnceStatusApplicationName
        {
            get { return _clickOnceStatusApplicationName; }
            set { _clickOnceStatusApplicationName = value; }
        }

        /// <summary>
        /// Gets or sets the folder of the ImagePro installation.
        /// </summary>
        [DataMember]
        public string ClickOnceImageProFolderName
        {
            get { return _clickOnceImageProFolderName; }
            set { _clickOnceImageProFolderName = value; }
        }

        /// <summary>
        /// Gets or sets the application of the ImagePro installation.
        /// </summary>
        [DataMember]
        public string ClickOnceImageProApplicationName
        {
            get { return _clickOnceImageProApplicationName; }
            set { _clickOnceImageProApplicationName = value; }
        }

        /// <summary>
        /// Gets or sets the printer taken when none is detected.
        /// </summary>
        [DataMember]
        public string AutoDetectionFallback
        {
            get { return _autoDetectionFallback; }
            set { _autoDetectionFallback = value; }
        }

        /// <summary>
        /// Gets or sets the thumbprint of the certificate of the service.
        /// </summary>
        [DataMember]
        public string CertificateThumbprint
        {
            get { return _certificateThumbprint; }
            set { _certificateThumbprint = value; }
        }

        /// <summary>
        /// Gets or sets how long a mailbox authentication may take in milliseconds.
        /// </summary>
        [DataMember]
        public int MailboxAuthenticationTimer
        {
            get { return _mailboxAuthenticationTimer; }
            set { _mailboxAuthenticationTimer = value; }
        }

        /// <summary>
        /// Gets or sets the largest text size the graphics engine renders.
        /// </summary>
        [DataMember]
        public int MaximumTextRenderSize
        {
            get { return _maximumTextRenderSize; }
            set { _maximumTextRenderSize = value; }
        }

        /// <summary>
        /// Gets or sets whether the extended gamut check is used.
        /// </summary>
        [DataMember]
        public bool UseCheckGamutEx
        {
            get { return _useCheckGamutEx; }
            set { _useCheckGamutEx = value; }
        }

        /// <summary>
        /// Gets or sets whether the font map file of the PostScript interpreter is used.
        /// </summary>
        [DataMember]
        public bool UseGsFontMapFile
        {
            get { return _useGsFontMapFile; }
            set { _useGsFontMapFile = value; }
        }

        /// <summary>
        /// Gets or sets the static part of the system setting.
        /// </summary>
        [DataMember]
        public LantavoSystemSettingStatic SystemSettingStatic
        {
            get { return _systemSettingStatic; }
            set { _systemSettingStatic = value; }
        }

        /// <summary>
        /// Gets or sets the system setting.
        /// </summary>
        [DataMember]
        public LantavoSystemSetting SystemSetting
        {
            get { return _systemSetting; }
            set { _systemSetting = value; }
        }

        /// <summary>
        /// Gets or sets the dynamic part of the server setting.
        /// </summary>
        [DataMember]
        public LantavoServerSettingDynamic ServerSettingDynamic
        {
            get { return _serverSettingDynamic; }
            set { _serverSettingDynamic = value; }
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            _dataSource = null;
            _jobDatabaseName = null;
            _accountingDatabaseName = null;
            _filePoolDirectory = "FilePool";
            _sheetDirectory = "Sheets";
            _previewDirectory = "Previews";
            _jobTicketDebugDirectory = null;
            _jobTicketImportDirectory = null;
            _graphicsEngineDataPath = "GraphicsEngine";
            _graphicsEngineDebugPath = null;
            _gffVerboseMode = false;
            _gffKillIdleGraphicsEngines = false;
            _pdfFontName = null;
            _jobDataDirectory = "JobData";
            _printerDirectory = "Printer";
            _staticPrinterDirectory = "StaticPrinter";
            _scannerDirectory = "Scanner";
            _staticScannerDirectory = "StaticScanner";
            _updateRepository = "Update";
            _pluginDirectory = "Plugin";
            _databaseDirectory = "Database";
            _resourceDirectory = "Resource";
            _accountingLogDirectory = "AccountingLog";
            _mailboxDirectory = "Mailbox";
            _localFileTransmissionMode = LantavoLocalFileTransmissionMode.Transfer;
            _webserverPort = 80;
            _jobManagerPollingInterval = 30000;
            _numberOfGffThreads = 0;
            _uploadPackageSize = 65536;
            _webContent = null;
            _clickOncePrintProFolderName = null;
            _clickOncePrintProApplicationName = null;
            _clickOnceTrackFolderName = null;
            _clickOnceTrackApplicationName = null;
            _clickOnceStatusFolderName = null;
            _clickOnceStatusApplicationName = null;
            _clickOnceImageProFolderName = null;
            _clickOnceImageProApplicationName = null;
            _autoDetectionFallback = null;
            _certificateThumbprint = null;
            _mailboxAuthenticationTimer = 0;
            _maximumTextRenderSize = 0;
            _useCheckGamutEx = false;
            _useGsFontMapFile = false;
            _systemSettingStatic = new LantavoSystemSettingStatic();
            _systemSetting = new LantavoSystemSetting();
            _serverSettingDynamic = new LantavoServerSettingDynamic();
        }
    }
}
