namespace De.Lantavo.Server
{
    using System.Collections.ObjectModel;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Gives the print-mode tags the media are grouped by.
    /// </summary>
    public interface ILantavoMediaTagProvider
    {
        /// <summary>
        /// Gets a snapshot of the print-mode tags.
        /// </summary>
        ReadOnlyObservableCollection<LantavoPrintModeTag> PrintModeTags { get; }
    }
}
