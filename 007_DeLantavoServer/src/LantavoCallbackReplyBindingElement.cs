namespace De.Lantavo.Server
{
	#region namespaces

	using System.ServiceModel.Channels;

	#endregion namespaces

	/// <summary>
	/// Lets the service's callbacks that return a value (request/reply) get their replies where WCF answers such a
	/// callback by reading the session's next message, whatever it is, as Mono's WCF does: the service side of each
	/// session channel sorts what comes in into replies to callbacks and requests of the client
	/// (<see cref="LantavoCallbackReplyChannel"/>). Clients' channels are left as they are.
	/// </summary>
	public sealed class LantavoCallbackReplyBindingElement : BindingElement
	{
		/// <inheritdoc />
		public override BindingElement Clone()
		{
			return new LantavoCallbackReplyBindingElement();
		}

		/// <inheritdoc />
		public override T GetProperty<T>(BindingContext context)
		{
			return context.GetInnerProperty<T>();
		}

		/// <inheritdoc />
		public override bool CanBuildChannelListener<TChannel>(BindingContext context)
		{
			return context.CanBuildInnerChannelListener<TChannel>();
		}

		/// <inheritdoc />
		public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
		{
			if (typeof(TChannel) != typeof(IDuplexSessionChannel))
			{
				return context.BuildInnerChannelListener<TChannel>();
			}

			return (IChannelListener<TChannel>)(object)new LantavoCallbackReplyChannelListener(context.BuildInnerChannelListener<IDuplexSessionChannel>(), context.Binding);
		}
	}
}
