namespace De.Lantavo.Common
{
    /// <summary>
    /// Why the server tells its clients that it shuts down.
    /// </summary>
    public enum LantavoShutdownReason
    {
        /// <summary>The application shuts down.</summary>
        ShutdownApplication,
        /// <summary>The application shuts down to install a confirmed update.</summary>
        ConfirmationDialogUpdateApplication,
    }
}
