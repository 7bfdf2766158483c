namespace De.Lantavo.Server
{
	#region namespaces

	using System;
	using System.Collections.ObjectModel;
	using System.ServiceModel;
	using System.ServiceModel.Channels;
	using System.ServiceModel.Description;
	using System.ServiceModel.Dispatcher;

	using Ninject;

	#endregion namespaces

	/// <summary>
	/// Has every endpoint of the service take its instances from the kernel (<see cref="LantavoNinjectInstanceProvider"/>).
	/// </summary>
	public sealed class LantavoNinjectServiceBehavior : IServiceBehavior
	{
		private readonly IKernel _kernel;

		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoNinjectServiceBehavior"/> class.
		/// </summary>
		/// <param name="kernel">The kernel that holds the server's bindings.</param>
		public LantavoNinjectServiceBehavior(IKernel kernel)
		{
			_kernel = kernel ?? throw new ArgumentNullException(nameof(kernel));
		}

		/// <inheritdoc />
		public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
		{
		}

		/// <inheritdoc />
		public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
			foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
			{
				foreach (var endpointDispatcher in channelDispatcher.Endpoints)
				{
					endpointDispatcher.DispatchRuntime.InstanceProvider = new LantavoNinjectInstanceProvider(_kernel, serviceDescription.ServiceType);
				}
			}
		}

		/// <inheritdoc />
		public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
		}
	}
}
