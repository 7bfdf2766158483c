namespace De.Lantavo.Server
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Manages the media tags and the print-mode tags.
    /// </summary>
    public interface ILantavoTagManager
    {
        /// <summary>
        /// Gets a snapshot of the media tags.
        /// </summary>
        ReadOnlyObservableCollection<LantavoTag> MediaTags { get; }

        /// <summary>
        /// Gets a snapshot of the print-mode tags.
        /// </summary>
        ReadOnlyObservableCollection<LantavoPrintModeTag> PrintModeTags { get; }

        /// <summary>
        /// Loads or creates both tag lists; once only.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Adds new media tags and updates known ones, as <see cref="ILantavoPresetManager{T}.AddUpdatePresets"/> does.
        /// </summary>
        IEnumerable<(string name, int index, bool successful)> AddUpdateMediaTags(IEnumerable<LantavoTag> entries);

        /// <summary>
        /// Adds new print-mode tags and updates known ones, as <see cref="ILantavoPresetManager{T}.AddUpdatePresets"/> does.
        /// </summary>
        IEnumerable<(string name, int index, bool successful)> AddUpdatePrintModeTags(IEnumerable<LantavoPrintModeTag> entries);
    }
}
