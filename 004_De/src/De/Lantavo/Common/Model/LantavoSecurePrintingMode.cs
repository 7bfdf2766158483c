namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// How a job is held back until its owner releases it at the printer.
    /// </summary>
    public enum LantavoSecurePrintingMode
    {
        /// <summary>The job is not held back.</summary>
        None = 0,
        /// <summary>The job waits for its user to release it.</summary>
        User = 1,
        /// <summary>The job waits for its security token.</summary>
        Token = 2,
        /// <summary>Whether the job is held back depends on the job mode.</summary>
        DependsOnJobMode = 3,
        /// <summary>The job is always held back.</summary>
        ForceSecurePrinting = 4,
        /// <summary>The job is always held back until its user authenticates.</summary>
        ForceSecurePrintingWithUserAuthentication = 5,
    }
}
