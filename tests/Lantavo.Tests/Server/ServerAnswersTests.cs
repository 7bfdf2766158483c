namespace Lantavo.Tests.Server
{
    using System;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Mailbox;
    using Xunit;

    /// <summary>
    /// Requests of a client through the server's start whose answers used to end the server or come back empty: a key
    /// code on a server without host printer, a mailbox request that fails, the dither meta info.
    /// </summary>
    [Collection(nameof(Lantavo.Tests.Persistence.PersistenceTests))]
    public sealed class ServerAnswersTests : IDisposable
    {
        private readonly StartedServer _server = new StartedServer();
        private readonly ServiceClient _client;

        public ServerAnswersTests()
        {
            _client = new ServiceClient(_server.Host.Address);
            _client.Channel.ServiceLogOn(Guid.NewGuid(), LantavoClientTypes.GenericClient);
        }

        public void Dispose()
        {
            _client.Dispose();
            _server.Dispose();
        }

        [Fact]
        public void TheServerStillAnswersAfterAKeyCodeWithoutHostPrinterAndAfterAMailboxErrorTheClientGets()
        {
            _client.Channel.ServiceSetKeyCode("ABCD-1234-EFGH");
            Assert.Equal("ABCD-1234-EFGH", _client.Channel.ServiceGetLicenseData().KeyCode);

            var request = new LantavoMailboxRequest { RequestType = LantavoMailboxRequestType.Children, SourceMailboxObject = new LantavoMailboxObject(5, "/tmp", true) };
            _client.Channel.ServiceMailboxRequest(request);
            var answer = _client.Next(nameof(ILantavoServiceCallback.ServiceCallbackHandleMailboxResponseError));
            Assert.Equal((request.RequestId, 5), ((Guid)answer[0], Assert.IsType<LantavoMailboxError>(answer[1]).MailboxId));
            Assert.Equal(LantavoPrinterPowerState.Unknown, _client.Channel.ServiceGetPrinterPowerState());
        }

        [Fact]
        public void TheDitherMetaInfoComesBack()
        {
            Assert.NotNull(_client.Channel.ServiceGetDitherParameterMetaInfo(new LantavoMediaIdentifier { MediaGroupId = 1, MediaId = 1 }));
        }
    }
}
