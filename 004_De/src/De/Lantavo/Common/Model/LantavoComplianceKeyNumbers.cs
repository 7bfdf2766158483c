namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Licence numbers with a meaning of their own in the feature mapping.
    /// </summary>
    public enum LantavoComplianceKeyNumbers
    {
        /// <summary>
        /// The feature needs no licence. It is set apart from the licence indices (0 and up) and from
        /// -1, which the feature mapping gives for an unknown feature.
        /// </summary>
        NoLicenseRequiredFeature = -2,
    }
}
