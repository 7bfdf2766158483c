namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The files a client asks the server to upload into a mailbox.
    /// </summary>
    public enum LantavoCustomUploadCategory
    {
        /// <summary>The accounting log files.</summary>
        CshtmlAccounting,

        /// <summary>The system log files.</summary>
        CshtmlLogFiles
    }
}
