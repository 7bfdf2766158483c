using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using De.Lantavo.Common;

namespace De.Lantavo.Server.Logic
{
	/// <summary>
	/// Controls and administrates all sessions of connected clients. In particular registers LogOn and LogOff of clients using the service.
	/// </summary>
    public class LantavoSessionManager : ILantavoSessionManager, ILantavoSessionManager<ILantavoServiceCallback>, IDisposable
	{
		/// <summary>
		/// Period in milliseconds between timer ticks that start the send-changes worker; it is
		/// used both as the first delay and as the repeat interval.
		/// </summary>
		private const uint _interval = 1000;

		private readonly Dictionary<Guid, LantavoSessionInfo> _clientInfoDict = new Dictionary<Guid, LantavoSessionInfo>();
		/// <summary>
		/// Instance of lock used to protect the critical section around the client info dictionary.
		/// </summary>
		private ReaderWriterLockSlim _dictionaryLockSlim = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		private bool _initialized;
		private bool _disposed;
		private System.ComponentModel.BackgroundWorker _sendChangesThread;
		/// <summary>
		/// Timer used to trigger the send changes thread.
		/// </summary>
		private Timer _sendChangesThreadTimer;
		/// <summary>
		/// Counter that identifies client receiving immediate updates.
		/// </summary>
		private int _nextUserClientToBeInformedPosition;

		/// <summary>
		/// Gets the reason for the service to be fully or partially shut down by the service controller
		/// </summary>
		public LantavoShutdownReason? ShutdownReason { get; private set; }

		/// <summary>
		/// Occurs when a client logs off after communicating with this service.
		/// </summary>
		public event EventHandler<LantavoClientLogOnOffEventArgs> ClientLogOff;

		/// <summary>
		/// Raises the <see cref="ClientLogOff"/> event.
		/// </summary>
		/// <param name="e">The event data.</param>
		private void OnClientLogOff(LantavoClientLogOnOffEventArgs e)
		{
			LantavoNewToolsPortable.Raise(ClientLogOff, this, e);
		}

		/// <summary>
		/// Occurs when a client logs on after communicating with this service.
		/// </summary>
		public event EventHandler<LantavoClientLogOnOffEventArgs> ClientLogOn;

		/// <summary>
		/// Raises the <see cref="ClientLogOn"/> event.
		/// </summary>
		/// <param name="e">The event data.</param>
		private void OnClientLogOn(LantavoClientLogOnOffEventArgs e)
		{
			LantavoNewToolsPortable.Raise(ClientLogOn, this, e);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoSessionManager"/> class.
		/// </summary>
		public LantavoSessionManager()
		{
		}

		/// <summary>
		/// Initializes the session manager.
		/// </summary>
		public void Initialize()
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);

