using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.Mailbox;

namespace De.Lantavo.Server.Logic
{
    /// <summary>
    /// Post-processes the scanned files of scan jobs in the graphics engine: each file of a job that
    /// waits for the device is processed from its file pool file into its output format (stamp, demo
    /// stamp, leading and trailing edge) and, where its scan setting names a mailbox,
    /// uploaded to the mailbox it names. One job is processed at a time; the derived class picks the jobs and
    /// supplies the stamp, the demo stamp decision, the edges, the uploads and the status updates.
    /// </summary>
    public abstract class LantavoScanJobManagerBase : IDisposable
    {
        private readonly ILantavoGraphicsCoreCommandManager _graphicsCoreCommandManager;
        private readonly object _sync = new object();
        /// <summary>
        /// The job in process with the number of its files not yet finished.
        /// </summary>
        private readonly Dictionary<LantavoJobItem, int> _jobsInProcess = new Dictionary<LantavoJobItem, int>();
        private bool _disposed;

        /// <summary>
        /// Creates the base over the graphics engine commands of the server.
        /// </summary>
        /// <param name="graphicsCoreCommandManager">Runs the scan processing commands.</param>
        protected LantavoScanJobManagerBase(ILantavoGraphicsCoreCommandManager graphicsCoreCommandManager)
        {
            _graphicsCoreCommandManager = graphicsCoreCommandManager ?? throw new ArgumentNullException(nameof(graphicsCoreCommandManager));
            _graphicsCoreCommandManager.ExecutingCommandFinished += GraphicsCoreCommandManager_ExecutingCommandFinished;
            _graphicsCoreCommandManager.ExecutingCommandError += GraphicsCoreCommandManager_ExecutingCommandError;
        }

        /// <summary>
        /// The folder the engine logs of the scan processing are moved to; null or empty keeps them.
        /// </summary>
        protected string GraphicsEngineDebugPath { get; set; }

        /// <summary>
        /// True when no scan job is in process.
        /// </summary>
        protected bool CanAcceptScanJob()
        {
            lock (_sync)
            {
                return !_disposed && _jobsInProcess.Count == 0;
            }
        }

        /// <summary>
        /// Starts the processing of the job's files that wait for the device.
        /// </summary>
        /// <param name="jobItem">The scan job.</param>
        protected void AddJobItemForProcessing(LantavoJobItem jobItem)
        {
            if (jobItem == null) throw new ArgumentNullException(nameof(jobItem));

            var jobFiles = jobItem.JobFiles.Where(x => x.ScanStatus == LantavoProcessingStatuses.WaitingForDevice).ToList();
            if (jobFiles.Count == 0)
            {
                LantavoTracer.TraceWarning("Scan job {0} has no file waiting for the device", jobItem.Id);
                return;
            }

            lock (_sync)
            {
                _jobsInProcess[jobItem] = jobFiles.Count;
            }

            foreach (var jobFile in jobFiles)
            {
                StartProcessing(jobFile);
            }
        }

        /// <summary>
        /// Asks the executor for a run.
        /// </summary>
        /// <param name="executor">The executor.</param>
        protected void TriggerTask(LantavoTaskExecutionHelper executor)
        {
            if (executor == null) throw new ArgumentNullException(nameof(executor));

            executor.RunAsync(GetType().Name).WaitNot(executor.Name);
        }

        /// <summary>
        /// Ends a file whose upload finished.
        /// </summary>
        /// <param name="jobFile">The job file.</param>
        /// <param name="successful">Whether the upload succeeded.</param>
        protected void HandleUploadFinished(LantavoJobFile jobFile, bool successful)
        {
            if (jobFile == null) throw new ArgumentNullException(nameof(jobFile));

            SetScanStatus(jobFile, successful ? LantavoProcessingStatuses.HasPostScanProcessed : LantavoProcessingStatuses.Error);
            FileFinished(jobFile);
        }

