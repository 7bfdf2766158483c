namespace De.Lantavo.SspiClientServer
{
    /// <summary>
    /// The state of the server side of an SSPI authentication handshake.
    /// </summary>
    public enum LantavoAuthenticationHandshakeState
    {
        /// <summary>The handshake goes on: the client sends its next token.</summary>
        Initializing,

        /// <summary>The handshake has ended with an authenticated context.</summary>
        Connected,

        /// <summary>The handshake has failed.</summary>
        Faulted
    }
}
