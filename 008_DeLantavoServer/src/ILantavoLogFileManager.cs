/*
 * Contract for uploading system or accounting log files to a mailbox, tagged with request and
 * client ids.
 */
using De.Lantavo.Common;
using System;

namespace De.Lantavo.Server
{
    public interface ILantavoLogFileManager
    {
        void UploadSystemLogFilesToMailbox(Guid requestId, Guid clientId, int mailboxId, string path);

        void UploadAccountingLogFilesToMailbox(Guid requestId, Guid clientId, int mailboxId, string path);
    }
}