        /// <summary>
        /// Asks for the next scan job, when the one in process has finished.
        /// </summary>
        protected abstract void TriggerRequestNewJob();

        /// <summary>
        /// Sends the processed file to its mailbox; the end comes through <see cref="HandleUploadFinished"/>.
        /// </summary>
        protected abstract void HandleFileUpload(LantavoMailboxUploadHelper mailboxUploadHelper, LantavoJobFile jobFile);

        /// <summary>
        /// Prepares the upload of a file to a mailbox folder; null when it cannot be prepared.
        /// </summary>
        protected abstract LantavoMailboxUploadHelper GetMailboxUploadHelper(string fileDestinationFolder, string fileName, LantavoFileFormatOutputSetting fileFormatSetting, int fileMailboxId, bool doIncrementFileName);

        /// <summary>
        /// Whether the output gets the demo stamp.
        /// </summary>
        protected abstract bool GetNeedDemoStamp(LantavoJobFile jobFile);

        /// <summary>
        /// The border added around the scan.
        /// </summary>
        protected abstract LantavoMillimeterBorder GetLeadingTrailingEdge(LantavoJobFile jobFile);

        /// <summary>
        /// The file's stamp with its placeholders expanded; null when it cannot be expanded.
        /// </summary>
        protected abstract LantavoStampSetting GetExpandedStampSetting(LantavoJobFile jobFile);

        /// <summary>
        /// Reports the file's scan status and the size of its output.
        /// </summary>
        protected abstract void SetScanStatusAndFileSize(LantavoJobFile jobFile, LantavoProcessingStatuses status, long fileSize);

        /// <summary>
        /// Reports the file's scan status.
        /// </summary>
        protected abstract void SetScanStatus(LantavoJobFile jobFile, LantavoProcessingStatuses status);

        private void StartProcessing(LantavoJobFile jobFile)
        {
            try
            {
                SetScanStatus(jobFile, LantavoProcessingStatuses.AnyWork);

                var scanSetting = jobFile.ScanSetting;
                LantavoMailboxUploadHelper upload = null;
                string outputFile;
                if (scanSetting.FileMailboxId != 0)
                {
                    upload = GetMailboxUploadHelper(scanSetting.FileDestinationFolder, scanSetting.FileName, scanSetting.FileFormatOutputSetting, scanSetting.FileMailboxId, scanSetting.DoIncrementFileName);
                    if (upload == null)
                    {
                        throw new LantavoOperationFailedException(LantavoNewToolsPortable.ExceptionFormat("No upload to mailbox {0} could be prepared", scanSetting.FileMailboxId));
                    }

                    outputFile = upload.TemporaryFullFilePath;
                }
                else
                {
                    outputFile = Path.ChangeExtension(jobFile.FileDetail.FilePoolFileName, scanSetting.FileFormatOutputSetting.DefaultExtension);
                }

                var stampSetting = GetExpandedStampSetting(jobFile);
                if (stampSetting == null)
                {
                    throw new LantavoOperationFailedException(LantavoNewToolsPortable.ExceptionFormat("The stamp of scan job file {0} could not be expanded", jobFile.Id));
                }

                _graphicsCoreCommandManager.AddCommandFromParameter(new LantavoGffCommandParameterScanProcessing(
                    LantavoGffCommandPriority.Low,
                    jobFile.FileDetail.FilePoolFileName,
                    jobFile,
                    outputFile,
                    null,
                    stampSetting,
                    GetNeedDemoStamp(jobFile),
                    GetLeadingTrailingEdge(jobFile),
                    false,
                    new ScanProcessingTag(jobFile, upload),
                    null));
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e);
                SetScanStatus(jobFile, LantavoProcessingStatuses.Error);
                FileFinished(jobFile);
            }
        }

