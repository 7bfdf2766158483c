namespace De.Lantavo.Common
{
    using System;
    using System.ServiceModel;

    /// <summary>
    /// Base of the session channels: raises Closed and Faulted with itself as sender and traces
    /// state changes.
    /// </summary>
    public abstract class LantavoCommunicationObjectBase : ILantavoCommunicationObject
    {
        /// <inheritdoc />
        public abstract string SessionId { get; }

        /// <inheritdoc />
        public abstract string RemoteAddress { get; }

        /// <inheritdoc />
        public abstract CommunicationState State { get; }

        /// <inheritdoc />
        public event EventHandler Closed;

        /// <inheritdoc />
        public event EventHandler Faulted;

        /// <inheritdoc />
        public abstract void Close();

        /// <inheritdoc />
        public abstract void Abort();

        /// <summary>
        /// Traces that the channel went into the given state.
        /// </summary>
        /// <param name="state">The new state.</param>
        public void TraceStateChanged(CommunicationState state)
        {
            LantavoTracer.TraceInfo("Channel of session {0} ({1}) changed to {2}.", SessionId, RemoteAddress, state);
        }

        /// <summary>Raises <see cref="Closed"/>.</summary>
        protected void OnClosed()
        {
            LantavoNewToolsPortable.Raise(Closed, this, EventArgs.Empty);
        }

        /// <summary>Raises <see cref="Faulted"/>.</summary>
        protected void OnFaulted()
        {
            LantavoNewToolsPortable.Raise(Faulted, this, EventArgs.Empty);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return LantavoNewToolsPortable.InvariantFormat("{0} [{1}]", SessionId, RemoteAddress);
        }
    }
}
