namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Extensions of list entries.
    /// </summary>
    public static class LantavoListEntryExtensions
    {
        /// <summary>
        /// Tells whether the entry is offered to everybody: public, visible and active.
        /// </summary>
        /// <param name="entry">The entry.</param>
        public static bool IsPublicVisibleActive(this ILantavoListEntry entry)
        {
            return entry != null && !entry.IsPrivate && entry.IsVisible && entry.IsActive;
        }
    }
}
