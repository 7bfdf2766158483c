namespace De.Lantavo.SspiClientServer
{
    using System;
    using System.Security.Principal;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// The server side of one SSPI authentication handshake (Windows integrated authentication).
    /// SSPI is a service of Windows: on any other platform no security context can be established,
    /// so the first request of a handshake faults it, which the server handles as a failed handshake.
    /// </summary>
    public class LantavoSspiServer : IDisposable
    {
        internal LantavoSspiServer()
        {
            Identifier = Guid.NewGuid();
            RenewContext();
        }

        /// <summary>
        /// The id the client sends with each later round of the handshake.
        /// </summary>
        public Guid Identifier { get; }

        /// <summary>
        /// The state of the handshake.
        /// </summary>
        public LantavoAuthenticationHandshakeState AuthenticationHandshakeState { get; private set; }

        /// <summary>
        /// The security context of the handshake.
        /// </summary>
        public LantavoSspiContext Context { get; private set; }

        /// <summary>
        /// The Windows identity of the authenticated client; null until the handshake is connected.
        /// </summary>
        public WindowsIdentity WindowsIdentity { get; private set; }

        /// <summary>
        /// Starts the handshake anew with a fresh context.
        /// </summary>
        public void RenewContext()
        {
            Context = new LantavoSspiContext();
            WindowsIdentity = null;
            AuthenticationHandshakeState = LantavoAuthenticationHandshakeState.Initializing;
        }

        /// <summary>
        /// Processes one request of the client and returns the response of this round.
        /// </summary>
        /// <param name="request">The client's request.</param>
        /// <returns>The response; its payload is set by the caller once the handshake is connected.</returns>
        public LantavoAuthenticationHandshakeContainer<LantavoAuthenticationContainer> ProcessRequest(LantavoAuthenticationHandshakeContainer<LantavoCredential> request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            LantavoTracer.TraceWarning("SSPI is not available on {0}: the authentication handshake {1} faults.", Environment.OSVersion.Platform, Identifier);
            AuthenticationHandshakeState = LantavoAuthenticationHandshakeState.Faulted;
            return new LantavoAuthenticationHandshakeContainer<LantavoAuthenticationContainer>();
        }

        /// <summary>
        /// Releases the context.
        /// </summary>
        public void Dispose()
        {
            WindowsIdentity?.Dispose();
            WindowsIdentity = null;
        }
    }
}
