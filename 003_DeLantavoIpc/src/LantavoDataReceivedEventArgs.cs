namespace De.Lantavo.Ipc {
    using System;

    /// <summary>
    /// A command or reply read from the pipe.
    /// </summary>
    public class LantavoDataReceivedEventArgs : EventArgs {
        /// <summary>
        /// Initializes the event data.
        /// </summary>
        /// <param name="command">The command or reply.</param>
        public LantavoDataReceivedEventArgs(LantavoIpcCommandBase command) {
            this.Command = command;
        }

        /// <summary>
        /// The command or reply.
        /// </summary>
        public LantavoIpcCommandBase Command { get; private set; }
    }
}
