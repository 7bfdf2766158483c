namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// A list entry that may belong to a user (a preset a user made for own jobs).
    /// </summary>
    public interface ILantavoUserListEntry : ILantavoListEntry
    {
        /// <summary>Gets the security id of the user the entry belongs to; null or empty for a shared one.</summary>
        string UserSid { get; }
    }
}
