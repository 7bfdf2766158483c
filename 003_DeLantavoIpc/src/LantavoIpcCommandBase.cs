namespace De.Lantavo.Ipc {
    using System;

    /// <summary>
    /// The base of every command and reply that goes over the pipe between the server and a
    /// graphics engine worker.
    /// </summary>
    [Serializable]
    public abstract class LantavoIpcCommandBase {
        /// <summary>
        /// The id of the request: a command carries its own, a reply the one of the command it answers.
        /// </summary>
        public Guid Info { get; set; }
    }
}
