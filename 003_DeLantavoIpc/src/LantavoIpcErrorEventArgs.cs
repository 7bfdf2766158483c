namespace De.Lantavo.Ipc {
    using System;

    /// <summary>
    /// A failure of the pipe.
    /// </summary>
    public class LantavoIpcErrorEventArgs : EventArgs {
        /// <summary>
        /// Initializes the event data.
        /// </summary>
        /// <param name="error">The exception; null when the other side closed the pipe.</param>
        public LantavoIpcErrorEventArgs(Exception error) {
            this.Error = error;
        }

        /// <summary>
        /// The exception; null when the other side closed the pipe.
        /// </summary>
        public Exception Error { get; private set; }
    }
}
