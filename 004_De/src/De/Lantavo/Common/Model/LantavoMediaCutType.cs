namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// How a media size is cut.
    /// </summary>
    public enum LantavoMediaCutType
    {
        /// <summary>No cut type.</summary>
        Invalid = 0,

        /// <summary>The cut type is not known.</summary>
        Unknown = 1,

        /// <summary>Roll media, cut to length.</summary>
        Roll = 2,

        /// <summary>Cut sheets.</summary>
        Cut = 3,
    }
}
