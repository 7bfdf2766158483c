namespace De.Lantavo.Common.FileSystem
{
    /// <summary>
    /// A folder a path names by a placeholder (<c>&lt;Name&gt;</c>) instead of spelling it out.
    /// </summary>
    public enum LantavoKnownFolder
    {
        /// <summary>The home folder of the user the job belongs to.</summary>
        UserHomeFolder = 0,
    }
}
