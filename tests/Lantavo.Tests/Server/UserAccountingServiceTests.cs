/*
 * Tests a full StartedServer reached over net.tcp through a service client. A user saved with the
 * administrator role and a password authenticates with that password, encrypted against the
 * server's public master key, and a newly saved role is listed afterwards.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Crypto;
    using De.Lantavo.Common.Model;
    using Xunit;

    /// <summary>Users and roles a client saves through the service, started as the server starts it, on net.tcp.</summary>
    [Collection(nameof(Lantavo.Tests.Persistence.PersistenceTests))]
    public sealed class UserAccountingServiceTests : IDisposable
    {
        /// <summary>
        /// Each test starts its own server, and Dispose stops it and removes its databases.
        /// </summary>
        private readonly StartedServer _server = new StartedServer();

        [Fact]
        public void ANewUserSavedWithARoleAndAPasswordLogsOnWithItAndANewRoleIsReadBack()
        {
            using (var client = new ServiceClient(_server.Host.Address))
            {
                var service = client.Channel;
                service.ServiceLogOn(Guid.NewGuid(), LantavoClientTypes.GenericClient);
                // Item2 of the result is the role list, from which the administrator role is taken
                // by display name.
                var administrator = service.ServiceGetAllUsersRolesAndFeaturesAsync().Result.Item2.Single(x => x.DisplayName == LantavoRole.ROLENAME_ADMINISTRATOR);
                service.ServiceSaveUsersAsync(new[] { new LantavoUser { DisplayName = "anna", IsActive = true, IsLocal = true, Password = "pw", Roles = { administrator } } }, null).Wait();

                // The password is encrypted with the server's public key, and the resulting key,
                // ciphertext, salt and nonce make up the credential below.
                var (key, encrypted, salt, nonce) = new LantavoMasterSecretClientProvider(new LantavoSaltGenerator(), null, service.ServiceGetPublicServerMasterKeyAsync().Result).Encrypt("pw");
                var anna = service.ServiceAuthenticateUserAsync(new LantavoCredential { Identifier = "anna", PasswordEncrypted = encrypted, PasswordPublicKey = key, PasswordSalt = salt, PasswordNonce = nonce }).Result.User;
                Assert.Equal(LantavoRole.ROLENAME_ADMINISTRATOR, anna.Roles.Single().DisplayName);

                service.ServiceSaveRolesAsync(new[] { new LantavoRole { DisplayName = "Operators" } }).Wait();
                Assert.Contains("Operators", service.ServiceGetAllUsersRolesAndFeaturesAsync().Result.Item2.Select(x => x.DisplayName));
            }
        }

        public void Dispose()
        {
            _server.Dispose();
        }
    }
}
