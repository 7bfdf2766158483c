namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The priority a print set is queued with for its printer.
    /// </summary>
    public enum LantavoPrintSetPriority
    {
        /// <summary>The scheduler gives the priority.</summary>
        Automatic = 0,
    }
}
