namespace De.Lantavo.Common.Interfaces
{
    /// <summary>
    /// The family of standard media sizes a template's page sizes are taken from.
    /// </summary>
    public enum LantavoMediaSizeGroup
    {
        /// <summary>ISO sizes (A0, A1, …), used by printers that report metric units.</summary>
        MediaGroupIso = 0,

        /// <summary>ANSI sizes (A, B, C, …), used by printers that report non-metric units.</summary>
        MediaGroupAnsi = 1,
    }
}
