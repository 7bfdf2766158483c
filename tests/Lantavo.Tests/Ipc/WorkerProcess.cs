/*
 * Runs the worker executable as a separate process under xvfb-run and mono and talks to it over a
 * named pipe that the test owns. The constructor creates the pipe server first, then starts the
 * process with the pipe name and waits for the worker to connect. After that, a background thread
 * reads serialized replies into a blocking queue. Send writes commands straight to the pipe, and
 * ReceiveUntil drains the queue. Dispose closes the pipe, waits for the worker to exit and kills
 * it if it does not.
 */
namespace Lantavo.Tests.Ipc
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Pipes;
    using System.Threading;
    using De.Lantavo.Ipc;

    /// <summary>
    /// The worker program started as its own process under Xvfb on a pipe the test owns.
    /// </summary>
    public sealed class WorkerProcess : IDisposable
    {
        /// <summary>
        /// Applies separately to the connection wait and to each single reply in ReceiveUntil, not
        /// to a whole exchange.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        private readonly NamedPipeServerStream _pipe;
        /// <summary>
        /// The reader thread is the only producer and ReceiveUntil the only consumer; nothing marks
        /// the collection complete, so a stalled worker is noticed only through the timeout.
        /// </summary>
        private readonly BlockingCollection<LantavoIpcCommandBase> _replies = new BlockingCollection<LantavoIpcCommandBase>();

        public WorkerProcess()
        {
            // A fresh GUID makes the pipe name unique, so parallel fixtures do not collide.
            string pipeId = "lantavo-test-" + Guid.NewGuid().ToString("N");
            // One instance only, and asynchronous, so the connection wait below can be bounded by
            // a timeout.
            _pipe = new NamedPipeServerStream(pipeId, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            Process = Start(pipeId);
            // If the worker does not connect within 30 s, Dispose closes the pipe and stops the
            // process before the timeout is thrown.
            if (!_pipe.BeginWaitForConnection(null, null).AsyncWaitHandle.WaitOne(Timeout))
            {
                Dispose();
                throw new TimeoutException("The worker did not connect");
            }

            new Thread(() =>
            {
                try
                {
                    LantavoIpcCommandBase reply;
                    // A null from Read ends the loop at end of stream; a broken or disposed pipe
                    // ends it through the empty catch blocks, so the thread exits quietly when the
                    // worker or the test closes the pipe.
                    while ((reply = LantavoIpcSerializer.Read(_pipe)) != null)
                    {
                        _replies.Add(reply);
                    }
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public Process Process { get; }

        /// <summary>Starts the worker exe on a pipe id.</summary>
        public static Process Start(string pipeId)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "De.Lantavo.Ipc.exe");
            // "-a" lets xvfb-run pick a free display; the pipe id is the worker's only argument.
            var start = new ProcessStartInfo("xvfb-run", "-a mono \"" + exe + "\" " + pipeId) { UseShellExecute = false };
            return System.Diagnostics.Process.Start(start);
        }

        public void Send(LantavoIpcCommandBase command)
        {
            LantavoIpcSerializer.Write(_pipe, command);
        }

        /// <summary>The replies up to the first one of the given type.</summary>
        public List<LantavoIpcCommandBase> ReceiveUntil<T>() where T : LantavoIpcCommandBase
        {
            var replies = new List<LantavoIpcCommandBase>();
            while (true)
            {
                // Blocks up to the timeout for the next queued reply; replies of other types that
                // arrive first are kept and returned with the match.
                if (!_replies.TryTake(out var reply, Timeout))
                {
                    throw new TimeoutException("No " + typeof(T).Name + " from the worker");
                }

                replies.Add(reply);
                // With T = LantavoIpcCommandBase every reply matches, so the call returns exactly
                // one reply.
                if (reply is T)
                {
                    return replies;
                }
            }
        }

        public void Dispose()
        {
            _pipe.Dispose();
            // Closing the pipe comes first, then the worker gets 15 s to exit before it is killed.
            if (!Process.WaitForExit(15000))
            {
                Process.Kill();
            }

            Process.Dispose();
        }
    }
}
