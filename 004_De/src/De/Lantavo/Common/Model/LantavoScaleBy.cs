namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// How a job is scaled.
    /// </summary>
    public enum LantavoScaleBy
    {
        /// <summary>Not scaled.</summary>
        OriginalSize = 0,

        /// <summary>Scaled by a factor.</summary>
        DirectScaling = 1,

        /// <summary>Scaled to a page size.</summary>
        PageSize = 2,
    }
}
