namespace De.Lantavo.Server
{
	#region namespaces

	using System;
	using System.ServiceModel;
	using System.ServiceModel.Channels;
	using System.ServiceModel.Dispatcher;
	using System.ServiceModel.Description;
	using System.Collections.ObjectModel;

	using De.Lantavo.Common;

	#endregion namespaces

	/// <summary>
	/// Provides connector between the server and the client channel for handling LANTAVO exceptions.
	/// </summary>
	public sealed class LantavoServerErrorHandler : IErrorHandler
	{
		#region service dispatcher

		/// <summary>
		/// Returning false for FaultException and LantavoConcurrentLogOnException lets WCF abort the
		/// session after these; all other errors are treated as handled and keep the session.
		/// </summary>
		public bool HandleError(Exception error)
		{
			return !(error is FaultException || error is LantavoConcurrentLogOnException);
		}

		public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
		{
			LantavoTracer.TraceException(error);

			// Existing FaultExceptions already carry a client-visible fault and pass through
			// unchanged.
			if (error != null && !(error is FaultException))
			{
				try
				{
					try
					{
						// Rethrowing dispatches on the runtime type so each exception reaches its
						// own ToFaultException overload; ArgumentNullException must come before
						// ArgumentException because it derives from it.
						throw error;
					}
					catch (ArgumentNullException argumentNullException)
					{
						// avoid ToFaultException(this Exception exception) 
						// because this would catch any object of type Exception
						fault = argumentNullException.
							ToFaultException().
							ToFaultMessage(version);
					}
					catch (ArgumentException argumentException)
					{
						// avoid ToFaultException(this Exception exception) 
						// because this would catch any object of type Exception
						fault = argumentException.
							ToFaultException().
							ToFaultMessage(version);
					}
					catch (LantavoStorageException lantavoStorageException)
					{
						// avoid ToFaultException(this Exception exception) 
						// because this would catch any object of type Exception
						fault = lantavoStorageException.
							ToFaultException().
							ToFaultMessage(version);
					}
					catch (LantavoOperationFailedException lantavoOperationFailedException)
					{
						// avoid ToFaultException(this Exception exception) 
						// because this would catch any object of type Exception
						fault = lantavoOperationFailedException.
							ToFaultException().
							ToFaultMessage(version);
					}
					catch (LantavoConcurrentLogOnException lantavoConcurrentLogOnException)
					{
						// Produces a typed concurrent-logon fault detail so clients can tell this
						// case apart.
						fault = lantavoConcurrentLogOnException.
							ToFaultException().
							ToFaultMessage(version);
					}
					catch (Exception exception)
					{
						// Fallback for every other type: generic service fault detail.
						fault = exception.
							ToFaultException().
							ToFaultMessage(version);
					}
				}
				catch (Exception internalException)
				{
					// if an exception occurs in the above catch statements,
					// we catch that now. This ensures that the exception can
					// be marshalled to the client might throw an exception and hence 
					// the communication channel would be faulted
					fault = null;
					// With fault set to null, WCF sends its default fault instead of failing on a
					// message that cannot be built.
					LantavoTracer.TraceException(internalException);
				}
			}
		}

		#endregion service dispatcher
	}

	/// <summary>
	/// Provides a behavior attribute for assigning an exception handler to a service.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class LantavoServerErrorHandlerBehaviorAttribute :
		Attribute, IServiceBehavior
	{
		#region IServiceBehavior Members

		public void AddBindingParameters(
			ServiceDescription serviceDescription,
			ServiceHostBase serviceHostBase,
			Collection<ServiceEndpoint> endpoints,
			BindingParameterCollection bindingParameters)
		{
		}

		/// <summary>
		/// Installs the handler on every channel dispatcher once the host is open; a null host is
		/// ignored.
		/// </summary>
		public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
			if (serviceHostBase == null)
			{
				return;
			}

			foreach (ChannelDispatcherBase cdb in serviceHostBase.ChannelDispatchers)
			{
				if (cdb is ChannelDispatcher dispatcher)
				{
					bool hasSEH = false;

					// Prevents adding a second handler when the behavior is applied more than
					// once.
					foreach (IErrorHandler eh in dispatcher.ErrorHandlers)
					{
						hasSEH |= eh is LantavoServerErrorHandler;
					}

					if (hasSEH == false)
					{
						dispatcher.ErrorHandlers.Add(new LantavoServerErrorHandler());
					}
				}
			}
		}

		public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
		}

		#endregion IServiceBehavior Members
	}
}
