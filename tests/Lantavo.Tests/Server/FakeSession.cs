/*
 * Stands in for a logged-on client session in server tests: the session gives the server an
 * in-memory channel and a callback object made by a remoting proxy, so every callback the server
 * makes ends up in one of two blocking queues that a test can take from with a timeout.
 * ServiceInformChanges calls go to InformedChanges with their changes argument, and all other
 * callback calls go to Callbacks with their name and arguments. The channel only tracks an opened
 * or closed state and calls the base OnClosed when it is closed or aborted.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Concurrent;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Proxies;
    using System.ServiceModel;
    using De.Lantavo.Common;
    using De.Lantavo.Server;

    /// <summary>A client session whose channel and callback stay in memory.</summary>
    internal sealed class FakeSession : LantavoSessionInfo
    {
        /// <summary>
        /// Creates a fresh FakeChannel and hands it through the private constructor, so the base
        /// session and the FakeChannel property hold the same channel object.
        /// </summary>
        public FakeSession(Guid clientId, LantavoClientTypes clientType)
            : this(clientId, clientType, new FakeChannel())
        {
        }

        private FakeSession(Guid clientId, LantavoClientTypes clientType, FakeChannel channel)
            : base(clientId, clientType, channel)
        {
            FakeChannel = channel;
        }

        /// <summary>
        /// Exposed so a test can set StateValue on, or close, the very channel the base session
        /// holds.
        /// </summary>
        public FakeChannel FakeChannel { get; }

        public BlockingCollection<LantavoChanges> InformedChanges { get; } = new BlockingCollection<LantavoChanges>();

        /// <summary>Every other callback the server made: its name and arguments.</summary>
        public BlockingCollection<(string name, object[] args)> Callbacks { get; } = new BlockingCollection<(string, object[])>();

        /// <summary>
        /// Each call returns a new transparent proxy over this session, but all of them add to the
        /// same two queues, so it does not matter which one the server keeps.
        /// </summary>
        public override ILantavoServiceCallback GetCallbackChannel()
        {
            return (ILantavoServiceCallback)new CallbackProxy(this).GetTransparentProxy();
        }

        /// <summary>Records the changes the server sends and every other callback.</summary>
        private sealed class CallbackProxy : RealProxy
        {
            private readonly FakeSession _session;

            public CallbackProxy(FakeSession session)
                : base(typeof(ILantavoServiceCallback))
            {
                _session = session;
            }

            /// <summary>
            /// Expects ServiceInformChanges to carry the changes as its first argument; every other
            /// method is recorded as-is, whatever its signature.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                if (call.MethodName == nameof(ILantavoServiceCallback.ServiceInformChanges))
                {
                    _session.InformedChanges.Add((LantavoChanges)call.Args[0]);
                }
                else
                {
                    _session.Callbacks.Add((call.MethodName, call.Args));
                }
                // Every callback returns null with no out arguments and keeps the caller's logical
                // call context.
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
        }
    }

    /// <summary>A session channel that only changes its state.</summary>
    internal sealed class FakeChannel : LantavoCommunicationObjectBase
    {
        private static int _lastSessionId;
        /// <summary>
        /// An interlocked increment on a static counter gives each channel in the process a
        /// distinct id such as session-1 or session-2, even when tests build sessions in parallel.
        /// </summary>
        private readonly string _sessionId = "session-" + System.Threading.Interlocked.Increment(ref _lastSessionId);

        public override string SessionId => _sessionId;

        public override string RemoteAddress => "127.0.0.1";

        public override CommunicationState State => StateValue;

        /// <summary>
        /// Settable, so a test can put the channel into any state without calling Close.
        /// </summary>
        public CommunicationState StateValue { get; set; } = CommunicationState.Opened;

        public override void Close()
        {
            StateValue = CommunicationState.Closed;
            OnClosed();
        }

        /// <summary>
        /// Abort does the same as Close: the state becomes Closed and OnClosed runs.
        /// </summary>
        public override void Abort()
        {
            StateValue = CommunicationState.Closed;
            OnClosed();
        }
    }
}
