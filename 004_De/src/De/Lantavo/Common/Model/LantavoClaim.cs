namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A claim the server hands to a client: of what type it is, about which resource and with which right.
    /// </summary>
    [DataContract]
    public class LantavoClaim
    {
        /// <summary>
        /// The type of the claim that carries the token of an authentication.
        /// </summary>
        public const string AuthenticationClaimType = "http://www.vendor.example/claims/authentication";

        /// <summary>
        /// The type of the claim that carries the version of the server.
        /// </summary>
        public const string VersionClaimType = "http://www.vendor.example/claims/version";

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoClaim"/> class.
        /// </summary>
        public LantavoClaim()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoClaim"/> class.
        /// </summary>
        /// <param name="claimType">The type of the claim.</param>
        /// <param name="resource">The resource the claim is about.</param>
        /// <param name="right">The right the claim gives.</param>
        public LantavoClaim(string claimType, string resource, string right)
        {
            ClaimType = claimType;
            Resource = resource;
            Right = right;
        }

        /// <summary>
        /// Gets or sets the type of the claim.
        /// </summary>
        [DataMember]
        public string ClaimType { get; set; }

        /// <summary>
        /// Gets or sets the resource the claim is about.
        /// </summary>
        [DataMember]
        public string Resource { get; set; }

        /// <summary>
        /// Gets or sets the right the claim gives.
        /// </summary>
        [DataMember]
        public string Right { get; set; }

        /// <summary>
        /// Returns the type, the resource and the right of the claim.
        /// </summary>
        public override string ToString()
        {
            return ClaimType + ": " + Resource + " (" + Right + ")";
        }
    }
}
