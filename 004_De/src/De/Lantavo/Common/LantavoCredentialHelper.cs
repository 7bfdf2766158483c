namespace De.Lantavo.Common
{
    using System;

    /// <summary>
    /// Splits account and server names of the user domain.
    /// </summary>
    public static class LantavoCredentialHelper
    {
        /// <summary>
        /// Splits an account name into the domain name and the user name: "DOMAIN\user" and "user@domain" give
        /// ("DOMAIN", "user") and ("domain", "user"); a name without a domain gives null and the name.
        /// </summary>
        /// <param name="accountName">The account name.</param>
        /// <returns>The domain name (Item1) and the user name (Item2).</returns>
        /// <exception cref="ArgumentNullException"><paramref name="accountName"/> is null.</exception>
        public static (string domainName, string userName) GetUserNameAndDomainNameFromAccountName(string accountName)
        {
            if (accountName == null)
            {
                throw new ArgumentNullException(nameof(accountName));
            }

            int backslash = accountName.LastIndexOf('\\');
            if (backslash >= 0)
            {
                return (accountName.Substring(0, backslash), accountName.Substring(backslash + 1));
            }
            int at = accountName.LastIndexOf('@');
            if (at >= 0)
            {
                return (accountName.Substring(at + 1), accountName.Substring(0, at));
            }
            return (null, accountName);
        }

        /// <summary>
        /// Splits the DNS name of a domain server into the server name and the container of its domain:
        /// "dc1.corp.example.com" gives ("dc1.corp.example.com", "DC=corp,DC=example,DC=com"); a name without a
        /// domain part gives the name and null.
        /// </summary>
        /// <param name="connectedServer">The DNS name of the server.</param>
        /// <returns>The server name and the container.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="connectedServer"/> is null.</exception>
        public static (string serverName, string container) DecomposeServerName(string connectedServer)
        {
            if (connectedServer == null)
            {
                throw new ArgumentNullException(nameof(connectedServer));
            }

            string[] labels = connectedServer.Split('.');
            if (labels.Length < 2)
            {
                return (connectedServer, null);
            }
            string[] domainComponents = new string[labels.Length - 1];
            for (int i = 1; i < labels.Length; i++)
            {
                domainComponents[i - 1] = "DC=" + labels[i];
            }
            return (connectedServer, string.Join(",", domainComponents));
        }
    }
}
