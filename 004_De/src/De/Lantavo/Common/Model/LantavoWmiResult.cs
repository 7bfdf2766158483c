namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The result of a change to the machine through WMI.
    /// </summary>
    public enum LantavoWmiResult
    {
        /// <summary>The change was made.</summary>
        Success = 0,
        /// <summary>Nothing had to change.</summary>
        NoChange = 1,
        /// <summary>The change was refused.</summary>
        AccessDenied = 2,
        /// <summary>The change failed.</summary>
        Error = 3,
    }
}
