namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The icon of a technical label preset.
    /// </summary>
    public enum LantavoTechnicalLabelPresetIconKey
    {
        /// <summary>No label.</summary>
        NoneLabel = 0,

        /// <summary>The full label.</summary>
        FullLabel = 1,
    }
}
