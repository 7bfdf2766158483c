/*
 * Tests the server's error handler: ProvideFault turns each exception kind into a fault message
 * with its own detail type, carrying the exception's message and full type name. HandleError
 * returns false for a FaultException and a concurrent log-on, and true for a storage error.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using De.Lantavo.Common;
    using De.Lantavo.Server;
    using Xunit;

    public class ServerErrorHandlerTests
    {
        private readonly LantavoServerErrorHandler _handler = new LantavoServerErrorHandler();

        [Fact]
        public void EachExceptionKindBecomesItsTypedFault()
        {
            // Each argument, storage, operation and concurrent log-on exception maps to its own
            // detail type.
            AssertFault<LantavoServiceArgumentNullFaultDetail>(new ArgumentNullException("name", "missing"));
            AssertFault<LantavoServiceArgumentFaultDetail>(new ArgumentException("invalid", "name"));
            AssertFault<LantavoServiceStorageFaultDetail>(new LantavoStorageException("storage"));
            AssertFault<LantavoServiceOperationFailedFaultDetail>(new LantavoOperationFailedException("failed"));
            AssertFault<LantavoServiceConcurrentLogOnFaultDetail>(new LantavoConcurrentLogOnException());
            // An exception of any other kind falls back to the base detail type.
            AssertFault<LantavoServiceFaultDetail>(new InvalidOperationException("other"));
        }

        [Fact]
        public void AFaultPassesUnchangedAndOnlyFaultsAndConcurrentLogOnsEndTheSession()
        {
            Message fault = null;
            // A FaultException is left as it is: no fault message is made.
            _handler.ProvideFault(new FaultException("as it is"), MessageVersion.Soap12WSAddressing10, ref fault);

            Assert.Null(fault);
            Assert.False(_handler.HandleError(new FaultException("as it is")));
            Assert.False(_handler.HandleError(new LantavoConcurrentLogOnException()));
            Assert.True(_handler.HandleError(new LantavoStorageException("storage")));
        }

        /// <summary>
        /// Provides the fault for the given exception and reads it back, checking that the reason
        /// text, the detail's message and its exception type name all match the exception.
        /// </summary>
        private void AssertFault<TDetail>(Exception error)
            where TDetail : LantavoServiceFaultDetail
        {
            Message fault = null;
            _handler.ProvideFault(error, MessageVersion.Soap12WSAddressing10, ref fault);

            // int.MaxValue is the largest size of fault that may be read from the message.
            MessageFault messageFault = MessageFault.CreateFault(fault, int.MaxValue);
            Assert.Equal(error.Message, messageFault.Reason.GetMatchingTranslation().Text);
            TDetail detail = messageFault.GetDetail<TDetail>();
            Assert.Equal(error.Message, detail.Message);
            Assert.Equal(error.GetType().FullName, detail.ExceptionType);
        }
    }
}
