namespace Lantavo.Tests.Server
{
    using System;
    using System.IO;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Crypto;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Server;

    /// <summary>The data folder of the server's App.config, which the build points into the test output.</summary>
    internal static class ServerData
    {
        /// <summary>The tests that use the data folder run one after the other.</summary>
        public const string Collection = "ServerData";

        public static string Directory { get; } = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile), "ServerData");

        /// <summary>Empties the data folder.</summary>
        public static string Reset()
        {
            if (System.IO.Directory.Exists(Directory))
            {
                System.IO.Directory.Delete(Directory, true);
            }
            return Directory;
        }

        /// <summary>Makes the setting manager of the print server.</summary>
        public static LantavoSettingManager NewSettingManager(ILantavoSessionManager sessionManager, ILantavoProviders providers)
        {
            return new LantavoSettingManager(sessionManager, providers, LantavoServerType.OnlineWithPrint, new NoEncryption());
        }

        private sealed class NoEncryption : ILantavoSimpleMasterSecretEncryptionProvider
        {
            public (string encodedPublicKey, string encryptedSecret, byte[] salt, byte[] nonce) Encrypt(string secret, string publicServerMasterKey)
            {
                throw new NotSupportedException();
            }
        }
    }
}