			if (_initialized)
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonAlreadyInitialized, new object[] {GetType().FullName}));

			// prepare worker thread
			System.ComponentModel.BackgroundWorker sendChangesThread = null;
			try
			{
				sendChangesThread = new System.ComponentModel.BackgroundWorker();
				sendChangesThread.WorkerReportsProgress = false;
				sendChangesThread.WorkerSupportsCancellation = true;
				sendChangesThread.RunWorkerCompleted += SendChangesThread_RunWorkerCompleted;
				sendChangesThread.DoWork += SendChangesThread_DoWork;
				_sendChangesThread = sendChangesThread;
				// The local is cleared once ownership moves to the field, so the finally block
				// only disposes the worker when setup threw before handing it over.
				sendChangesThread = null;
			}
			finally
			{
				sendChangesThread?.Dispose();
			}

			// The timer starts only after the worker exists, because each tick uses
			// _sendChangesThread.
			_sendChangesThreadTimer = new Timer(SendChangesThreadTimer_OnTimedEvent, null, _interval, _interval);
			_initialized = true;
		}

		private void PrintCall(string function)
		{
			this._dictionaryLockSlim.EnterUpgradeableReadLock();
			try
			{
				// gather the clients currently known to this class
				var clientInfos = string.Join(";\n\t", _clientInfoDict.Keys.Select(k => $"[ClientId={_clientInfoDict[k].ClientId}" +
				                                                                        $" SessionId={_clientInfoDict[k].SessionId}" +
				                                                                        $" Channel.SessionId={_clientInfoDict[k].Channel.SessionId}" +
				                                                                        $" RemoteAddress={_clientInfoDict[k].Channel.RemoteAddress}" +
				                                                                        $" ClientType={_clientInfoDict[k].ClientType}]"));
				Console.WriteLine($"LantavoSessionManager({this.GetHashCode()}) {function} - clientInfoDict:\n\t{clientInfos}");
			}
			finally
			{
				this._dictionaryLockSlim.ExitUpgradeableReadLock();
			}

		}

		/// <summary>
		/// Registers the LogOn of a client.
		/// </summary>
		public void LogOn(LantavoSessionInfo info)
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);

			if (_initialized == false)
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, new object[] {GetType().FullName}));

			if (info == null)
				throw new ArgumentNullException(nameof(info));

			PrintCall($"LogOn(ClientId={info.ClientId}, ClientType={info.ClientType}, SessionId={info.SessionId} Channel.SessionId={info.Channel?.SessionId??string.Empty})");

			this._dictionaryLockSlim.EnterUpgradeableReadLock();
			try
			{
				// Throws LantavoConcurrentLogOnException while a session with the same ClientId
				// still has an Opened channel, so a duplicate logon is refused before anything is
				// stored. A closed or faulted leftover is shut down and purged first; this runs
				// under the upgradeable lock, which the recursive lock policy lets
				// RemoveDeadClientsFromDictionary enter again.
				CleanUpOldSessionInfo(info); // Logon is ok

				this._dictionaryLockSlim.EnterWriteLock();
				try
				{
					// The handlers are attached before the entry becomes visible, so any later
					// close or fault of this channel triggers the purge of dead entries.
					// RemoveDeadClientsFromDictionary detaches them again when the entry is
					// removed.
					info.Channel.Faulted += Channel_Faulted;
					info.Channel.Closed += Channel_Closed;
					// The indexer overwrites rather than adds, so a stale entry that survived
					// clean-up cannot make the logon throw for a duplicate key.
					_clientInfoDict[info.ClientId] = info;
				}
				finally
				{
					this._dictionaryLockSlim.ExitWriteLock();
				}

				// Für das logging...
				TraceNewSession(info);
			}
			finally
			{
				this._dictionaryLockSlim.ExitUpgradeableReadLock();
			}

			// Notify that the client logged on...
			OnClientLogOn(new LantavoClientLogOnOffEventArgs(info.ClientId, info.ClientType));
			if(info.ClientType.HasFlag(LantavoClientTypes.Watcher))
			{
				// ...and if this is a watcher, signal that.
				AddChangeInfoToAllClients(LantavoChanges.LoggedOnWatcher);
			}
		}

		/// <summary>
		/// Registers the LogOff of a client.
		/// </summary>
		public void LogOff(Guid clientId)
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);

			if (_initialized == false)
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, new object[] {GetType().FullName}));

            PrintCall($"LogOff({clientId})");

            this._dictionaryLockSlim.EnterReadLock();
			try
			{
				LantavoSessionInfo info;

				if (!_clientInfoDict.TryGetValue(clientId, out info))
				{
                    LantavoTracer.TraceError("No session info for client ID {0} found; logoff cannot proceed.", clientId);
					return;
				}

				if (info == null)
				{
                    LantavoTracer.TraceError("The session info for client ID {0} is null; logoff cannot proceed.", clientId);
					return;
				}

				// give client 100ms to close connection, otherwise close connection from server side
				Task.Delay(100).ContinueWith(t => info.Channel.Close(), TaskScheduler.Default).WaitNot(nameof(LogOff) + "-Channel-Close");
			}
			finally
			{
				this._dictionaryLockSlim.ExitReadLock();
			}
		}

		/// <summary>
		/// Finds a session info object in the dictionary by session id.
		/// </summary>
		/// <param name="sessionId">The session id.</param>
		/// <returns>The session info object or null if the session id does not exist.</returns>
		public LantavoSessionInfo GetSessionInfoBySessionId(string sessionId)
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);

			if (_initialized == false)
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, new object[] {GetType().FullName}));

			this._dictionaryLockSlim.EnterUpgradeableReadLock();
			try
			{
				// The matches are materialized first so their count can be logged when Single
				// fails.
				var sessions = _clientInfoDict.Values.Where(x => x.SessionId == sessionId).ToList();
				try
				{
					// Single throws for both zero and several matches. In either case null is
					// returned, so a session id shared by two entries is treated like an unknown
					// one.
					return sessions.Single();
				}
				catch (InvalidOperationException)
				{
					Console.WriteLine("{1} SessionInfos found for SessionId '{0}'.", sessionId, sessions.Count);
					return null;
				}
			}
			finally
			{
				this._dictionaryLockSlim.ExitUpgradeableReadLock();
			}
		}

		/// <summary>
		/// Finds a session info object in the dictionary by client id.
		/// </summary>
		/// <param name="clientId">The session id.</param>
		/// <returns>The session info object or null if the session id does not exist.</returns>
		public LantavoSessionInfo GetSessionInfoByClientId(Guid clientId)
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);

			if (_initialized == false)
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, new object[] {GetType().FullName}));

			this._dictionaryLockSlim.EnterReadLock();
			try
			{
				LantavoSessionInfo info;
				if (!_clientInfoDict.TryGetValue(clientId, out info))
				{
					LantavoTracer.TraceError("No session info for client ID {0} found.", clientId);
					return null;
				}
				if (info == null)
				{
					LantavoTracer.TraceWarning("The session info for client ID {0} is null.", clientId);
					return info;
				}
				return info;
			}
			finally
			{
				this._dictionaryLockSlim.ExitReadLock();
			}
		}

		/// <summary>
		/// Gets the callback channel.
		/// </summary>
		/// <param name="clientId">The client id.</param>
		public ILantavoServiceCallback GetCallbackChannel(Guid clientId)
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);

			if (_initialized == false)
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, new object[] {GetType().FullName}));

			this._dictionaryLockSlim.EnterReadLock();
			try
			{
				LantavoSessionInfo info;
				if (!_clientInfoDict.TryGetValue(clientId, out info))
				{
					LantavoTracer.TraceError("No session info for client ID {0} found.", clientId);
					return null;
				}
				if (info == null)
				{
					LantavoTracer.TraceError("The session info for client ID {0} is null.", clientId);
					return null;
				}
				return info.GetCallbackChannel();
			}
			finally
			{
				this._dictionaryLockSlim.ExitReadLock();
			}
		}

		/// <summary>
		/// Adds changed info to a client.
		/// </summary>
		/// <param name="clientId">The client id.</param>
		/// <param name="changes">The changes.</param>
		public void AddChangeInfoToClient(Guid clientId, LantavoChanges changes)
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);

			if (_initialized == false)
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, new object[] {GetType().FullName}));

			// edit the critical section...
			ActOnSessionInfoForClient(clientId, (LantavoSessionInfo info) => 
			{
				info.Changes = info.Changes | changes; 
			});
		}

		/// <summary>
		/// Adds changed info to all clients.
		/// </summary>
		public void AddChangeInfoToAllClients(LantavoChanges changes)
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);

			if (_initialized == false)
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, new object[] {GetType().FullName}));

			ExecuteAddChangeInfoToAllClients(changes);
		}

		/// <summary>
		/// Gets the collection of clients being at least one of certain client types.
		/// </summary>
		/// <param name="clientTypes">The bitset of client types to consider.</param>
		/// <returns></returns>
		public ICollection<LantavoSessionInfo> GetClientsByType(LantavoClientTypes clientTypes)
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);

			if (_initialized == false)
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, new object[] {GetType().FullName}));

			this._dictionaryLockSlim.EnterUpgradeableReadLock();
			try
			{
				// Matches clients whose every type bit lies inside clientTypes. With clientTypes =
				// MonitorUser | JobManager, a pure JobManager matches, but a client that is
				// JobManager | Watcher does not.
				return _clientInfoDict.Values.Where(x => clientTypes.HasFlag(x.ClientType)).ToList();
			}
			finally
			{
				this._dictionaryLockSlim.ExitUpgradeableReadLock();
			}
		}

		/// <summary>
		/// Gets the collection of clients being one of certain client types.
		/// </summary>
		/// <param name="clientTypes">The bitset of client types to consider.</param>
		/// <returns></returns>
		public ICollection<LantavoSessionInfo> GetClientsHavingType(LantavoClientTypes clientTypes)
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);

			if (_initialized == false)
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, new object[] {GetType().FullName}));

			this._dictionaryLockSlim.EnterUpgradeableReadLock();
			try
			{
				// The reverse test: the client must carry every bit of clientTypes, though it may
				// carry more. With clientTypes = Watcher, a Watcher | JobManager client matches.
				return _clientInfoDict.Values.Where(x => x.ClientType.HasFlag(clientTypes)).ToList();
			}
			finally
			{
				this._dictionaryLockSlim.ExitUpgradeableReadLock();
			}
		}

        /// <summary>
        /// Informs all clients open callback channels about a server shutdown excluding the scpmonitor client.
        /// </summary>
        /// <param name="reason">The reason for the shutdown.</param>
        public void InformAllClientsExceptMonitorAboutServerShutdown(LantavoShutdownReason reason)
        {
            LantavoTracer.TraceInfo("Informing clients about server shutdown with reason {0}.", reason);

            // Set before any callback is made, so ShutdownReason is already available while
            // clients are being told.
            ShutdownReason = reason;

            this._dictionaryLockSlim.EnterReadLock();
            try
            {
                foreach (var kvp in _clientInfoDict.Values)
                {
                    try
                    {
                        // MonitorServer clients are never informed. A CommunicationException from
                        // one client is logged and the loop moves on to the next.
                        if (!kvp.ClientType.HasFlag(LantavoClientTypes.MonitorServer))
                        {
                            kvp.GetCallbackChannel().ServiceCallbackInformAboutServerShutdown(reason);

                            LantavoTracer.TraceInfo("Informing {0} with ID {1} about {2}-shutdown succeeded.", kvp.ClientType, kvp.ClientId, reason);
                        }
                    }
                    catch (CommunicationException e)
                    {
                        LantavoTracer.TraceWarning("Informing {0} with ID {1} about {2}-shutdown failed: {3}.", kvp.ClientType, kvp.ClientId, reason, e.MessageAndType());
                    }
                }
            }
            finally
            {
                this._dictionaryLockSlim.ExitReadLock();
            }
        }

        /// <summary>
        /// Handles the client log on: Checks if an inactive client with the same identical client id exists and removes it.
        /// If an active client with the same identical client id exists, a <see cref="LantavoConcurrentLogOnException"/> is raised.
        /// </summary>
        /// <param name="info">The session info.</param>
        private void CleanUpOldSessionInfo(LantavoSessionInfo info)
        {
            //NOTE We have to ensure that the dictonary does not contain any old communication objects for the same ClientId.
            //The following situation can be observed in the history: A user logged on twice with the same ClientId.
            //Afterwards, the Logon() method of the SessionManager is executed within a new thread,
            //but the dictionary still contains the incorrect old channel with the same ClientId.

            if (_clientInfoDict.TryGetValue(info.ClientId, out var oldSessionInfo) && oldSessionInfo != null)
            {
                // An Opened channel means the earlier session is still alive, so this counts as a
                // concurrent logon and not as a reconnect.
                if (oldSessionInfo.Channel.State == CommunicationState.Opened) //concurrent logon of one client
                {
                    LantavoTracer.TraceWarning("Client ID {0} is already logged in. (ClientType {1}, channel status {2})", info.ClientId, info.ClientType, oldSessionInfo.Channel.State);
                    throw new LantavoConcurrentLogOnException();
                }
                else
                {
                    LantavoTracer.TraceInfo("During logon, a channel with status {2} was found for client ID {0} (ClientType {1}).", info.ClientId, info.ClientType, oldSessionInfo.Channel.State);

                    bool closed = false;
                    try
                    {
                        // A faulted channel cannot be closed gracefully, so it skips Close. The
                        // finally block then aborts any channel that was not closed, including
                        // when Close itself throws.
                        if (oldSessionInfo.Channel.State != CommunicationState.Faulted)
                        {
                            // normally close communication object by sending close message if state is not faulted
                            oldSessionInfo.Channel.Close();
                            closed = true;
                        }
                    }
                    finally
                    {
                        if (!closed)
                        {
                            // direct close of underlying transport connection
                            oldSessionInfo.Channel.Abort();
                        }
                    }

                    // Removes the old entry together with any other faulted or closed ones, and
                    // raises their logoff events.
                    RemoveDeadClientsFromDictionary();
                }
            }
        }

        private void ExecuteAddChangeInfoToAllClients(LantavoChanges changes)
		{
			int changedClients = 0;
			this._dictionaryLockSlim.EnterWriteLock();
			try
			{
				foreach (var kvp in _clientInfoDict.Values)
				{
					// Clients that already carry every bit of the requested change are left alone
					// and not counted, so the trace reports only new additions.
					if (!kvp.Changes.HasFlag(changes))
					{
						kvp.Changes = kvp.Changes | changes;
						changedClients++;
					}
				}
			}
			finally
			{
				this._dictionaryLockSlim.ExitWriteLock();
			}
			if (changedClients > 0)
			{
				LantavoTracer.TraceDebug("Added change '{0}' to {1} clients.", changes, changedClients);
			}
		}
		 
		/// <summary>
		/// Executes the given action on the info object found in the session dictionary for the given client id.
		/// </summary>
		/// <param name="action">The action to execute on the session info.</param>
		/// <param name="clientId">Id of the client to apply the action to.</param>
		/// <exception cref="System.ArgumentException">
		/// No session info for client ID {0} found.
		/// or
		/// The session info for client ID {0} is null.
		/// </exception>
		private void ActOnSessionInfoForClient(Guid clientId, Action<LantavoSessionInfo> action)
		{
			this._dictionaryLockSlim.EnterWriteLock();
			try
			{
				LantavoSessionInfo info;
				if (!_clientInfoDict.TryGetValue(clientId, out info))
				{
					throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("No session info for client ID {0} found.", new object[] {clientId}));
				}
				if (info == null)
				{
					throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("The session info for client ID {0} is null.", new object[] {clientId}));
                }

                action(info);
			}
			finally
			{
				this._dictionaryLockSlim.ExitWriteLock();
			}
		}

		/// <summary>
		/// Traces information about a new session.
		/// </summary>
		/// <param name="info">The session info object.</param>
		private static void TraceNewSession(LantavoSessionInfo info)
		{
			if (info != null)
			{
				// alle infos auf einen streich wegloggen.
				LantavoTracer.TraceInfo("> STARTING SESSION", LantavoTracer.Format("  Client Id:   {0}", info.ClientId), LantavoTracer.Format("  Client Type: {0}", info.ClientType), LantavoTracer.Format("  SessionId:   {0}", info.SessionId));
			}
		}

		/// <summary>
		/// Scans for dead and already closed service callback channels in the session dictionary and removes them.
		/// </summary>
		private void RemoveDeadClientsFromDictionary()
		{
			try
			{
				List<KeyValuePair<Guid /* client id */, LantavoSessionInfo>> inactiveClients = null;
				this._dictionaryLockSlim.EnterUpgradeableReadLock();
				try
				{
					try
					{
						// find inactive clients (dead or already closed service channel)
						inactiveClients = _clientInfoDict.Where(x => x.Value.Channel.State == CommunicationState.Faulted || x.Value.Channel.State == CommunicationState.Closed).ToList();

						if (inactiveClients.Count != 0)
						{
							LantavoTracer.TraceInfo("Found {0} inactive clients. Prepare for removal.", inactiveClients.Count);
							// The write lock is taken only when something must be removed, so a
							// scan that finds nothing does not block readers.
							this._dictionaryLockSlim.EnterWriteLock();
							try
							{
								// remove inactive clients
								foreach (var client in inactiveClients)
								{
									client.Value.Channel.Faulted -= Channel_Faulted;
									client.Value.Channel.Closed -= Channel_Closed;
									_clientInfoDict.Remove(client.Key);
									LantavoTracer.TraceInfo("Client ID {0} was removed from session dictionary. (ClientType {1})", client.Key, client.Value != null ? client.Value.ClientType : 0);
								}
							}
							finally
							{
								this._dictionaryLockSlim.ExitWriteLock();
							}
						}
					}
					catch (NullReferenceException e)
					{
						LantavoTracer.TraceError("The dictionary contains an element with a valid key and a value that is set to null. {0}", e.Message);
					}
				}
				finally
				{
					this._dictionaryLockSlim.ExitUpgradeableReadLock();
				}

				// notify client logged off
				if (inactiveClients != null)
				{
					foreach (var client in inactiveClients)
					{
						OnClientLogOff(new LantavoClientLogOnOffEventArgs(client.Key, client.Value.ClientType));
						if(client.Value.ClientType.HasFlag(LantavoClientTypes.Watcher))
						{
							// we lost a watcher, update available watchers
							ExecuteAddChangeInfoToAllClients(LantavoChanges.LoggedOnWatcher);
						}
					}
				}
			}
			catch (Exception e)
			{
				LantavoTracer.TraceException(e);
			}
		}

		/// <summary>
		/// Round-robin search for the next user client after the given position, wrapping to the
		/// start. With 5 entries and last position 4, the position resets to -1 and positions 0 to
		/// 4 are searched. With entries 0..4 and last position 2, positions 3 and 4 are tried, then
		/// 0 to 2. If no user client exists, 0 is returned.
		/// </summary>
		private int FindNextUserClient(int lastUsedUserClientPosition)
		{
			//Search from the end-of-dictionary if we havent found a new userclient before...
			if (lastUsedUserClientPosition >= this._clientInfoDict.Count - 1)
			{
				// The last position, or beyond it after entries were removed, restarts the scan at
				// position 0.
				lastUsedUserClientPosition = -1;
			}

			//search for the next usercount from the lastuseduserclientposition on until we reach the position of the start
			for (int i = lastUsedUserClientPosition + 1; i < this._clientInfoDict.Count; i++)
			{
				if (IsUserClient(this._clientInfoDict.ElementAt(i).Value.ClientType))
					return i;
			}
			for (int i = 0; i <= lastUsedUserClientPosition; i++)
			{
				if (IsUserClient(this._clientInfoDict.ElementAt(i).Value.ClientType))
					return i;
			}

			return 0;
		}

		private static bool IsUserClient(LantavoClientTypes clientType)
		{
			return clientType.HasFlag(LantavoClientTypes.MonitorUser) 
			       || clientType.HasFlag(LantavoClientTypes.JobManager)
			       || clientType.HasFlag(LantavoClientTypes.Watcher);
		}

		#region General Events
		/// <summary>
		/// Channels the closed.
		/// </summary>
		private void Channel_Closed(object sender, EventArgs e)
		{
			try
			{
				HandleChannelStateChangedEvent(sender as ILantavoCommunicationObject, CommunicationState.Closed);
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Channels the faulted.
		/// </summary>
		private void Channel_Faulted(object sender, EventArgs e)
		{
			try
			{
				HandleChannelStateChangedEvent(sender as ILantavoCommunicationObject, CommunicationState.Faulted);
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Handles the channel state changed event from client channels.
		/// </summary>
		/// <param name="channel">The channel object that generated the event.</param>
		/// <param name="clientChannelState">The current state of the client channel.</param>
		private void HandleChannelStateChangedEvent(ILantavoCommunicationObject channel, CommunicationState clientChannelState)
		{
			(channel as LantavoCommunicationObjectBase)?.TraceStateChanged(clientChannelState);

			switch (clientChannelState)
			{
				case CommunicationState.Closed:
					// Removal runs on the thread pool and is not awaited, so the close
					// notification returns without waiting for the dictionary lock.
					Task.Run(RemoveDeadClientsFromDictionary).WaitNot("RemoveDeadClients");
					break;

				case CommunicationState.Faulted:
					// A faulted channel is only closed or aborted here. Its removal follows when
					// the resulting Closed event arrives.
					if (channel != null)
					{
						bool closed = false;
						try
						{
							LantavoTracer.TraceInfo("The status of the faulted client channel is {0}.", channel.State);

							if (channel.State != CommunicationState.Faulted)
							{
								// normally close communication object by sending close message if state is not faulted
								channel.Close();
								closed = true;
							}
						}
						finally
						{
							if (closed == false)
							{
								// direct close of underlying transport connection
								channel.Abort();
							}
						}
					}
					break;
			}
		}
		#endregion

		#region SendChangesThread
		/// <summary>
		/// Occurs when the send changes thread completed its job.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.ComponentModel.RunWorkerCompletedEventArgs"/> instance containing the event data.</param>
		private void SendChangesThread_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			try
			{
				// check for errors
				if (e.Error != null)
				{
					LantavoTracer.TraceException(LantavoCommonResource.ThreadEndedWithException, "send changes", e.Error.MessageAndType());
				}

				// worker was canceled
                if (e.Cancelled || (_sendChangesThread != null && _sendChangesThread.CancellationPending))
				{
					_sendChangesThread.Dispose();
					_sendChangesThread = null;
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Send changes thread. Informs clients about changes.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.ComponentModel.DoWorkEventArgs"/> instance containing the event data.</param>
		private void SendChangesThread_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			this._dictionaryLockSlim.EnterReadLock();
			try
			{
				// Non-user clients with pending changes are informed on every run. Only one user
				// client per run is informed, the one at _nextUserClientToBeInformedPosition; the
				// others keep their changes for a later run, so user clients take turns.
				for (int counter = 0; counter < _clientInfoDict.Count; counter++)
				{
					// check for a pending cancel request
					if (_sendChangesThread.CancellationPending)
						return;

					//reset next position if list has changed...
					if (this._nextUserClientToBeInformedPosition >= _clientInfoDict.Count)
					{
						this._nextUserClientToBeInformedPosition = 0;
					}

					LantavoSessionInfo info = this._clientInfoDict.ElementAt(counter).Value;
					// Entries without pending changes are skipped and cost no callback.
					if (info == null || info.Changes == LantavoChanges.None)
					{
						if (counter == this._nextUserClientToBeInformedPosition)
							this._nextUserClientToBeInformedPosition = FindNextUserClient(counter);
						continue;
					}

					//check if the sessioninfo belongs to a user and we have the right position in dictionary to inform him
					if (IsUserClient(info.ClientType) == false || counter == this._nextUserClientToBeInformedPosition)
					{
						try
						{
							// ...inform client about changes
							info.GetCallbackChannel().ServiceInformChanges(info.RetrieveAndResetChanges());

							//show priority when call is made for serverpart ---> if we dont call clientpart -> pos remains in time
							if (counter == this._nextUserClientToBeInformedPosition)
								this._nextUserClientToBeInformedPosition = FindNextUserClient(counter);
						}
						catch (CommunicationException ex)
						{
							LantavoTracer.TraceWarning("Informing {0} with id {1} about the changes failed: {2}.", info.ClientType, info.ClientId, ex.MessageAndType());
						}
						catch (ObjectDisposedException ex)
						{
							LantavoTracer.TraceWarning("Informing {0} with id {1} about the changes failed: {2}.", info.ClientType, info.ClientId, ex.MessageAndType());
						}
					}
				}
			}
			catch (Exception exc)
			{
				LantavoTracer.TraceException(exc);
			}
			finally
			{
				this._dictionaryLockSlim.ExitReadLock();
			}
		}

		/// <summary>
		/// Send changes thread timer, that triggers the worker to do its job.
		/// </summary>
		/// <param name="stateinfo">Timer information.</param>
		private void SendChangesThreadTimer_OnTimedEvent(Object stateinfo)
		{
			try
			{
				// start the background worker if it is not busy
				if (_sendChangesThread != null && !_sendChangesThread.CancellationPending && !_sendChangesThread.IsBusy)
				{
					_sendChangesThread.RunWorkerAsync();
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}
		#endregion

		#region IDisposable Implementation

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources. </param>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					// dispose managed resources
					if (_sendChangesThreadTimer != null)
					{
						// The timer is disposed first so no new tick can restart the worker while
						// it is being cancelled or disposed.
						_sendChangesThreadTimer.Dispose();
						_sendChangesThreadTimer = null;
					}

					if (_sendChangesThread != null)
					{
						// cancel a running worker async operation and release resources if not busy
						if (_sendChangesThread.IsBusy)
						{
							_sendChangesThread.CancelAsync();
						}
						else
						{
							_sendChangesThread.Dispose();
							_sendChangesThread = null;
						}
					}

					if (_dictionaryLockSlim != null)
					{
						// the underlying dictionary is wrapped by a reader writer lock
						_dictionaryLockSlim.Dispose();
						_dictionaryLockSlim = null;
					}

					// remove all sessions from dictionary
					_clientInfoDict.Clear();
				}

				// set flag
				_disposed = true;
			}
		}

		/// <summary>
		/// Releases all resources used by this <see cref="LantavoSessionManager"/>.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		} 
		#endregion
	}
}
