/*
 * Wraps an inner duplex session listener: opening, closing, aborting and waiting are forwarded to
 * it unchanged, and each channel it accepts comes back as a LantavoCallbackReplyChannel whose
 * manager is this listener. The timeouts passed in go to the base and are also kept to answer
 * IDefaultCommunicationTimeouts directly.
 */
namespace De.Lantavo.Server
{
	#region namespaces

	using System;
	using System.ServiceModel;
	using System.ServiceModel.Channels;

	#endregion namespaces

	/// <summary>
	/// Hands out the session channels of the inner listener as <see cref="LantavoCallbackReplyChannel"/>s.
	/// </summary>
	internal sealed class LantavoCallbackReplyChannelListener : ChannelListenerBase<IDuplexSessionChannel>, IDefaultCommunicationTimeouts
	{
		private readonly IChannelListener<IDuplexSessionChannel> _inner;
		/// <summary>
		/// Read only by the explicit IDefaultCommunicationTimeouts members below; the same object
		/// that the base constructor receives.
		/// </summary>
		private readonly IDefaultCommunicationTimeouts _timeouts;

		public LantavoCallbackReplyChannelListener(IChannelListener<IDuplexSessionChannel> inner, IDefaultCommunicationTimeouts timeouts)
			: base(timeouts)
		{
			_inner = inner;
			_timeouts = timeouts;
		}

		public override Uri Uri => _inner.Uri;

		// The dispatcher takes its timeouts from here; Mono's generic listener base keeps those it is given to itself.
		TimeSpan IDefaultCommunicationTimeouts.CloseTimeout => _timeouts.CloseTimeout;

		TimeSpan IDefaultCommunicationTimeouts.OpenTimeout => _timeouts.OpenTimeout;

		TimeSpan IDefaultCommunicationTimeouts.ReceiveTimeout => _timeouts.ReceiveTimeout;

		TimeSpan IDefaultCommunicationTimeouts.SendTimeout => _timeouts.SendTimeout;

		public override T GetProperty<T>()
		{
			// The inner listener's property wins; the base is asked only when the inner one
			// returns null for that type.
			return _inner.GetProperty<T>() ?? base.GetProperty<T>();
		}

		protected override IDuplexSessionChannel OnAcceptChannel(TimeSpan timeout)
		{
			return Wrap(_inner.AcceptChannel(timeout));
		}

		protected override IAsyncResult OnBeginAcceptChannel(TimeSpan timeout, AsyncCallback callback, object state)
		{
			// The async result belongs to the inner listener, so OnEndAcceptChannel must hand it
			// back to the inner EndAcceptChannel; wrapping happens only there.
			return _inner.BeginAcceptChannel(timeout, callback, state);
		}

		protected override IDuplexSessionChannel OnEndAcceptChannel(IAsyncResult result)
		{
			return Wrap(_inner.EndAcceptChannel(result));
		}

		protected override bool OnWaitForChannel(TimeSpan timeout)
		{
			return _inner.WaitForChannel(timeout);
		}

		protected override IAsyncResult OnBeginWaitForChannel(TimeSpan timeout, AsyncCallback callback, object state)
		{
			return _inner.BeginWaitForChannel(timeout, callback, state);
		}

		protected override bool OnEndWaitForChannel(IAsyncResult result)
		{
			return _inner.EndWaitForChannel(result);
		}

		protected override void OnOpen(TimeSpan timeout)
		{
			_inner.Open(timeout);
		}

		protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
		{
			return _inner.BeginOpen(timeout, callback, state);
		}

		protected override void OnEndOpen(IAsyncResult result)
		{
			_inner.EndOpen(result);
		}

		protected override void OnClose(TimeSpan timeout)
		{
			_inner.Close(timeout);
		}

		protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state)
		{
			return _inner.BeginClose(timeout, callback, state);
		}

		protected override void OnEndClose(IAsyncResult result)
		{
			_inner.EndClose(result);
		}

		protected override void OnAbort()
		{
			_inner.Abort();
		}

		private IDuplexSessionChannel Wrap(IDuplexSessionChannel channel)
		{
			// A null channel from the inner listener passes through as null rather than being
			// wrapped, so callers still see the inner listener's end-of-channels result; every
			// non-null channel gets its own new wrapper.
			return channel == null ? null : new LantavoCallbackReplyChannel(this, channel);
		}
	}
}
