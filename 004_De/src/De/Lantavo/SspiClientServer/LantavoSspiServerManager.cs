namespace De.Lantavo.SspiClientServer
{
    using System;
    using System.Collections.Concurrent;

    /// <summary>
    /// Keeps the server sides of the SSPI handshakes that are under way, by their id.
    /// </summary>
    public class LantavoSspiServerManager : IDisposable
    {
        private readonly ConcurrentDictionary<Guid, LantavoSspiServer> _servers = new ConcurrentDictionary<Guid, LantavoSspiServer>();

        /// <summary>
        /// Creates the server side of a new handshake.
        /// </summary>
        public LantavoSspiServer CreateServer()
        {
            var server = new LantavoSspiServer();
            _servers[server.Identifier] = server;
            return server;
        }

        /// <summary>
        /// Returns the server side of the handshake with the given id, or null if there is none.
        /// </summary>
        public LantavoSspiServer TryGetServer(Guid identifier)
        {
            return _servers.TryGetValue(identifier, out var server) ? server : null;
        }

        /// <summary>
        /// Ends a handshake and releases its server side.
        /// </summary>
        public void DisposeServer(LantavoSspiServer server)
        {
            if (server != null && _servers.TryRemove(server.Identifier, out _))
            {
                server.Dispose();
            }
        }

        /// <summary>
        /// Ends every handshake under way.
        /// </summary>
        public void Dispose()
        {
            foreach (var server in _servers.Values)
            {
                DisposeServer(server);
            }
        }
    }
}
