namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The answer to a user's log on: the user and the claims (allowed features and the authentication
    /// token) the user was granted.
    /// </summary>
    [DataContract]
    public class LantavoAuthenticationContainer
    {
        /// <summary>
        /// Creates an empty answer (for serialization).
        /// </summary>
        public LantavoAuthenticationContainer()
        {
        }

        /// <summary>
        /// Creates the answer.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="claims">The claims granted.</param>
        public LantavoAuthenticationContainer(LantavoUser user, IEnumerable<LantavoClaim> claims)
        {
            User = user;
            Claims = claims?.ToList() ?? new List<LantavoClaim>();
        }

        /// <summary>Gets or sets the user.</summary>
        [DataMember]
        public LantavoUser User { get; set; }

        /// <summary>Gets or sets the claims granted.</summary>
        [DataMember]
        public List<LantavoClaim> Claims { get; set; }
    }
}
