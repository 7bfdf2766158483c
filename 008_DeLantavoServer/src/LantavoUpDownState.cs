namespace De.Lantavo.Server
{
    /// <summary>
    /// The phase of the weekly power up and down schedule.
    /// </summary>
    public enum LantavoUpDownState
    {
        /// <summary>Between a day's power up and power down time, or no schedule.</summary>
        Up,

        /// <summary>Outside a day's power up and power down time.</summary>
        Down,
    }
}
