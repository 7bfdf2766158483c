namespace De.Lantavo.Common
{
    using System;

    /// <summary>
    /// The kinds of clients that log on to the server; also names the creator of a job. A client
    /// carries one bit, the groups below combine them.
    /// </summary>
    [Flags]
    public enum LantavoClientTypes : long
    {
        /// <summary>No client.</summary>
        None = 0,
        /// <summary>Monitor run by a user.</summary>
        MonitorUser = 1L << 0,
        /// <summary>Monitor of the server on the controller.</summary>
        MonitorServer = 1L << 1,
        /// <summary>Job manager client.</summary>
        JobManager = 1L << 2,
        /// <summary>Client that watches the server.</summary>
        Watcher = 1L << 3,
        /// <summary>Print service that drives the printers.</summary>
        PrintService = 1L << 4,
        /// <summary>Print service running inside the server process.</summary>
        PrintServiceInServerProcess = 1L << 5,
        /// <summary>Print worker.</summary>
        PrintWorker = 1L << 6,
        /// <summary>Scan service that drives the scanners.</summary>
        ScanService = 1L << 7,
        /// <summary>Touch client on the device.</summary>
        TouchClient = 1L << 8,
        /// <summary>Touch client used by a guest.</summary>
        TouchGuestClient = 1L << 9,
        /// <summary>Windows printer driver.</summary>
        WindowsDriver = 1L << 10,
        /// <summary>HDI printer driver.</summary>
        HdiDriver = 1L << 11,
        /// <summary>Smart printing.</summary>
        SmartPrinting = 1L << 12,
        /// <summary>Hot folder.</summary>
        HotFolder = 1L << 13,
        /// <summary>Graphics client.</summary>
        GraphicsClient = 1L << 14,
        /// <summary>CAD/TSC guest client.</summary>
        CadTscGuestClient = 1L << 15,
        /// <summary>Image client.</summary>
        ImageClient = 1L << 16,
        /// <summary>PrintPro .NET.</summary>
        DorrelorPrintProNet = 1L << 17,
        /// <summary>PrintPro.</summary>
        DorrelorPrintProCommon = 1L << 18,
        /// <summary>Web client.</summary>
        WebClient = 1L << 19,
        /// <summary>Web to print.</summary>
        WebToPrint = 1L << 20,
        /// <summary>Web API.</summary>
        WebApi = 1L << 21,
        /// <summary>Web access (SDK).</summary>
        WebAccess = 1L << 22,
        /// <summary>Update client.</summary>
        UpdateClient = 1L << 23,
        /// <summary>Printer simulator.</summary>
        Simulator = 1L << 24,
        /// <summary>Simple print client.</summary>
        SimplePrintClient = 1L << 25,
        /// <summary>Preview client.</summary>
        PreviewClient = 1L << 26,
        /// <summary>Import of page document files to the server.</summary>
        PagedocumentFileWriterImportToServer = 1L << 27,
        /// <summary>Offline client.</summary>
        OfflineClient = 1L << 28,
        /// <summary>Mailbox service.</summary>
        MailboxService = 1L << 29,
        /// <summary>Generic guest client.</summary>
        GenericGuestClient = 1L << 30,
        /// <summary>Generic client.</summary>
        GenericClient = 1L << 31,
        /// <summary>Commando guest client.</summary>
        CommandoGuestClient = 1L << 32,
        /// <summary>App command client.</summary>
        AppCommandClient = 1L << 33,
        /// <summary>Administration desktop app.</summary>
        AdministrationDesktopApp = 1L << 34,
        /// <summary>Designer.</summary>
        Designer = 1L << 35,
        /// <summary>Cross informer.</summary>
        CrossInformer = 1L << 36,
        /// <summary>Configuration client.</summary>
        Configuration = 1L << 37,
        /// <summary>The server itself.</summary>
        Server = 1L << 38,
        /// <summary>A client of another vendor's system that may hold several user authentications in one session.</summary>
        ExternalClient = 1L << 39,

        /// <summary>The touch clients.</summary>
        Touch = TouchClient | TouchGuestClient,
        /// <summary>The graphics clients.</summary>
        Graphics = GraphicsClient | CadTscGuestClient,
        /// <summary>The web clients.</summary>
        Web = WebClient | WebToPrint | WebApi | WebAccess,
        /// <summary>Every client.</summary>
        All = (1L << 40) - 1,
        /// <summary>The clients that do not run on the controller.</summary>
        Remote = All & ~(MonitorServer | PrintService | PrintServiceInServerProcess | PrintWorker | ScanService | Touch | UpdateClient | MailboxService | CrossInformer | Server),
        /// <summary>The clients that submit jobs on behalf of an authenticated user.</summary>
        ClientJobInitiator = MonitorUser | JobManager | Touch | WindowsDriver | HdiDriver | SmartPrinting | HotFolder | Graphics | ImageClient
            | DorrelorPrintProNet | DorrelorPrintProCommon | Web | SimplePrintClient | GenericGuestClient | GenericClient | CommandoGuestClient
            | AppCommandClient | Designer,
    }
}
