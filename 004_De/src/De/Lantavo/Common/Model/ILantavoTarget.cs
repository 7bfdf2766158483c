namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// A target the server sends jobs to (an installed printer).
    /// </summary>
    public interface ILantavoTarget
    {
        /// <summary>
        /// The id of the target at the server.
        /// </summary>
        long Id { get; set; }

        /// <summary>
        /// The name shown for the target.
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// Whether the target can be reached and takes jobs.
        /// </summary>
        bool IsAvailable { get; set; }
    }
}
