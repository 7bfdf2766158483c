namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// A change of status a client asks for on job items.
    /// </summary>
    public enum LantavoJobItemModification
    {
        /// <summary>Put the jobs on hold.</summary>
        Pause = 0,
        /// <summary>Resume held jobs.</summary>
        Resume = 1,
        /// <summary>Delete the jobs.</summary>
        Delete = 2,
        /// <summary>Print all of the jobs again.</summary>
        RestartAll = 3,
        /// <summary>Print the parts of the jobs not printed yet again.</summary>
        RestartNew = 4,
        /// <summary>Remove the jobs' files.</summary>
        RemoveFiles = 5,
        /// <summary>Remove the jobs from the server.</summary>
        RemoveFromServer = 6,
    }
}
