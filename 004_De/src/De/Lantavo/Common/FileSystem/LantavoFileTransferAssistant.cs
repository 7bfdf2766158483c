/*
 * Moves files between two sides in fixed-size packages. To send, an offer is stored under a new
 * interaction id and announced through the receiver proxy. When the reply says the file is needed,
 * the offer is removed and Send streams it as begin, packages and end, or as cancel when reading
 * fails. To receive, a target is registered, begin creates the file, packages are appended, and
 * end compares the length with the announced size. Finish closes the stream, deletes a failed file
 * and reports the outcome through the callback.
 */
namespace De.Lantavo.Common.FileSystem
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Threading.Tasks;

    /// <summary>
    /// Carries out file transfers in packages of a fixed size. A file offered to a receiver is sent
    /// (begin, packages, end; cancel when it cannot be read) once the receiver answers that it needs it;
    /// a file handed in by a sender is written to its target and checked against its announced size.
    /// </summary>
    public sealed class LantavoFileTransferAssistant : ILantavoFileTransferAssistant
    {
        private readonly LantavoFileReceiverProxy _receiver;
        private readonly ILantavoFileSystemFactory _fileSystemFactory;
        private readonly int _packageSize;
        /// <summary>
        /// Offers waiting for the receiver's reply, keyed by interaction id; a reply removes its
        /// entry.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Offer> _offers = new ConcurrentDictionary<Guid, Offer>();
        /// <summary>
        /// Incoming saves keyed by interaction id; each Save object is also the lock for its own
        /// steps, and Finish is the only place that removes one.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Save> _saves = new ConcurrentDictionary<Guid, Save>();
        private bool _disposed;

        /// <summary>
        /// Creates the assistant.
        /// </summary>
        /// <param name="receiver">The receiver of the files this side sends.</param>
        /// <param name="fileSystemFactory">Opens the files read and written.</param>
        /// <param name="packageSize">The size of a package in bytes.</param>
        public LantavoFileTransferAssistant(LantavoFileReceiverProxy receiver, ILantavoFileSystemFactory fileSystemFactory, int packageSize)
        {
            // A zero size would make the read loop in Send end at once and send no data.
            if (packageSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(packageSize));
            }

            _receiver = receiver ?? throw new ArgumentNullException(nameof(receiver));
            _fileSystemFactory = fileSystemFactory ?? throw new ArgumentNullException(nameof(fileSystemFactory));
            _packageSize = packageSize;
        }

        /// <inheritdoc/>
        public Guid InitiateFileInteraction(Guid receiverId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption, Action<Guid?, Guid> handleInteractionId)
        {
            Guid interactionId = Guid.NewGuid();
            // The offer is stored before the receiver hears of it, so a reply that arrives quickly
            // still finds it.
            _offers[interactionId] = new Offer(receiverId, customId, fileInfoBasic);
            handleInteractionId?.Invoke(customId, interactionId);
            _receiver.InitiateFileInteraction(receiverId, interactionId, customId, interactionCategory, fileInfoBasic, fileDetectionOption);
            return interactionId;
        }

        /// <inheritdoc/>
        public bool HandleProcessFileInteractionReply(Guid interactionId, bool transferNeeded)
        {
            // Removing the offer means a repeated or late reply for the same id returns false and
            // cannot start a second send.
            if (!_offers.TryRemove(interactionId, out Offer offer))
            {
                return false;
            }

            if (transferNeeded)
            {
                // Send is started on a thread-pool task; a reply saying the file is not needed
                // just drops the offer.
                Task.Run(() => Send(interactionId, offer)).WaitNot("SendFile");
            }

            return true;
        }

        /// <inheritdoc/>
        public void HandleInitiateSaveFile(Guid interactionId, Guid? customId, string targetFilePath, long sourceFileSize, Action<bool> callbackFinishSaveFile)
        {
            if (targetFilePath == null)
            {
                throw new ArgumentNullException(nameof(targetFilePath));
            }

            // Only registers the target; no file exists until HandleBeginSaveFile, and a later
            // registration under the same id takes the place of this one.
            _saves[interactionId] = new Save(customId, targetFilePath, sourceFileSize, callbackFinishSaveFile);
        }

        /// <inheritdoc/>
        public void HandleBeginSaveFile(Guid interactionId)
        {
            if (!_saves.TryGetValue(interactionId, out Save save))
            {
                LantavoTracer.TraceWarning("BeginSaveFile for unknown interaction {0}.", interactionId);
                return;
            }

            // All steps of one save lock the same Save object, so a package cannot be written
            // while the stream is replaced or closed.
            lock (save)
            {
                try
                {
                    // A repeated begin closes the earlier stream and Create starts the file again,
                    // so earlier packages are lost.
                    save.Stream?.Dispose();
                    save.Stream = _fileSystemFactory.Create(save.TargetFilePath);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
                {
                    LantavoTracer.TraceException(ex, "Cannot create {0}", save.TargetFilePath);
                    // Finish removes the save, so packages that follow for this id find nothing
                    // and are dropped.
                    Finish(interactionId, false);
                }
            }
        }

        /// <inheritdoc/>
        public void HandleSaveFilePackage(Guid interactionId, byte[] package)
        {
            // An unknown id, including one already finished, and a null package are ignored
            // without a trace.
            if (!_saves.TryGetValue(interactionId, out Save save) || package == null)
            {
                return;
            }

            lock (save)
            {
                // A package before begin fails the whole save, and the callback reports false.
                if (save.Stream == null)
                {
                    LantavoTracer.TraceWarning("Package for interaction {0} before BeginSaveFile.", interactionId);
                    Finish(interactionId, false);
                    return;
                }

                try
                {
                    save.Stream.Write(package, 0, package.Length);
                }
                catch (IOException ex)
                {
                    // Only IOException is caught here; a failed write deletes the partial file
                    // through Finish.
                    LantavoTracer.TraceException(ex, "Cannot write {0}", save.TargetFilePath);
                    Finish(interactionId, false);
                }
            }
        }

        /// <inheritdoc/>
        public void HandleEndSaveFile(Guid interactionId)
        {
            if (!_saves.TryGetValue(interactionId, out Save save))
            {
                return;
            }

            lock (save)
            {
                // A negative size means the sender did not tell it; then any file begun counts as whole.
                long written = save.Stream?.Length ?? -1;
                // Example: announced 1000, a 1000-byte stream completes, while 999 bytes fail and
                // the file is deleted. Announced -1: any begun file completes, but with no begin,
                // written is -1 and the save fails.
                bool complete = save.SourceFileSize < 0 ? written >= 0 : written == save.SourceFileSize;
                if (!complete)
                {
                    LantavoTracer.TraceError("File {0} has {1} bytes, {2} were announced.", save.TargetFilePath, written, save.SourceFileSize);
                }

                Finish(interactionId, complete);
            }
        }

        /// <inheritdoc/>
        public void HandleCancelSaveFile(Guid interactionId)
        {
            // Cancelling an unknown or finished id does nothing; the lock waits for a package
            // being written.
            if (_saves.TryGetValue(interactionId, out Save save))
            {
                lock (save)
                {
                    Finish(interactionId, false);
                }
            }
        }

        /// <summary>
        /// Ends the transfers: the files being saved are closed and removed, their senders told that
        /// they failed.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            // Each open save is cancelled, so its file is deleted and its callback gets false.
            foreach (Guid interactionId in _saves.Keys)
            {
                HandleCancelSaveFile(interactionId);
            }

            // Pending offers are dropped, so later replies return false; a send already running is
            // not stopped.
            _offers.Clear();
        }

        private void Send(Guid interactionId, Offer offer)
        {
            Stream stream;
            try
            {
                // When the file cannot be opened, the receiver gets a cancel without any begin.
                stream = _fileSystemFactory.OpenRead(offer.File.FullPath);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                LantavoTracer.TraceException(ex, "Cannot read {0}", offer.File?.FullPath);
                _receiver.CancelSaveFile(offer.ReceiverId, interactionId, offer.CustomId);
                return;
            }

            using (stream)
            {
                // Begin goes out only once the file is open; the stream is disposed after end or
                // cancel.
                _receiver.BeginSaveFile(offer.ReceiverId, interactionId, offer.CustomId);
                try
                {
                    var buffer = new byte[_packageSize];
                    int read;
                    // Example: package size 1000 and a 2500-byte file give packages of 1000, 1000
                    // and 500 bytes; an empty file gives begin, then end, with no package.
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Each package is a fresh array of just the bytes read, since the next
                        // read overwrites the buffer.
                        var package = new byte[read];
                        Array.Copy(buffer, package, read);
                        _receiver.SaveFilePackage(offer.ReceiverId, interactionId, offer.CustomId, package);
                    }
                }
                catch (IOException ex)
                {
                    // A read error after begin cancels the transfer and skips end; only
                    // IOException is caught.
                    LantavoTracer.TraceException(ex, "Cannot read {0}", offer.File.FullPath);
                    _receiver.CancelSaveFile(offer.ReceiverId, interactionId, offer.CustomId);
                    return;
                }

                _receiver.EndSaveFile(offer.ReceiverId, interactionId, offer.CustomId);
            }
        }

        /// <summary>
        /// Closes a save (under its lock), removes an incomplete file and tells the sender's callback.
        /// </summary>
        private void Finish(Guid interactionId, bool successful)
        {
            // TryRemove lets only one caller finish a save, so the callback runs at most once;
            // other callers return here.
            if (!_saves.TryRemove(interactionId, out Save save))
            {
                return;
            }

            // Closed before the delete; set to null so a step still holding this Save finds no
            // stream.
            save.Stream?.Dispose();
            save.Stream = null;
            if (!successful)
            {
                try
                {
                    // An IOException from the delete is traced, and the callback still runs.
                    _fileSystemFactory.Delete(save.TargetFilePath);
                }
                catch (IOException ex)
                {
                    LantavoTracer.TraceException(ex, "Cannot delete {0}", save.TargetFilePath);
                }
            }

            save.CallbackFinishSaveFile?.Invoke(successful);
        }

        private sealed class Offer
        {
            public Offer(Guid receiverId, Guid? customId, ILantavoFileInfoBasic file)
            {
                ReceiverId = receiverId;
                CustomId = customId;
                File = file;
            }

            public Guid ReceiverId { get; }

            public Guid? CustomId { get; }

            public ILantavoFileInfoBasic File { get; }
        }

        /// <summary>
        /// One incoming file; Stream is null until begin and again after Finish.
        /// </summary>
        private sealed class Save
        {
            public Save(Guid? customId, string targetFilePath, long sourceFileSize, Action<bool> callbackFinishSaveFile)
            {
                CustomId = customId;
                TargetFilePath = targetFilePath;
                SourceFileSize = sourceFileSize;
                CallbackFinishSaveFile = callbackFinishSaveFile;
            }

            public Guid? CustomId { get; }

            public string TargetFilePath { get; }

            public long SourceFileSize { get; }

            public Action<bool> CallbackFinishSaveFile { get; }

            public Stream Stream { get; set; }
        }
    }
}
