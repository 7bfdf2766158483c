namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Whether an end of a range limits it.
    /// </summary>
    public enum LantavoRangeValueState
    {
        /// <summary>The end limits the range.</summary>
        Limited = 0,

        /// <summary>The end does not limit the range.</summary>
        Unlimited = 1,
    }
}
