/*
 * Runs queued graphics engine commands on a fixed set of background threads, each of which owns at
 * most one worker process reached over its own named pipe. Callers add command parameters to a
 * shared queue that is guarded by a lock and counted by a semaphore. A thread woken by the
 * semaphore takes the entry of highest priority (and, within one priority, the lowest sequence
 * number), converts it into an IPC command and blocks until the worker's reply reader completes
 * it. Replies are matched to the running command by a per-command Guid and passed to the handlers
 * the parameter carries, and the outcome is announced by one of two events. Disposal cancels the
 * waits, ends every registered worker so blocked runs return false, and joins the threads.
 */
namespace De.Lantavo.Server.Logic
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Pipes;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.GraphicsEngine;
    using De.Lantavo.Ipc;
    using Ninject;

    /// <summary>
    /// Runs the server's graphics engine commands in graphics engine workers (De.Lantavo.Ipc.exe):
    /// one worker per engine thread (<see cref="LantavoServerSetting.NumberOfGffThreads"/>), each
    /// started on a named pipe of its own and loaded with the engine on its first command. A worker
    /// runs one command at a time; the queue hands out the commands of higher priority first, and of
    /// one priority the earlier first. The replies of a command go to the handlers its parameter
    /// names; its end raises <see cref="ExecutingCommandFinished"/> or
    /// <see cref="ExecutingCommandError"/>.
    /// </summary>
    public sealed class LantavoGraphicsCoreCommandManager : ILantavoGraphicsCoreCommandManager, IDisposable
    {
        /// <summary>
        /// How long a worker may take to connect to its pipe and to load the engine.
        /// </summary>
        private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Read once at construction; the engine threads and every worker start use its thread
        /// count, idle-kill flag, limits and paths.
        /// </summary>
        private readonly LantavoServerSetting _serverSetting;
        /// <summary>
        /// Pending commands, guarded by locking the list itself; entries leave it only through
        /// TakeNextCommand or ClearAllCommands.
        /// </summary>
        private readonly List<LantavoGraphicsCoreCommand> _queue = new List<LantavoGraphicsCoreCommand>();
        /// <summary>
        /// Released once per added command; a count can outlive its entry when ClearAllCommands
        /// removed that entry, and the engine thread that consumes it then finds nothing.
        /// </summary>
        private readonly SemaphoreSlim _queuedCommands = new SemaphoreSlim(0);
        /// <summary>
        /// Cancelled by Dispose so that threads blocked on the semaphore leave their loop through
        /// OperationCanceledException.
        /// </summary>
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private readonly List<Thread> _threads = new List<Thread>();
        /// <summary>
        /// Every started worker of every engine thread, guarded by its own lock, so that Dispose
        /// can end workers whose threads are blocked inside a run.
        /// </summary>
        private readonly List<Worker> _workers = new List<Worker>();
        /// <summary>
        /// Increased under the queue lock, so each command gets a distinct number that orders
        /// commands of equal priority by arrival.
        /// </summary>
        private long _sequenceNumber;
        private bool _disposed;

        /// <summary>
        /// Creates the manager with one engine thread per <see cref="LantavoServerSetting.NumberOfGffThreads"/>;
        /// the workers start with the first commands.
        /// </summary>
        /// <param name="settingManager">The setting manager.</param>
        [Inject]
        public LantavoGraphicsCoreCommandManager(ILantavoSettingManager settingManager)
        {
            if (settingManager == null)
            {
                throw new ArgumentNullException(nameof(settingManager));
            }

            _serverSetting = settingManager.ServerSetting;
            // At least one thread runs even when the setting is zero or negative: a value of 0
            // gives one thread, a value of 4 gives four.
            int threads = Math.Max(1, _serverSetting.NumberOfGffThreads);
            for (int i = 0; i < threads; i++)
            {
                // Background threads do not keep the process alive; each one starts its own worker
                // later, on demand.
                var thread = new Thread(RunCommands) { IsBackground = true, Name = "LantavoGraphicsCoreCommandManager " + i };
                _threads.Add(thread);
                thread.Start();
            }
        }

        /// <inheritdoc />
        public event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandFinished;

        /// <inheritdoc />
        public event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandError;

        /// <summary>
        /// Starts a graphics engine worker on a pipe: the program itself on Windows, under
        /// <c>xvfb-run -a mono</c> elsewhere, since its message loop needs a display.
        /// </summary>
        /// <param name="pipeId">The name of the pipe the worker connects to.</param>
        /// <returns>The worker process.</returns>
        public static Process StartWorkerProcess(string pipeId)
        {
            // The worker executable is expected next to the server's own binaries.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "De.Lantavo.Ipc.exe");
            // On Unix the worker runs under Mono inside a virtual X display provided by xvfb-run,
            // where -a picks a free display number; the path is quoted so a base directory
            // containing spaces stays one argument.
            ProcessStartInfo start = Environment.OSVersion.Platform == PlatformID.Unix
                ? new ProcessStartInfo("xvfb-run", "-a mono \"" + exe + "\" " + pipeId)
                : new ProcessStartInfo(exe, pipeId);
            // With shell execution off, the executable is started directly with its arguments and
            // CreateNoWindow takes effect.
            start.UseShellExecute = false;
            start.CreateNoWindow = true;
            return Process.Start(start);
        }

        /// <inheritdoc />
        public void AddCommandFromParameter(LantavoGffCommandParameter commandParameter)
        {
            // Adding after disposal is refused because no engine thread would take the command any
            // more.
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (commandParameter == null)
            {
                throw new ArgumentNullException(nameof(commandParameter));
            }

            lock (_queue)
            {
                // The sequence number is read and increased under the lock, so two concurrent adds
                // never share one.
                _queue.Add(new LantavoGraphicsCoreCommand(commandParameter, _sequenceNumber++));
            }

            // Released after the lock, so a woken engine thread already finds the entry in the
            // queue; each release wakes at most one waiting thread.
            _queuedCommands.Release();
        }

        /// <inheritdoc />
        public int ClearAllCommands(Func<LantavoGraphicsCoreCommand, bool> predicate)
        {
            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            lock (_queue)
            {
                // Removed entries keep their semaphore counts, and the threads that consume them
                // find nothing and loop. Returns how many entries were removed, 0 when none
                // matched.
                return _queue.RemoveAll(x => predicate(x));
            }
        }

        /// <summary>
        /// Stops the engine threads and ends the workers; queued commands are dropped.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Set before the workers are ended, so a worker that StartWorker creates concurrently
            // is disposed there instead of being registered.
            _disposed = true;
            // Wakes the threads waiting for commands; a thread inside a run is instead freed by
            // ending its worker below.
            _stop.Cancel();
            // Ending the workers ends the commands the threads wait for.
            lock (_workers)
            {
                _workers.ForEach(x => x.Dispose());
                _workers.Clear();
            }

            foreach (Thread thread in _threads)
            {
                // Each thread gets at most five seconds; a thread that is still busy is left
                // running, and as a background thread it does not hold the process open.
                thread.Join(TimeSpan.FromSeconds(5));
            }
        }

        /// <summary>
        /// The loop of one engine thread: takes the next command and runs it in the thread's worker,
        /// which is started when there is none or the last one ended.
        /// </summary>
        private void RunCommands()
        {
            // The worker lives across loop iterations and is reused while its pipe stays open.
            Worker worker = null;
            try
            {
                while (true)
                {
                    // Blocks until a command is added or Dispose cancels the token; cancellation
                    // throws OperationCanceledException and ends the loop.
                    _queuedCommands.Wait(_stop.Token);
                    LantavoGraphicsCoreCommand command = TakeNextCommand();
                    if (command == null)
                    {
                        // removed by ClearAllCommands
                        continue;
                    }

                    bool success = false;
                    try
                    {
                        // A worker is started on the first command, after an idle kill, and after
                        // the previous one lost its pipe; a dead worker is disposed first, so its
                        // process is waited for or killed.
                        if (worker == null || !worker.IsAlive)
                        {
                            worker?.Dispose();
                            worker = StartWorker();
                        }

                        // Blocks this thread until the worker reports the command's end, the pipe
                        // closes, or the worker is disposed.
                        success = worker.Run(command.CommandParameter);
                    }
                    catch (Exception exception)
                    {
                        // A worker that fails to start (connect or load timeout, or disposal)
                        // lands here; success stays false, so the error event is raised.
                        LantavoTracer.TraceException(exception, "Graphics engine command {0} failed", command.CommandType);
                    }

                    // With idle engines to be killed, the worker ends as soon as no command is
                    // queued, and the next command pays for a new start of up to two start
                    // timeouts.
                    if (_serverSetting.GffKillIdleGraphicsEngines && worker != null && QueueIsEmpty())
                    {
                        worker.Dispose();
                        worker = null;
                    }

                    // Raised after the idle check, both for successful and failed commands,
                    // including those whose worker could not start.
                    RaiseEnd(command.CommandParameter, success);
                }
            }
            catch (OperationCanceledException)
            {
                // disposed
            }
        }

        private LantavoGraphicsCoreCommand TakeNextCommand()
        {
            lock (_queue)
            {
                // Takes the highest priority first, then the lowest sequence number: entries with
                // priorities 2, 5, 5 and sequence numbers 0, 1, 2 are taken in the order 1, 2, 0.
                // Each take scans the whole queue.
                LantavoGraphicsCoreCommand next = _queue
                    .OrderByDescending(x => x.CommandParameter.Priority)
                    .ThenBy(x => x.SequenceNumber)
                    .FirstOrDefault();
                // Null when ClearAllCommands emptied the queue before this thread got its turn.
                if (next != null)
                {
                    _queue.Remove(next);
                }

                return next;
            }
        }

        /// <summary>
        /// The answer holds only while the lock is held; another thread may add a command right
        /// after.
        /// </summary>
        private bool QueueIsEmpty()
        {
            lock (_queue)
            {
                return _queue.Count == 0;
            }
        }

        private Worker StartWorker()
        {
            // Render options come from the static PostScript settings, and limits and paths from
            // the server setting; a worker loads the engine with them once, at its start.
            var init = new LantavoIpcCommandInit
            {
                TextAlphaBits = LantavoPsSetting.TextAlphaBits,
                GraphicsAlphaBits = LantavoPsSetting.GraphicsAlphaBits,
                AlignToPixels = LantavoPsSetting.AlignToPixels,
                MinimumLineWidthMode = LantavoPsSetting.MinimumLineWidthMode,
                SuppressDelayBind = LantavoPsSetting.SuppressDelayBind,
                MaximumTextRenderSize = _serverSetting.MaximumTextRenderSize,
                UseCheckGamut2 = _serverSetting.UseCheckGamutEx,
                GraphicsEnginePath = AppDomain.CurrentDomain.BaseDirectory,
                GraphicsEngineDataPath = _serverSetting.GraphicsEngineDataPath,
                GraphicsEngineDebugPath = _serverSetting.GraphicsEngineDebugPath,
                VerboseMode = _serverSetting.GffVerboseMode,
            };
            // Blocks for up to two start timeouts, one while the worker connects and one while it
            // loads, and throws if either fails.
            var worker = new Worker(init);
            lock (_workers)
            {
                // Checked under the same lock that Dispose holds while ending workers, so no
                // worker registers after that sweep.
                if (_disposed)
                {
                    worker.Dispose();
                    throw new ObjectDisposedException(GetType().FullName);
                }

                // Workers whose pipe closed or that were disposed, including those of other
                // threads, are dropped before the new one is added.
                _workers.RemoveAll(x => !x.IsAlive);
                _workers.Add(worker);
            }

            return worker;
        }

        private void RaiseEnd(LantavoGffCommandParameter commandParameter, bool success)
        {
            // A throwing subscriber is traced, so the engine thread's loop continues.
            try
            {
                (success ? ExecutingCommandFinished : ExecutingCommandError)?.Invoke(this, new LantavoExecutingCommandEventArgs(commandParameter));
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// One worker process and its pipe; it runs one command at a time.
        /// </summary>
        private sealed class Worker : IDisposable
        {
            /// <summary>
            /// Server end of the pipe; the instance limit of 1 allows a single client, the worker,
            /// to connect.
            /// </summary>
            private readonly NamedPipeServerStream _pipe;
            private readonly Process _process;
            private readonly object _writeLock = new object();
            /// <summary>
            /// Completion of the command in flight; each Begin replaces it, and the reply reader, a
            /// failed write or Dispose completes it.
            /// </summary>
            private TaskCompletionSource<bool> _end;
            /// <summary>
            /// Id of the command in flight; replies that carry another id are dropped.
            /// </summary>
            private Guid _requestId;
            private LantavoGffCommandParameter _commandParameter;
            /// <summary>
            /// Volatile because the reply reader thread sets it while the engine thread reads it
            /// through IsAlive.
            /// </summary>
            private volatile bool _pipeClosed;
            private bool _disposed;

            /// <summary>
            /// Starts the worker on a new pipe and loads the engine in it.
            /// </summary>
            public Worker(LantavoIpcCommandInit init)
            {
                // A new Guid in N format (32 hex digits) keeps pipe names distinct across workers
                // and restarts.
                string pipeId = "lantavo-gff-" + Guid.NewGuid().ToString("N");
                _pipe = new NamedPipeServerStream(pipeId, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                _process = StartWorkerProcess(pipeId);
                // Waits at most StartTimeout (30 s) for the worker to connect; on timeout the pipe
                // is closed and the process is waited for or killed before the exception is
                // thrown.
                if (!_pipe.BeginWaitForConnection(null, null).AsyncWaitHandle.WaitOne(StartTimeout))
                {
                    Dispose();
                    throw new LantavoGffCallFailedException(LantavoNewToolsPortable.ExceptionFormat("The graphics engine worker did not connect to the pipe {0}", pipeId));
                }

                // The reader starts before the init command is sent, because the init's completion
                // arrives through it.
                new Thread(ReadReplies) { IsBackground = true, Name = "LantavoGraphicsCoreCommandManager " + pipeId }.Start();
                // The init gets its own id, so its replies are matched like those of any command;
                // with a null parameter, only a finished or an error reply can complete it.
                init.Info = Guid.NewGuid();
                Task<bool> loaded = Begin(init, null);
                // Fails when loading takes longer than StartTimeout or reports failure; Result is
                // read only after Wait has returned true.
                if (!loaded.Wait(StartTimeout) || !loaded.Result)
                {
                    Dispose();
                    throw new LantavoGffCallFailedException("The graphics engine worker did not load the engine");
                }
            }

            /// <summary>
            /// True while the pipe to the worker is open.
            /// </summary>
            public bool IsAlive => !_disposed && !_pipeClosed;

            /// <summary>
            /// Sends the command of a parameter and waits for its end.
            /// </summary>
            /// <returns>True when the command ran successfully.</returns>
            public bool Run(LantavoGffCommandParameter commandParameter)
            {
                // Parameter types without a mapping fail at once, without touching the pipe.
                LantavoIpcCommandBase command = ToIpcCommand(commandParameter);
                if (command == null)
                {
                    LantavoTracer.TraceError("The graphics engine worker does not run commands of {0}", commandParameter.GetType().Name);
                    return false;
                }

                command.Info = Guid.NewGuid();
                // Blocks on the task; Dispose or a closed pipe completes it with false, so a dying
                // worker makes this return false.
                return Begin(command, commandParameter).Result;
            }

            public void Dispose()
            {
                if (_disposed)
                {
                    return;
                }

                // Set first, so IsAlive turns false before the pipe closes and a second call
                // returns at once.
                _disposed = true;
                // Closing the pipe ends the worker.
                _pipe.Dispose();
                // Frees an engine thread blocked in Run; TrySetResult leaves an already completed
                // task unchanged.
                _end?.TrySetResult(false);
                if (_process != null)
                {
                    // Gives the process ten seconds to exit after its pipe has closed, then kills
                    // it.
                    if (!_process.WaitForExit(10000))
                    {
                        try
                        {
                            _process.Kill();
                        }
                        catch (InvalidOperationException)
                        {
                            // already ended
                        }
                    }

                    _process.Dispose();
                }
            }

            private static LantavoIpcCommandBase ToIpcCommand(LantavoGffCommandParameter commandParameter)
            {
                // Maps each parameter type to its IPC command by type pattern; a type not listed
                // here yields null, and Run then fails the command.
                switch (commandParameter)
                {
                    case LantavoGffCommandParameterSizeDetect sizeDetect:
                        return new LantavoIpcCommandSizeDetect
                        {
                            InputFile = sizeDetect.InputFile,
                            DoExtendedDetection = sizeDetect.DoExtendedDetection,
                            DoDetectColor = sizeDetect.DoDetectColor,
                        };
                    case LantavoGffCommandParameterPreview preview:
                        return new LantavoIpcCommandPreview
                        {
                            InputFile = preview.InputFile,
                            FileType = preview.FileType,
                            ImageDataFormat = preview.ImageDataFormat,
                            PageIndex = preview.PageIndex,
                            Rectangle = preview.Rectangle,
                            PreviewWidth = preview.PreviewWidth,
                            PreviewHeight = preview.PreviewHeight,
                            OutputFile = preview.OutputFile,
                            Resolution = preview.Resolution,
                            // the bits of the RGB preview the engine writes
                            DataWidth = 24,
                        };
                    // The tiles are copied into a new list, so the command does not share the
                    // parameter's collection; a null list stays null.
                    case LantavoGffCommandParameterPreviewTiles tiles:
                        return new LantavoIpcCommandPreviewTile
                        {
                            InputFile = tiles.InputFile,
                            FileType = tiles.FileType,
                            ColorSpace = tiles.ColorSpace,
                            ImageDataFormat = tiles.ImageDataFormat,
                            PageIndex = tiles.PageIndex,
                            Rectangle = tiles.Rectangle,
                            PreviewWidth = tiles.PreviewWidth,
                            PreviewHeight = tiles.PreviewHeight,
                            Tiles = tiles.Tiles?.ToList(),
                            Resolution = tiles.Resolution,
                            OutputResolution = tiles.OutputResolution,
                            HpglSetting = tiles.HpglSetting,
                            PsSetting = tiles.PsSetting,
                            FileFormatSetting = tiles.FileFormatSetting,
                            StampSetting = tiles.StampSetting,
                            StampExtraOffset = tiles.StampExtraOffset,
                            ColorMode = tiles.ColorMode,
                            ScanPassCache = tiles.ScanPassCache,
                            IccContainer = tiles.IccContainer,
                            ScanQualitySetting = tiles.ScanQualitySetting,
                            PrintQualitySetting = tiles.PrintQualitySetting,
                            OutputSizeToCurrentSizeRatio = tiles.OutputSizeToCurrentSizeRatio,
                            Scaling = tiles.Scaling,
                        };
                    case LantavoGffCommandParameterScanProcessing scanProcessing:
                        return new LantavoIpcCommandScanProcessing
                        {
                            InputFile = scanProcessing.InputFile,
                            JobFile = scanProcessing.JobFile,
                            OutputFile = scanProcessing.OutputFile,
                            ExtractedIccProfileFileName = scanProcessing.ExtractedIccProfileFileName,
                            StampSetting = scanProcessing.StampSetting,
                            DoDemoStamp = scanProcessing.DoDemoStamp,
                            AdditionalBorder = scanProcessing.AdditionalBorder,
                            DoAppend = scanProcessing.DoAppend,
                        };
                    default:
                        return null;
                }
            }

            private Task<bool> Begin(LantavoIpcCommandBase command, LantavoGffCommandParameter commandParameter)
            {
                // Continuations run asynchronously, so completing the task on the reader thread
                // does not run waiting code inline on it.
                var end = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                // The parameter, id and completion are set before the write, so a reply that
                // arrives right after it already finds them.
                _commandParameter = commandParameter;
                _requestId = command.Info;
                _end = end;
                // A closed pipe fails the command immediately instead of attempting a write.
                if (!IsAlive)
                {
                    end.TrySetResult(false);
                    return end.Task;
                }

                try
                {
                    // A write that throws fails only this command; whether the pipe counts as gone
                    // is decided by the reader.
                    Write(command);
                }
                catch (Exception exception)
                {
                    LantavoTracer.TraceException(exception, "Sending {0} to the graphics engine worker failed", command.GetType().Name);
                    end.TrySetResult(false);
                }

                return end.Task;
            }

            private void Write(LantavoIpcCommandBase command)
            {
                // Writes come from the engine thread and, for interrupts, from the reader thread;
                // the lock keeps their messages from interleaving on the pipe.
                lock (_writeLock)
                {
                    LantavoIpcSerializer.Write(_pipe, command);
                }
            }

            private void ReadReplies()
            {
                try
                {
                    LantavoIpcCommandBase reply;
                    // Reads one message at a time until the serializer returns null; each is
                    // handled on this thread in arrival order.
                    while ((reply = LantavoIpcSerializer.Read(_pipe)) != null)
                    {
                        // Drops replies of earlier commands, such as late progress of a command
                        // that has already ended.
                        if (reply.Info != _requestId)
                        {
                            continue;
                        }

                        // A failing handler of the caller must not end the reading.
                        try
                        {
                            HandleReply(reply);
                        }
                        catch (Exception exception) when (!(exception is IOException || exception is ObjectDisposedException))
                        {
                            LantavoTracer.TraceException(exception);
                        }
                    }
                }
                catch (Exception exception) when (exception is IOException || exception is ObjectDisposedException || exception is InvalidOperationException)
                {
                    // Pipe errors end the reading as a closed pipe would; other exception types
                    // are not caught here.
                    LantavoTracer.TraceExceptionMessageAndType(exception, "The pipe to the graphics engine worker failed");
                }

                // The worker ended: the running command fails.
                _pipeClosed = true;
                // This thread then ends; because IsAlive is now false, the engine thread's next
                // command starts a new worker.
                _end?.TrySetResult(false);
            }

            private void HandleReply(LantavoIpcCommandBase reply)
            {
                // Read once, so every branch uses the same parameter even if Begin replaces it
                // meanwhile.
                LantavoGffCommandParameter commandParameter = _commandParameter;
                switch (reply)
                {
                    case LantavoIpcReplyProgress progress:
                        if (commandParameter?.ProgressEventHandler != null)
                        {
                            var eventArgs = new LantavoExecutingCommandProgressEventArgs(commandParameter, progress.Progress);
                            commandParameter.ProgressEventHandler(this, eventArgs);
                            // The interrupt carries the progress reply's id, which is the running
                            // command's id.
                            if (eventArgs.DoInterrupt)
                            {
                                Write(new LantavoIpcCommandInterruptGff { Info = progress.Info });
                            }
                        }

                        break;
                    case LantavoIpcReplySizeDetect sizeDetect when commandParameter is LantavoGffCommandParameterSizeDetect sizeDetectParameter:
                        // A finished size detection completes the command as successful by itself;
                        // a finished reply arriving later leaves that result unchanged.
                        if (sizeDetect.Finished)
                        {
                            sizeDetectParameter.LogFile = sizeDetect.LogFile;
                            sizeDetectParameter.SizeDetectFinishedEventHandler?.Invoke(this, new LantavoFileDetailDetectEventArgs(sizeDetect.FileDetail, sizeDetectParameter.Tag, sizeDetect.LogFile));
                            _end.TrySetResult(true);
                        }
                        else
                        {
                            // An unfinished reply passes the details detected so far to the init
                            // handler without completing the command.
                            sizeDetectParameter.SizeDetectInitEventHandler?.Invoke(this, new LantavoFileDetailDetectEventArgs(sizeDetect.FileDetail, sizeDetectParameter.Tag, sizeDetect.LogFile));
                        }

                        break;
                    // Page details reach only size detection commands; for any other command this
                    // reply is ignored.
                    case LantavoIpcReplyPageDetail pageDetail when commandParameter is LantavoGffCommandParameterSizeDetect sizeDetectParameter:
                        sizeDetectParameter.SizeDetectPageFinishedEventHandler?.Invoke(this, new LantavoPageDetailDetectEventArgs(pageDetail.PageDetail, pageDetail.Index, sizeDetectParameter.Tag));
                        break;
                    case LantavoIpcReplyCommandFinished finished:
                        if (commandParameter != null)
                        {
                            // The init has no parameter, so its log file is not kept.
                            commandParameter.LogFile = finished.LogFile;
                        }

                        // The worker's own success flag decides between the finished and the error
                        // event.
                        _end.TrySetResult(finished.Success);
                        break;
                    case LantavoIpcReplyError error:
                        LantavoTracer.TraceExceptionMessageAndType(error.Error, "The graphics engine worker reported an error");
                        // An error reply fails the command; reply types not matched by any branch
                        // are ignored.
                        _end.TrySetResult(false);
                        break;
                }
            }
        }
    }
}
