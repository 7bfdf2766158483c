/*
 * Tests LantavoDomainSetting and the helpers for domain logins without reaching a directory. The
 * setting is checked in stages: active once a server and user name are set, valid once a password
 * is there, and able to move the plain password into PasswordEncrypted a single time through the
 * injected encryption provider and read it back through the decryption provider. A
 * DataContractSerializer round trip shows which values survive storage, and the static helpers are
 * checked on a security identifier, account names and a server name.
 */
namespace Lantavo.Tests.Common
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Crypto;
    using Xunit;

    // LantavoUserDomainProvider reaches no domain here (the stand-in of System.DirectoryServices.AccountManagement
    // is a machine in no domain), so these tests cover the setting and the helpers it rests on.
    public class DomainSettingTests
    {
        [Fact]
        public void ASettingBindsOnlyWithServerUserAndPasswordAndKeepsThePasswordEncryptedOnce()
        {
            // The same Crypt class serves both roles, so what Encrypt produces Decrypt can read
            // back.
            var setting = new LantavoDomainSetting { MasterSecretEncryptionProvider = new Crypt(), MasterSecretDecryptionProvider = new Crypt() };
            Assert.False(setting.IsActive());
            setting.ServerName = "127.0.0.1";
            setting.UserName = "admin";
            Assert.True(setting.IsActive());
            Assert.False(setting.IsValid());
            setting.Password = "secret";
            Assert.True(setting.IsValid());

            // The first call encrypts and clears Password; the second has nothing left to encrypt
            // and returns false, leaving PasswordEncrypted unchanged rather than encrypting it
            // twice.
            Assert.True(setting.EncryptPassword());
            Assert.False(setting.EncryptPassword());

            Assert.Null(setting.Password);
            Assert.Equal("enc:secret", setting.PasswordEncrypted);
            Assert.True(setting.IsValid());
            // GetPassword goes through Decrypt, which drops the four-character prefix when it gets
            // back the key Encrypt handed out.
            Assert.Equal("secret", setting.GetPassword());
        }

        [Fact]
        public void AStoredSettingKeepsItsValuesAndMapsGroupsRegardlessOfCase()
        {
            // PasswordEncrypted is set directly, without providers, so the round trip must keep it
            // as given.
            var setting = new LantavoDomainSetting { ServerName = "127.0.0.1", SslUsage = LantavoSslUsage.NoSsl, PasswordEncrypted = "x" };
            setting.GroupToRoleDictionary["Print Operators"] = "Operator";
            var serializer = new DataContractSerializer(typeof(LantavoDomainSetting));
            LantavoDomainSetting read;
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, setting);
                stream.Position = 0;
                read = (LantavoDomainSetting)serializer.ReadObject(stream);
            }

            Assert.Equal(LantavoSslUsage.NoSsl, read.SslUsage);
            // ServerPollingInterval was never set and still reads back as the default after
            // deserialization.
            Assert.Equal(LantavoDomainSetting.DefaultServerPollingInterval, read.ServerPollingInterval);
            Assert.Equal("x", read.PasswordEncrypted);
            // A lookup in capitals finds the mixed-case key, so the dictionary read back still
            // compares keys ignoring case.
            Assert.True(read.GroupToRoleDictionary.TryGetValue("PRINT OPERATORS", out string role));
            Assert.Equal("Operator", role);
            read.ClearGroupToRoleDictionary();
            Assert.Empty(read.GroupToRoleDictionary);
        }

        [Fact]
        public void DirectoryNamesAndSidsAreReadAsTheDirectoryWritesThem()
        {
            byte[] sid = { 0x01, 0x05, 0x00, 0x00, 0x00, 0x00, 0x00, 0x05, 0x15, 0x00, 0x00, 0x00, 0xC7, 0xF7, 0xFE, 0xD7, 0x7C, 0x77, 0x55, 0xC8, 0x94, 0x5A, 0xCE, 0x01, 0xF5, 0x03, 0x00, 0x00 };
            Assert.Equal("S-1-5-21-3623811015-3361044348-30300820-1013", LantavoNewToolsPortable.ConvertSidByteArrayToSidString(sid));
            // An array holding only the first 12 bytes of the one above must throw
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => LantavoNewToolsPortable.ConvertSidByteArrayToSidString(new byte[] { 0x01, 0x05, 0, 0, 0, 0, 0, 0x05, 0x15, 0, 0, 0 }));

            // Both results hold the domain first and the user second, whichever form the account
            // name takes: for a backslash name the part before it, for an @ name the part after
            // it.
            Assert.Equal(("CORP", "user"), LantavoCredentialHelper.GetUserNameAndDomainNameFromAccountName(@"CORP\user"));
            Assert.Equal(("corp.example.com", "user"), LantavoCredentialHelper.GetUserNameAndDomainNameFromAccountName("user@corp.example.com"));
            // The server name comes back unchanged, paired with a distinguished name made of every
            // label after the first.
            Assert.Equal(("dc1.corp.example.com", "DC=corp,DC=example,DC=com"), LantavoCredentialHelper.DecomposeServerName("dc1.corp.example.com"));
        }

        private class Crypt : ILantavoMasterSecretEncryptionProvider, ILantavoMasterSecretDecryptionProvider
        {
            /// <summary>
            /// The salt is one zero byte and the nonce null; Decrypt only looks at the key and the
            /// encrypted text.
            /// </summary>
            public (string encodedPublicKey, string encryptedSecret, byte[] salt, byte[] nonce) Encrypt(string secret) => ("key", "enc:" + secret, new byte[1], null);

            /// <summary>
            /// Any other key gives null; Substring(4) removes the prefix Encrypt added.
            /// </summary>
            public string Decrypt(string encryptedSecret, string encodedPublicKey, byte[] salt, byte[] nonce) => encodedPublicKey == "key" ? encryptedSecret.Substring(4) : null;
        }
    }
}
