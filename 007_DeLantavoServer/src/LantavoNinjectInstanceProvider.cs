namespace De.Lantavo.Server
{
	#region namespaces

	using System;
	using System.ServiceModel;
	using System.ServiceModel.Channels;
	using System.ServiceModel.Dispatcher;

	using Ninject;

	#endregion namespaces

	/// <summary>
	/// Creates the service instance of each session from the kernel, so that it gets the server's managers.
	/// </summary>
	public sealed class LantavoNinjectInstanceProvider : IInstanceProvider
	{
		private readonly IKernel _kernel;
		private readonly Type _serviceType;

		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoNinjectInstanceProvider"/> class.
		/// </summary>
		/// <param name="kernel">The kernel that holds the server's bindings.</param>
		/// <param name="serviceType">The type of the service instances.</param>
		public LantavoNinjectInstanceProvider(IKernel kernel, Type serviceType)
		{
			_kernel = kernel ?? throw new ArgumentNullException(nameof(kernel));
			_serviceType = serviceType ?? throw new ArgumentNullException(nameof(serviceType));
		}

		/// <inheritdoc />
		public object GetInstance(InstanceContext instanceContext)
		{
			return GetInstance(instanceContext, null);
		}

		/// <inheritdoc />
		public object GetInstance(InstanceContext instanceContext, Message message)
		{
			return _kernel.Get(_serviceType);
		}

		/// <inheritdoc />
		public void ReleaseInstance(InstanceContext instanceContext, object instance)
		{
			(instance as IDisposable)?.Dispose();
		}
	}
}
