namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// How a job is split into panels.
    /// </summary>
    public enum LantavoPanelMode
    {
        /// <summary>Not set.</summary>
        None = 0,

        /// <summary>No panels.</summary>
        Disabled = 1,

        /// <summary>The panels follow the job's size.</summary>
        Act = 2,

        /// <summary>The panels are set by hand.</summary>
        Manual = 3,
    }
}
