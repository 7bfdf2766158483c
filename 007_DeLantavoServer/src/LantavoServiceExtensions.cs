/*
 * Turns server exceptions into WCF fault messages in two steps. First, a `ToFaultException`
 * overload wraps the exception in a `FaultException` whose detail type matches the exception kind,
 * using the exception message as the reason. Then `ToFaultMessage` builds a `Message` for the
 * requested message version. The C# compiler picks the overload by the variable's static type,
 * which is why `LantavoServerErrorHandler` rethrows and catches each kind separately. Every
 * overload rejects null and delegates to one generic helper.
 */
namespace De.Lantavo.Server
{
	#region namespaces

	using System;
	using System.ServiceModel;
	using System.ServiceModel.Channels;

	using De.Lantavo.Common;

	#endregion namespaces

	/// <summary>
	/// Provides some service extensions for handling LANTAVO exceptions.
	/// </summary>
	public static class LantavoServiceExtensions
	{
		#region service

		/// <summary>
		/// The message is built from the fault's `MessageFault` for the given version, with a null
		/// action.
		/// </summary>
		public static Message ToFaultMessage(this FaultException faultException, MessageVersion version)
		{
			if (faultException == null)
			{
				throw new ArgumentNullException("faultException");
			}
			if (version == null)
			{
				throw new ArgumentNullException("version");
			}
			var messageFault = faultException.CreateMessageFault();
			return Message.CreateMessage(version, messageFault, null);
		}

		/// <summary>
		/// Chosen whenever the argument's static type is plain `Exception`, even if the object is
		/// more specific; an `ArgumentException` held in an `Exception` variable therefore gets the
		/// general `LantavoServiceFaultDetail`, not the argument detail.
		/// </summary>
		public static FaultException<LantavoServiceFaultDetail>
			ToFaultException(this Exception exception)
		{
			if (exception == null)
			{
				throw new ArgumentNullException("exception");
			}
			return ToFaultException<Exception, LantavoServiceFaultDetail>(
				exception,
				(ex) => new LantavoServiceFaultDetail(ex));
		}

		public static FaultException<LantavoServiceConcurrentLogOnFaultDetail>
			ToFaultException(this LantavoConcurrentLogOnException exception)
		{
			if (exception == null)
			{
				throw new ArgumentNullException("exception");
			}
			return ToFaultException<LantavoConcurrentLogOnException, LantavoServiceConcurrentLogOnFaultDetail>(
				exception,
				(ex) => new LantavoServiceConcurrentLogOnFaultDetail(ex));
		}

		public static FaultException<LantavoServiceOperationFailedFaultDetail>
			ToFaultException(this LantavoOperationFailedException exception)
		{
			if (exception == null)
			{
				throw new ArgumentNullException("exception");
			}
			return ToFaultException<LantavoOperationFailedException, LantavoServiceOperationFailedFaultDetail>(
				exception,
				(ex) => new LantavoServiceOperationFailedFaultDetail(ex));
		}

		public static FaultException<LantavoServiceStorageFaultDetail>
			ToFaultException(this LantavoStorageException exception)
		{
			if (exception == null)
			{
				throw new ArgumentNullException("exception");
			}
			return ToFaultException<LantavoStorageException, LantavoServiceStorageFaultDetail>(
				exception,
				(ex) => new LantavoServiceStorageFaultDetail(ex));
		}

		public static FaultException<LantavoServiceArgumentFaultDetail>
			ToFaultException(this ArgumentException exception)
		{
			if (exception == null)
			{
				throw new ArgumentNullException("exception");
			}
			return ToFaultException<ArgumentException, LantavoServiceArgumentFaultDetail>(
				exception,
				(ex) => new LantavoServiceArgumentFaultDetail(ex));
		}

		public static FaultException<LantavoServiceArgumentNullFaultDetail>
			ToFaultException(this ArgumentNullException exception)
		{
			if (exception == null)
			{
				throw new ArgumentNullException("exception");
			}
			return ToFaultException<ArgumentNullException, LantavoServiceArgumentNullFaultDetail>(
				exception,
				(ex) => new LantavoServiceArgumentNullFaultDetail(ex));
		}

		/// <summary>
		/// The detail is built by the supplied constructor delegate from the exception, and the
		/// fault reason is always `exception.Message`.
		/// </summary>
		static FaultException<TDetail>
			ToFaultException<TException, TDetail>(TException exception, Func<TException, TDetail> constructor)
			where TException : Exception
		{
			if (exception == null)
			{
				throw new ArgumentNullException("exception");
			}
			if (constructor == null)
			{
				throw new ArgumentNullException("constructor");
			}
			var detail = constructor(exception);
			return new FaultException<TDetail>(detail, exception.Message);
		}

		#endregion service
	}
}
