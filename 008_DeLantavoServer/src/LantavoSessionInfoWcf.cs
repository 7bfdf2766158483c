/*
 * Builds a session from a WCF OperationContext. The base class gets the context's channel, and
 * callbacks go through the stored context. The session id can be taken from an incoming message
 * header.
 */
using System;
using System.ServiceModel;
using De.Lantavo.Common;

namespace De.Lantavo.Server
{
	public sealed class LantavoSessionInfoWcf : LantavoSessionInfo
	{
		private readonly OperationContext _clientOperationContext;

		public LantavoSessionInfoWcf(Guid clientId, LantavoClientTypes clientType, OperationContext operationContext)
			: base(clientId, clientType, new LantavoCommunicationObjectWcf(operationContext?.Channel))
		{
			_clientOperationContext = operationContext;
			var msgHeaders = operationContext.IncomingMessageHeaders;
		
			// FindHeader returns the header's index, or -1 when the header is absent; only a found
			// header's string value replaces the channel's SessionId.
			int proxiedSessionId =	msgHeaders.FindHeader("ProxiedSessionId", "http://vendor.example/wcf/proxied-session-id");
			Console.WriteLine($"ProxiedSessionID position is {proxiedSessionId}");
			if (proxiedSessionId != -1)
			{
				var headerSessionId = msgHeaders.GetHeader<String>(proxiedSessionId);
				Console.WriteLine($"ProxiedSessionId is {headerSessionId}, overriding {SessionId}");
				SessionId = headerSessionId;
			}
		}

		public override ILantavoServiceCallback GetCallbackChannel()
		{
			return _clientOperationContext.GetCallbackChannel<ILantavoServiceCallback>();
		}
	}
}
