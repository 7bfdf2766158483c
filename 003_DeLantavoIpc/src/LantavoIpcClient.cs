namespace De.Lantavo.Ipc {
    using System;
    using System.IO.Pipes;
    using System.Threading;
    using De.Lantavo.Common;

    /// <summary>
    /// The worker's end of the named pipe the server opens for it: connects to the pipe, reads the
    /// commands on its own thread and sends the replies.
    /// </summary>
    public class LantavoIpcClient : IDisposable {
        /// <summary>
        /// How long the client waits for the server's pipe, in milliseconds.
        /// </summary>
        public const int ConnectTimeout = 5000;

        private readonly string _pipeId;
        private readonly object _writeLock = new object();
        private NamedPipeClientStream _pipe;

        /// <summary>
        /// Initializes the client of a pipe; nothing is connected until <see cref="StartListeningThread"/>.
        /// </summary>
        /// <param name="pipeId">The name of the server's pipe.</param>
        public LantavoIpcClient(string pipeId) {
            this._pipeId = pipeId;
        }

        /// <summary>
        /// Raised on the listening thread with each command read.
        /// </summary>
        public event EventHandler<LantavoDataReceivedEventArgs> DataReceived;

        /// <summary>
        /// Raised when reading or writing fails; the error is null when the server closed the pipe.
        /// </summary>
        public event EventHandler<LantavoIpcErrorEventArgs> PipeReadWriteError;

        /// <summary>
        /// Raised when the pipe could not be connected.
        /// </summary>
        public event EventHandler<LantavoIpcErrorEventArgs> ConnectionFailed;

        /// <summary>
        /// Starts the thread that connects to the pipe and reads the commands until the pipe ends.
        /// </summary>
        public void StartListeningThread() {
            new Thread(this.Listen) { IsBackground = true, Name = "LantavoIpcClient " + this._pipeId }.Start();
        }

        /// <summary>
        /// Sends a command or reply; a failure raises <see cref="PipeReadWriteError"/>.
        /// </summary>
        /// <param name="command">The command or reply.</param>
        public void SendCommand(LantavoIpcCommandBase command) {
            try {
                lock (this._writeLock) {
                    if (this._pipe == null || !this._pipe.IsConnected) {
                        throw new InvalidOperationException("The pipe " + this._pipeId + " is not connected");
                    }

                    LantavoIpcSerializer.Write(this._pipe, command);
                }
            } catch (Exception ex) {
                this.PipeReadWriteError?.Invoke(this, new LantavoIpcErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// Closes the pipe.
        /// </summary>
        public void Dispose() {
            lock (this._writeLock) {
                this._pipe?.Dispose();
            }
        }

        private void Listen() {
            var pipe = new NamedPipeClientStream(".", this._pipeId, PipeDirection.InOut);
            try {
                pipe.Connect(ConnectTimeout);
            } catch (Exception ex) {
                pipe.Dispose();
                this.ConnectionFailed?.Invoke(this, new LantavoIpcErrorEventArgs(ex));
                return;
            }

            lock (this._writeLock) {
                this._pipe = pipe;
            }

            try {
                LantavoIpcCommandBase command;
                while ((command = LantavoIpcSerializer.Read(pipe)) != null) {
                    this.DataReceived?.Invoke(this, new LantavoDataReceivedEventArgs(command));
                }

                this.PipeReadWriteError?.Invoke(this, new LantavoIpcErrorEventArgs(null));
            } catch (Exception ex) {
                LantavoTracer.TraceException(ex);
                this.PipeReadWriteError?.Invoke(this, new LantavoIpcErrorEventArgs(ex));
            }
        }
    }
}
