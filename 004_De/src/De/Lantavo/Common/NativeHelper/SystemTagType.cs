namespace De.Lantavo.Common.NativeHelper
{
    /// <summary>
    /// The system tags a printer's media definition gives its media (the ids in
    /// <see cref="Model.LantavoMediaInfo.SystemTags"/>), which tell the kind of media.
    /// </summary>
    public enum SystemTagType
    {
        /// <summary>Plain paper.</summary>
        Plain = 1,

        /// <summary>Coated paper.</summary>
        Coated = 2,

        /// <summary>Tracing paper.</summary>
        Tracing = 3,

        /// <summary>Canvas.</summary>
        Canvas = 4,

        /// <summary>Film.</summary>
        Film = 5,

        /// <summary>Synthetic media.</summary>
        Synthetic = 6,
    }
}
