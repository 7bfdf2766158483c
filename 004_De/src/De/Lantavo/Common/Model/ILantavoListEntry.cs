namespace De.Lantavo.Common.Model
{
    using System.ComponentModel;
    using System.Threading;

    /// <summary>
    /// An entry of the XML lists of the server (presets, tags, page sizes and more).
    /// </summary>
    public interface ILantavoListEntry : INotifyPropertyChanged
    {
        /// <summary>Gets or sets the id; 0 until the list gives the entry one.</summary>
        int Id { get; set; }

        /// <summary>Gets the id the data context refers to the entry by.</summary>
        int DataContextId { get; }

        /// <summary>Gets or sets the index of the entry.</summary>
        int Index { get; set; }

        /// <summary>Gets or sets the display name.</summary>
        string DisplayName { get; set; }

        /// <summary>Gets or sets whether the entry is active (offered for use).</summary>
        bool IsActive { get; set; }

        /// <summary>Gets or sets whether the entry is shown; a hidden entry counts as removed.</summary>
        bool IsVisible { get; set; }

        /// <summary>Gets or sets whether the entry belongs to one user only.</summary>
        bool IsPrivate { get; set; }

        /// <summary>Gets or sets the position in the sorted list.</summary>
        int Order { get; set; }

        /// <summary>Gets or sets where the entry comes from.</summary>
        LantavoTagType TagType { get; set; }

        /// <summary>Gets or sets the lock shared by the list that holds the entry.</summary>
        ReaderWriterLockSlim ReaderWriterLock { get; set; }

        /// <summary>Tells whether the other entry has the same id and tag type.</summary>
        /// <param name="other">The other entry.</param>
        bool IsSameIdAndTagType(ILantavoListEntry other);
    }
}
