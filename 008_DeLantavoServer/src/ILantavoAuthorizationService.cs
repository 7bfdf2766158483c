using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Checks for authorization of a specific user.
    /// </summary>
    public interface ILantavoAuthorizationService
    {
        /// <summary>
        /// Retrieve features and respective authorizations for the given <paramref name="user"/> entity.
        /// </summary>
        /// <param name="user">The user entity.</param>
        IEnumerable<LantavoClaim> AuthorizeFeaturesFor(LantavoUser user);
        /// <summary>
        /// Retrieve features and respective authorizations for the given <paramref name="role"/> entity.
        /// </summary>
        /// <param name="role">The role entity.</param>
        IEnumerable<LantavoClaim> AuthorizeFeaturesFor(LantavoRole role);
        /// <summary>
        /// Builds claims which were reference in feature list. Claims are as good as same for all features regardless of context.
        /// </summary>
        /// <param name="features">Features to authorize.</param>
        /// <returns>List of claims ready to use.</returns>
        IEnumerable<LantavoClaim> AuthorizeFeatures(ICollection<LantavoFeature> features);
    }
}
