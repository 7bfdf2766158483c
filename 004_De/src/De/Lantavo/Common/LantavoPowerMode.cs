namespace De.Lantavo.Common
{
    /// <summary>
    /// A change of the controller's power mode that the power save manager is told about.
    /// </summary>
    public enum LantavoPowerMode
    {
        /// <summary>The controller resumed.</summary>
        Resume,

        /// <summary>The controller is about to suspend.</summary>
        Suspend,
    }
}
