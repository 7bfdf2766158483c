namespace De.Lantavo.Common.FileSystem
{
    using System;
    using System.IO;
    using System.Security.Cryptography;

    /// <summary>
    /// A file of the local file system that the server offers to a client.
    /// </summary>
    public class LantavoFileInfo : ILantavoFileInfo
    {
        private string _fingerprint;

        /// <summary>
        /// Describes a file whose fingerprint is taken from its content when first asked for.
        /// </summary>
        /// <param name="fullPath">The full path of the file.</param>
        public LantavoFileInfo(string fullPath)
            : this(fullPath, null)
        {
        }

        /// <summary>
        /// Describes a file with a known fingerprint.
        /// </summary>
        /// <param name="fullPath">The full path of the file.</param>
        /// <param name="fingerprint">The fingerprint of the file; null to take it from the content.</param>
        public LantavoFileInfo(string fullPath, string fingerprint)
        {
            FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
            _fingerprint = fingerprint;
        }

        /// <summary>
        /// The fingerprint of the file: the given one, or the SHA-256 of its content in hex; null
        /// when none was given and the file does not exist.
        /// </summary>
        public string Fingerprint
        {
            get
            {
                if (_fingerprint == null && File.Exists(FullPath))
                {
                    using (var sha = SHA256.Create())
                    using (FileStream stream = File.OpenRead(FullPath))
                    {
                        _fingerprint = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
                    }
                }

                return _fingerprint;
            }
        }

        /// <inheritdoc />
        public string FullPath { get; }

        /// <inheritdoc />
        public string DisplayName => Path.GetFileName(FullPath);

        /// <inheritdoc />
        public string DisplayFullPath => FullPath;

        /// <summary>
        /// Always 0: the file lies in the file system.
        /// </summary>
        public int MailboxId => 0;

        /// <inheritdoc />
        public long Size => File.Exists(FullPath) ? new FileInfo(FullPath).Length : 0;
    }
}