        /// <summary>
        /// Counts a file of the job in process as finished; the last one asks for the next job.
        /// </summary>
        private void FileFinished(LantavoJobFile jobFile)
        {
            bool jobFinished = false;
            lock (_sync)
            {
                if (_jobsInProcess.TryGetValue(jobFile.JobItem, out int remaining))
                {
                    if (remaining > 1)
                    {
                        _jobsInProcess[jobFile.JobItem] = remaining - 1;
                    }
                    else
                    {
                        _jobsInProcess.Remove(jobFile.JobItem);
                        jobFinished = true;
                    }
                }
            }

            if (jobFinished)
            {
                TriggerRequestNewJob();
            }
        }

        private void MoveLogFile(string logFile)
        {
            if (string.IsNullOrEmpty(GraphicsEngineDebugPath) || string.IsNullOrEmpty(logFile) || !File.Exists(logFile))
            {
                return;
            }

            try
            {
                Directory.CreateDirectory(GraphicsEngineDebugPath);
                string target = Path.Combine(GraphicsEngineDebugPath, Path.GetFileName(logFile));
                if (Path.GetFullPath(target) == Path.GetFullPath(logFile))
                {
                    // The engine wrote the log into the folder already: it is kept there.
                    return;
                }

                File.Delete(target);
                File.Move(logFile, target);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                LantavoTracer.TraceExceptionMessageAndType(e);
            }
        }

        private void GraphicsCoreCommandManager_ExecutingCommandFinished(object sender, LantavoExecutingCommandEventArgs e)
        {
            if (!(e.CommandParameter is LantavoGffCommandParameterScanProcessing parameter) || !(parameter.Tag is ScanProcessingTag tag))
            {
                return;
            }

            try
            {
                MoveLogFile(parameter.LogFile);
                long fileSize = new FileInfo(parameter.OutputFile).Length;
                if (tag.Upload == null)
                {
                    SetScanStatusAndFileSize(tag.JobFile, LantavoProcessingStatuses.HasPostScanProcessed, fileSize);
                    FileFinished(tag.JobFile);
                }
                else
                {
                    SetScanStatusAndFileSize(tag.JobFile, LantavoProcessingStatuses.AnyWork, fileSize);
                    HandleFileUpload(tag.Upload, tag.JobFile);
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                SetScanStatus(tag.JobFile, LantavoProcessingStatuses.Error);
                FileFinished(tag.JobFile);
            }
        }

        private void GraphicsCoreCommandManager_ExecutingCommandError(object sender, LantavoExecutingCommandEventArgs e)
        {
            if (!(e.CommandParameter is LantavoGffCommandParameterScanProcessing parameter) || !(parameter.Tag is ScanProcessingTag tag))
            {
                return;
            }

            MoveLogFile(parameter.LogFile);
            LantavoTracer.TraceError("The scan processing of scan job file {0} failed", tag.JobFile.Id);
            SetScanStatus(tag.JobFile, LantavoProcessingStatuses.Error);
            FileFinished(tag.JobFile);
        }

        /// <summary>
        /// Stops taking the graphics engine's replies.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops taking the graphics engine's replies.
        /// </summary>
        /// <param name="disposing">True when called from <see cref="Dispose()"/>.</param>
        protected virtual void Dispose(bool disposing)
        {
            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
            }

            if (disposing)
            {
                _graphicsCoreCommandManager.ExecutingCommandFinished -= GraphicsCoreCommandManager_ExecutingCommandFinished;
                _graphicsCoreCommandManager.ExecutingCommandError -= GraphicsCoreCommandManager_ExecutingCommandError;
            }
        }

        /// <summary>
        /// Names the file a scan processing command is for and its upload, if any.
        /// </summary>
        private sealed class ScanProcessingTag
        {
            public ScanProcessingTag(LantavoJobFile jobFile, LantavoMailboxUploadHelper upload)
            {
                JobFile = jobFile;
                Upload = upload;
            }

            public LantavoJobFile JobFile { get; }

            public LantavoMailboxUploadHelper Upload { get; }
        }
    }
}
