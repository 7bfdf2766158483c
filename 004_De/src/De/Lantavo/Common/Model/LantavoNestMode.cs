namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// How job objects are nested on the media.
    /// </summary>
    public enum LantavoNestMode
    {
        /// <summary>Not set.</summary>
        None = 0,

        /// <summary>No nesting.</summary>
        Disabled = 1,

        /// <summary>Nesting.</summary>
        Normal = 2,

        /// <summary>Nesting that keeps the print quality.</summary>
        PreferQuality = 3,

        /// <summary>Copies are nested.</summary>
        Copy = 4,

        /// <summary>Nesting by sheet and colour.</summary>
        SheetAndColor = 5,
    }
}
