namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Gives the page sizes of the server, joined with their groups and main groups.
    /// </summary>
    public interface ILantavoPageSizeProvider
    {
        /// <summary>Gets the page sizes with their groups.</summary>
        ILantavoListEntryProvider<LantavoPageSizeHelper> PageSizeHelperProvider { get; }

        /// <summary>Gets the page size groups with their main groups.</summary>
        ILantavoListEntryProvider<LantavoPageSizeGroupHelper> PageSizeGroupHelperProvider { get; }

        /// <summary>Gets the main groups.</summary>
        ILantavoListEntryProvider<LantavoPageSizeMainGroup> PageSizeMainGroupProvider { get; }
    }
}
