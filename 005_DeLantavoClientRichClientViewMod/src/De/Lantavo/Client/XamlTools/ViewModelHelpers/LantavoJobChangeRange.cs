namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>
    /// Which parts of a job a change concerns.
    /// </summary>
    public enum LantavoJobChangeRange
    {
        /// <summary>The current (selected) parts.</summary>
        Current,

        /// <summary>All parts of the job.</summary>
        All,

        /// <summary>The parts that are not locked.</summary>
        UnlockedOnly,
    }
}
