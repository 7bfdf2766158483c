namespace De.Lantavo.SspiClientServer
{
    /// <summary>
    /// The security context that an SSPI handshake establishes.
    /// </summary>
    public class LantavoSspiContext
    {
        /// <summary>
        /// The authority (domain) that authenticated the client; null while no context is established.
        /// </summary>
        public string AuthorityName { get; internal set; }

        /// <summary>
        /// The account name of the client; null while no context is established.
        /// </summary>
        public string ContextUserName { get; internal set; }
    }
}
