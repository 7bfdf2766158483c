namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// How often a metered notification is sent.
    /// </summary>
    public enum LantavoEmailSendingInterval
    {
        /// <summary>Every day at the sending time.</summary>
        Daily = 0,

        /// <summary>Every week on the sending weekday.</summary>
        Weekly = 1,

        /// <summary>Every month on the sending day of the month.</summary>
        Monthly = 2,
    }
}
