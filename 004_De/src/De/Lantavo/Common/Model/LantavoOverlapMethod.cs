namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// How the passes of a print head overlap.
    /// </summary>
    public enum LantavoOverlapMethod
    {
        /// <summary>
        /// No overlap.
        /// </summary>
        None,

        /// <summary>
        /// Linear blending.
        /// </summary>
        Linear,

        /// <summary>
        /// Random blending.
        /// </summary>
        Random,
    }
}
