using System.Collections.Generic;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Supplies the action names allowed per role, which the authorization service turns into
    /// claims.
    /// </summary>
    public interface ILantavoAuthorizationProvider
    {
        /// <summary>
        /// Retrieves all action names which are allowed for the provided role name.
        /// </summary>
        /// <param name="roleName">Name of the role.</param>
        /// <returns>All action names which are allowed.</returns>
        IEnumerable<string> RetrieveAuthorizedActionNames(string roleName);
    }
}
