namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The icon of a folding preset.
    /// </summary>
    public enum LantavoFoldingPresetIconKey
    {
        /// <summary>No folding.</summary>
        NoFolding = 0,

        /// <summary>Folding.</summary>
        CuttingFileWithKnife = 1,
    }
}
