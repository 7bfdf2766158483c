/*
 * Base class for a connected client's session, holding its id, type, channel, pending change flags
 * and a list of user authentications looked up by Guid token. Derived classes supply the callback
 * channel. Changes accumulate in Changes and are read and cleared together by
 * RetrieveAndResetChanges. The add, lookup, remove and clear methods for authentications each take
 * one private lock.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Server
{
	public abstract class LantavoSessionInfo
	{
		/// <summary>
		/// Serializes the authentication methods below; direct use of the public Authentications
		/// property does not take this lock.
		/// </summary>
		private readonly object _authenticationsLock = new object();

		public abstract ILantavoServiceCallback GetCallbackChannel();

		public Guid ClientId { get; }

		public LantavoClientTypes ClientType { get; }

		public ILantavoCommunicationObject Channel { get; }

		public string SessionId { get; protected set; }

		public LantavoChanges Changes { get; set; }

        public LantavoObservableCollection<LantavoSessionAuthenticationInfo> Authentications { get; }

        protected LantavoSessionInfo(Guid clientId, LantavoClientTypes clientType, ILantavoCommunicationObject channel)
        {
            ClientId = clientId;
            ClientType = clientType;
            Channel = channel ?? throw new ArgumentNullException("channel");
            Changes = LantavoChanges.None;
            // SessionId starts as the channel's id; derived classes may replace it through the
            // protected setter.
            SessionId = Channel.SessionId;
            Authentications = new LantavoObservableCollection<LantavoSessionAuthenticationInfo>();
            Console.WriteLine($"Creating LantavoSessionInfo ClientId={clientId} ClientType={ClientType} Channel={Channel} Changes={Changes} Authentications={Authentications}");
        }

		/// <summary>
		/// Returns the accumulated flags and resets them to None, so each change is reported once.
		/// </summary>
		public LantavoChanges RetrieveAndResetChanges()
		{
			var oldValue = Changes;
			Changes = LantavoChanges.None;
			return oldValue;
		}

		public override string ToString()
		{
			return ClientId.ToString();
		}

		public Guid AddAuthentication(LantavoUser user)
		{
			var authentication = new LantavoSessionAuthenticationInfo(user);
			lock (_authenticationsLock)
				Authentications.Add(authentication);
			return authentication.Token;
		}

		public ReadOnlyCollection<LantavoSessionAuthenticationInfo> GetAuthenticationsOfToken(Guid token)
		{
			lock (_authenticationsLock)
				return Authentications.Where(x => x.Token == token).ToList().AsReadOnly();
		}

		public bool RemoveAuthentication(Guid token)
		{
			lock (_authenticationsLock)
			{
				// Copied to a list first, so the collection is not modified while the query is
				// still enumerating it.
				var authenticationsOfToken = Authentications.Where(x => x.Token == token).ToList();

				foreach (var authentication in authenticationsOfToken)
					Authentications.Remove(authentication);

				// Tokens come from Guid.NewGuid, so more than one match is logged as a warning;
				// every match is still removed.
				if (authenticationsOfToken.Count > 1)
					LantavoTracer.TraceWarning("Session info for client id {0} contained {1} authentications with token {2}", ClientId, authenticationsOfToken.Count, token);

				return authenticationsOfToken.Count > 0;
			}
		}

        public void ClearAuthentications()
        {
            lock (_authenticationsLock)
                Authentications.Clear();
        }
	}
}
