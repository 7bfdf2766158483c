namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// What kind of original a scanner is set up for.
    /// </summary>
    public enum LantavoDorrelorScanOriginalType
    {
        /// <summary>Line drawings.</summary>
        ImageLine = 0,

        /// <summary>Line drawings with photos.</summary>
        ImageLineAndPhoto = 1,

        /// <summary>Photos.</summary>
        ImagePhoto = 2,
    }
}
