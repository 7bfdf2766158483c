using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace De.Lantavo.Server
{
    public interface ILantavoPageSizeManager
    {
        /// <summary>
        /// Gets the page size main groups that are configured on the server.
        /// </summary>
        ReadOnlyCollection<LantavoPageSizeMainGroup> PageSizeMainGroupList { get; }

        /// <summary>
        /// Gets the page size helpers that are configured on the server.
        /// </summary>
        ReadOnlyCollection<LantavoPageSizeHelper> PageSizeHelperList { get; }

        /// <summary>
        /// Gets the page size group helpers that are configured on the server.
        /// </summary>
        ReadOnlyCollection<LantavoPageSizeGroupHelper> PageSizeGroupHelperList { get; }

        /// <summary>
        /// Occurs when a page size entry has been added or removed.
        /// </summary>
        event EventHandler<EventArgs> PageSizesChanged;
        /// <summary>
        /// Occurs when a page size entry was added or removed to some page size group helper object.
        /// </summary>
        event EventHandler<EventArgs> PageSizeGroupsChanged;
        /// <summary>
        /// Occurs when a page size group main entry was added or removed to some page size main group object.
        /// </summary>
        event EventHandler<EventArgs> PageSizeMainGroupsChanged;

        /// <summary>
        /// Adds the page size helper and the corresponding page size entry.
        /// </summary>
        /// <param name="entries">The entries.</param>
        /// <remarks>This method triggers page size update and page size group update.</remarks>
        IEnumerable<(string name, int index, bool successful)> AddUpdatePageSizeHelper(IEnumerable<LantavoPageSizeHelper> entries);

        /// <summary>
        /// Adds the page size group helper entry that contains only a name and a list of names. This is used to make a link to the page size helper object and corresponding page size entry object.
        /// </summary>
        /// <param name="entries">The entries.</param>
        /// <remarks>This method triggers page size group update.</remarks>
        IEnumerable<(string name, int index, bool successful)> AddUpdatePageSizeGroupHelper(IEnumerable<LantavoPageSizeGroupHelper> entries);

        /// <summary>
        /// Adds a new main group entry that consists of a name and relation to many page size groups.
        /// </summary>
        /// <param name="entries">The entries.</param>
        /// <remarks>This method triggers a page size main groups update.</remarks>
        IEnumerable<(string name, int index, bool successful)> AddUpdatePageSizeMainGroup(IEnumerable<LantavoPageSizeMainGroup> entries);

        /// <summary>
        /// Loads the page size lists; call it before reading them.
        /// </summary>
        void Initialize();
    }
}
