namespace De.Lantavo.Common
{
    using System;

    /// <summary>
    /// The kind of server: the print server on the controller, or an offline server inside a client,
    /// with or without its own printing.
    /// </summary>
    [Flags]
    public enum LantavoServerType
    {
        /// <summary>Online server.</summary>
        Online = 0,
        /// <summary>Offline server (inside a client).</summary>
        Offline = 1,
        /// <summary>The server prints.</summary>
        WithPrint = 2,
        /// <summary>The print server.</summary>
        OnlineWithPrint = Online | WithPrint,
        /// <summary>Offline server without printing.</summary>
        OfflineWithoutPrint = Offline,
        /// <summary>Offline server that prints (to its demo printer).</summary>
        OfflineWithPrint = Offline | WithPrint,
    }
}
