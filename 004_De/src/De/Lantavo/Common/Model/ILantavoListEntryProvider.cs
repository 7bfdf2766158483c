namespace De.Lantavo.Common.Model
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Gives the entries of a list that are offered for use.
    /// </summary>
    /// <typeparam name="T">The type of the entries.</typeparam>
    public interface ILantavoListEntryProvider<T>
        where T : ILantavoListEntry
    {
        /// <summary>Gets a snapshot of the visible and active entries.</summary>
        ReadOnlyObservableCollection<T> ActiveListEntries { get; }

        /// <summary>Finds a visible and active entry by its id.</summary>
        /// <param name="id">The id.</param>
        /// <returns>The entry; default when there is none.</returns>
        T FindActiveListEntryById(int id);

        /// <summary>Finds any entry by its id.</summary>
        /// <param name="id">The id.</param>
        /// <returns>The entry; default when there is none.</returns>
        T FindAllListEntryById(int id);
    }
}
