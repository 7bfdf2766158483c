namespace De.Lantavo.Server
{
	#region namespaces

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.ServiceModel;
	using System.ServiceModel.Channels;
	using System.Threading;
	using System.Threading.Tasks;

	#endregion namespaces

	/// <summary>
	/// The service side of a session channel that sorts what the client sends: a message that relates to another one is
	/// the reply to a callback and goes to the callback waiting for it (<see cref="Receive(TimeSpan)"/>, which is how a
	/// callback waits for its reply); every other message is a request of the client and goes to the service's
	/// dispatcher (<see cref="TryReceive"/>, <see cref="BeginTryReceive"/>, <see cref="WaitForMessage"/>).
	/// </summary>
	internal sealed class LantavoCallbackReplyChannel : ChannelBase, IDuplexSessionChannel
	{
		private readonly IDuplexSessionChannel _inner;
		private readonly object _lock = new object();
		private readonly Queue<Message> _requests = new Queue<Message>();
		private readonly Dictionary<string, Message> _replies = new Dictionary<string, Message>();
		private readonly ThreadLocal<string> _awaitedReply = new ThreadLocal<string>();
		private bool _ended;

		public LantavoCallbackReplyChannel(ChannelManagerBase manager, IDuplexSessionChannel inner)
			: base(manager)
		{
			_inner = inner;
			_inner.Faulted += (sender, e) => Fault();
		}

		public IDuplexSession Session => _inner.Session;

		public EndpointAddress LocalAddress => _inner.LocalAddress;

		public EndpointAddress RemoteAddress => _inner.RemoteAddress;

		public Uri Via => _inner.Via;

		public override T GetProperty<T>()
		{
			return _inner.GetProperty<T>() ?? base.GetProperty<T>();
		}

		public void Send(Message message)
		{
			Send(message, DefaultSendTimeout);
		}

		public void Send(Message message, TimeSpan timeout)
		{
			Remember(message);
			_inner.Send(message, timeout);
		}

		public IAsyncResult BeginSend(Message message, AsyncCallback callback, object state)
		{
			return BeginSend(message, DefaultSendTimeout, callback, state);
		}

		public IAsyncResult BeginSend(Message message, TimeSpan timeout, AsyncCallback callback, object state)
		{
			Remember(message);
			return _inner.BeginSend(message, timeout, callback, state);
		}

		public void EndSend(IAsyncResult result)
		{
			_inner.EndSend(result);
		}

		/// <summary>
		/// Waits for the reply to the request this thread sent last (any reply if it sent none).
		/// </summary>
		public Message Receive()
		{
			return Receive(DefaultReceiveTimeout);
		}

		/// <summary>
		/// Waits for the reply to the request this thread sent last (any reply if it sent none).
		/// </summary>
		public Message Receive(TimeSpan timeout)
		{
			var awaited = _awaitedReply.Value;
			_awaitedReply.Value = null;
			lock (_lock)
			{
				string key = null;
				if (!WaitUntil(timeout, () => (key = awaited != null ? (_replies.ContainsKey(awaited) ? awaited : null) : _replies.Keys.FirstOrDefault()) != null || _ended))
				{
					throw new TimeoutException("No reply to the callback came within " + timeout + ".");
				}

				if (key == null)
				{
					throw new CommunicationObjectAbortedException("The session ended before the reply to the callback came.");
				}

				var reply = _replies[key];
				_replies.Remove(key);
				return reply;
			}
		}

		public IAsyncResult BeginReceive(AsyncCallback callback, object state)
		{
			return BeginReceive(DefaultReceiveTimeout, callback, state);
		}

		public IAsyncResult BeginReceive(TimeSpan timeout, AsyncCallback callback, object state)
		{
			return Begin(() => Receive(timeout), callback, state);
		}

		public Message EndReceive(IAsyncResult result)
		{
			return ((Task<Message>)result).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Takes the client's next request; true with null when the session has ended.
		/// </summary>
		public bool TryReceive(TimeSpan timeout, out Message message)
		{
			lock (_lock)
			{
				var received = WaitUntil(timeout, () => _requests.Count > 0 || _ended);
				message = received && _requests.Count > 0 ? _requests.Dequeue() : null;
				return received;
			}
		}

		public IAsyncResult BeginTryReceive(TimeSpan timeout, AsyncCallback callback, object state)
		{
			return Begin(() => TryReceive(timeout, out var message) ? Tuple.Create(message) : null, callback, state);
		}

		public bool EndTryReceive(IAsyncResult result, out Message message)
		{
			var received = ((Task<Tuple<Message>>)result).GetAwaiter().GetResult();
			message = received?.Item1;
			return received != null;
		}

		public bool WaitForMessage(TimeSpan timeout)
		{
			lock (_lock)
			{
				return WaitUntil(timeout, () => _requests.Count > 0 || _ended);
			}
		}

		public IAsyncResult BeginWaitForMessage(TimeSpan timeout, AsyncCallback callback, object state)
		{
			return Begin(() => WaitForMessage(timeout), callback, state);
		}

		public bool EndWaitForMessage(IAsyncResult result)
		{
			return ((Task<bool>)result).GetAwaiter().GetResult();
		}

		protected override void OnOpen(TimeSpan timeout)
		{
			if (_inner.State == CommunicationState.Created)
			{
				_inner.Open(timeout);
			}

			new Thread(Pump) { IsBackground = true, Name = "Lantavo session " + _inner.Session?.Id }.Start();
		}

		protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
		{
			return Begin(() => { OnOpen(timeout); return true; }, callback, state);
		}

		protected override void OnEndOpen(IAsyncResult result)
		{
			((Task<bool>)result).GetAwaiter().GetResult();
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

		private static Task<T> Begin<T>(Func<T> work, AsyncCallback callback, object state)
		{
			var task = Task.Factory.StartNew(x => work(), state, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
			if (callback != null)
			{
				task.ContinueWith(x => callback(x), TaskScheduler.Default);
			}

			return task;
		}

		private void Remember(Message message)
		{
			if (message.Headers.RelatesTo == null && message.Headers.MessageId != null && message.Headers.ReplyTo != null)
			{
				_awaitedReply.Value = message.Headers.MessageId.ToString();
			}
		}

		/// <summary>
		/// Reads what the client sends and sorts it, until the session ends or fails.
		/// </summary>
		private void Pump()
		{
			try
			{
				while (true)
				{
					// The longest wait a socket takes (Mono's channel hands it on as milliseconds in an int).
					if (!_inner.TryReceive(TimeSpan.FromMilliseconds(int.MaxValue), out var message))
					{
						continue;
					}

					lock (_lock)
					{
						if (message == null)
						{
							_ended = true;
						}
						else if (message.Headers.RelatesTo != null)
						{
							_replies[message.Headers.RelatesTo.ToString()] = message;
						}
						else
						{
							_requests.Enqueue(message);
						}

						Monitor.PulseAll(_lock);
					}

					if (message == null)
					{
						return;
					}
				}
			}
			catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException || ex is InvalidOperationException || ex is System.IO.IOException)
			{
				lock (_lock)
				{
					_ended = true;
					Monitor.PulseAll(_lock);
				}
			}
		}

		/// <summary>
		/// Waits, holding the lock, until the condition holds, at most for the timeout; false when it ran out.
		/// </summary>
		private bool WaitUntil(TimeSpan timeout, Func<bool> condition)
		{
			var until = timeout >= TimeSpan.FromDays(1) ? DateTime.MaxValue : DateTime.UtcNow + timeout;
			while (!condition())
			{
				var left = until == DateTime.MaxValue ? Timeout.InfiniteTimeSpan : until - DateTime.UtcNow;
				if (left != Timeout.InfiniteTimeSpan && left <= TimeSpan.Zero)
				{
					return false;
				}

				Monitor.Wait(_lock, left);
			}

			return true;
		}
	}
}
