namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The icon of a scan quality preset.
    /// </summary>
    public enum LantavoScanQualityPresetIconKey
    {
        /// <summary>The standard preset.</summary>
        Standard = 0,

        /// <summary>Line drawings.</summary>
        Line = 1,

        /// <summary>Line drawings with photos.</summary>
        LinePhoto = 2,

        /// <summary>Photos.</summary>
        Photo = 3,
    }
}
