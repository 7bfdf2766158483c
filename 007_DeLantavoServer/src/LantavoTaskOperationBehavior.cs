namespace De.Lantavo.Server
{
	#region namespaces

	using System;
	using System.Linq;
	using System.Reflection;
	using System.ServiceModel.Channels;
	using System.ServiceModel.Description;
	using System.ServiceModel.Dispatcher;
	using System.Threading.Tasks;

	#endregion namespaces

	/// <summary>
	/// Lets the task-based operations of the service contract (those that return <see cref="Task{TResult}"/>) run where
	/// WCF takes them for synchronous operations returning a task, as Mono's WCF does: the message carries the task's
	/// result, the service side waits for the task, and the client side hands the result back as a finished task.
	/// Where WCF knows task-based operations itself, the operation's synchronous method is not set and nothing changes.
	/// </summary>
	public sealed class LantavoTaskOperationBehavior : IOperationBehavior
	{
		private readonly MethodInfo _method;
		private readonly Type _resultType;

		private LantavoTaskOperationBehavior(MethodInfo method, Type resultType)
		{
			_method = method;
			_resultType = resultType;
		}

		/// <summary>
		/// Adds the behavior to every task-based operation of the endpoint that WCF takes for a synchronous one (and the
		/// known types to the serializers, <see cref="LantavoKnownTypesSerializerBehavior"/>).
		/// </summary>
		/// <param name="endpoint">The endpoint of a service host or of a client's channel factory.</param>
		public static void Apply(ServiceEndpoint endpoint)
		{
			LantavoKnownTypesSerializerBehavior.Apply(endpoint);
			foreach (var operation in endpoint.Contract.Operations)
			{
				var method = operation.SyncMethod;
				if (method != null && method.ReturnType.IsGenericType && method.ReturnType.GetGenericTypeDefinition() == typeof(Task<>))
				{
					var resultType = method.ReturnType.GetGenericArguments()[0];
					var reply = operation.Messages.FirstOrDefault(x => x.Direction == MessageDirection.Output);
					if (reply?.Body.ReturnValue != null)
					{
						reply.Body.ReturnValue.Type = resultType;
					}

					operation.Behaviors.Add(new LantavoTaskOperationBehavior(method, resultType));
				}
			}
		}

		/// <inheritdoc />
		public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
		{
		}

		/// <inheritdoc />
		public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
		{
			clientOperation.Formatter = new TaskResultFormatter(clientOperation.Formatter, _resultType);
		}

		/// <inheritdoc />
		public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
		{
			dispatchOperation.Invoker = new TaskResultInvoker(_method);
		}

		/// <inheritdoc />
		public void Validate(OperationDescription operationDescription)
		{
		}

		/// <summary>
		/// Calls the service method and gives the result of the task it returns.
		/// </summary>
		private sealed class TaskResultInvoker : IOperationInvoker
		{
			private readonly MethodInfo _method;

			public TaskResultInvoker(MethodInfo method)
			{
				_method = method;
			}

			public bool IsSynchronous => true;

			public object[] AllocateInputs()
			{
				return new object[_method.GetParameters().Length];
			}

			public object Invoke(object instance, object[] inputs, out object[] outputs)
			{
				outputs = Array.Empty<object>();
				Task task;
				try
				{
					task = (Task)_method.Invoke(instance, inputs);
				}
				catch (TargetInvocationException ex)
				{
					throw ex.InnerException;
				}

				try
				{
					task.Wait();
				}
				catch (AggregateException ex)
				{
					throw ex.InnerException;
				}

				return task.GetType().GetProperty(nameof(Task<object>.Result)).GetValue(task);
			}

			public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
			{
				throw new NotSupportedException();
			}

			public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Reads the reply's result and hands it back as a finished task.
		/// </summary>
		private sealed class TaskResultFormatter : IClientMessageFormatter
		{
			private readonly IClientMessageFormatter _formatter;
			private readonly MethodInfo _fromResult;

			public TaskResultFormatter(IClientMessageFormatter formatter, Type resultType)
			{
				_formatter = formatter;
				_fromResult = typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(resultType);
			}

			public Message SerializeRequest(MessageVersion messageVersion, object[] parameters)
			{
				return _formatter.SerializeRequest(messageVersion, parameters);
			}

			public object DeserializeReply(Message message, object[] parameters)
			{
				return _fromResult.Invoke(null, new[] { _formatter.DeserializeReply(message, parameters) });
			}
		}
	}
}
