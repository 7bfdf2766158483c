namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The icon of a print quality preset.
    /// </summary>
    public enum LantavoPrintQualityPresetIconKey
    {
        /// <summary>Line drawings (CAD).</summary>
        Cad = 0,

        /// <summary>Photos.</summary>
        Photo = 1,
    }
}
