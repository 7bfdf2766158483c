namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The kinds of cartridges a printer has besides its toners.
    /// </summary>
    public enum LantavoExtraCartridgeType
    {
        /// <summary>A kind the program does not know.</summary>
        Unknown = 0,

        /// <summary>The web cleaner of the fuser.</summary>
        WebCleaner = 1,
    }
}
