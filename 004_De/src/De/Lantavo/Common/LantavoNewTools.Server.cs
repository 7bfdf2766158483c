namespace De.Lantavo.Common
{
    using System;
    using System.ComponentModel;
    using System.Configuration;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Security.Cryptography;
    using System.Xml;

    /// <summary>
    /// Helpers of the server: application settings, paths and the protected setting files.
    /// </summary>
    public static partial class LantavoNewTools
    {
        /// <summary>
        /// Gets or sets the program that shreds files securely; empty deletes them normally.
        /// </summary>
        public static string SecureFileShreddingTool { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the arguments of the shredding program; {0} stands for the file.
        /// </summary>
        public static string SecureFileShreddingToolArguments { get; set; } = "\"{0}\"";

        /// <summary>
        /// Reads an application setting that is not an enumeration.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="reader">The reader of the application settings.</param>
        /// <param name="key">The key of the setting.</param>
        /// <param name="defaultValue">The value when the key is missing or its value does not convert.</param>
        public static T ReadNonEnumValue<T>(AppSettingsReader reader, string key, T defaultValue)
        {
            string text = ReadText(reader, key);
            if (text == null)
            {
                return defaultValue;
            }
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, text);
            }
            catch (Exception ex) when (ex is FormatException || ex is NotSupportedException || ex.InnerException is FormatException || ex.InnerException is OverflowException)
            {
                LantavoTracer.TraceWarning("The value '{0}' of setting {1} is not a {2}; {3} is used.", text, key, typeof(T).Name, defaultValue);
                return defaultValue;
            }
        }

        /// <summary>
        /// Reads an application setting that names a member of an enumeration (flags separated by commas).
        /// </summary>
        /// <typeparam name="T">The enumeration.</typeparam>
        /// <param name="reader">The reader of the application settings.</param>
        /// <param name="key">The key of the setting.</param>
        /// <param name="defaultValue">The value when the key is missing or names no member.</param>
        public static T ReadEnumValue<T>(AppSettingsReader reader, string key, T defaultValue)
            where T : struct
        {
            string text = ReadText(reader, key);
            if (text == null)
            {
                return defaultValue;
            }
            if (Enum.TryParse(text, true, out T value))
            {
                return value;
            }
            LantavoTracer.TraceWarning("The value '{0}' of setting {1} is no {2}; {3} is used.", text, key, typeof(T).Name, defaultValue);
            return defaultValue;
        }

        /// <summary>
        /// Roots a relative path under the given directory; an empty or rooted path stays as it is.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="rootDirectory">The directory a relative path is placed under.</param>
        public static string GetRootedPath(string path, string rootDirectory)
        {
            if (string.IsNullOrWhiteSpace(path) || Path.IsPathRooted(path))
            {
                return path;
            }
            return Path.Combine(rootDirectory, path);
        }

        /// <summary>
        /// Writes an object as data contract XML, protected for this machine, into a file; the file is
        /// replaced only once the new content is complete.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="file">The file.</param>
        /// <param name="value">The object.</param>
        /// <exception cref="ArgumentException">The file name is empty.</exception>
        /// <exception cref="SerializationException">The object cannot be serialized.</exception>
        /// <exception cref="LantavoSaveFileException">The file cannot be written.</exception>
        public static void ToFile<T>(string file, T value)
        {
            if (string.IsNullOrEmpty(file))
            {
                throw new ArgumentException("No file name given.", nameof(file));
            }

            byte[] data;
            using (var stream = new MemoryStream())
            {
                new DataContractSerializer(typeof(T)).WriteObject(stream, value);
                data = ProtectedData.Protect(stream.ToArray(), null, DataProtectionScope.LocalMachine);
            }

            string temporaryFile = file + ".tmp";
            try
            {
                string directory = Path.GetDirectoryName(Path.GetFullPath(file));
                Directory.CreateDirectory(directory);
                File.WriteAllBytes(temporaryFile, data);
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                File.Move(temporaryFile, file);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new LantavoSaveFileException(file, ex);
            }
        }

        /// <summary>
        /// Reads an object written by <see cref="ToFile{T}"/>.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="file">The file.</param>
        /// <exception cref="FileNotFoundException">The file does not exist.</exception>
        /// <exception cref="CryptographicException">The file was not protected on this machine.</exception>
        /// <exception cref="ArgumentException">The content is not a <typeparamref name="T"/>.</exception>
        public static T FromFile<T>(string file)
        {
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("The file does not exist.", file);
            }

            byte[] data = ProtectedData.Unprotect(File.ReadAllBytes(file), null, DataProtectionScope.LocalMachine);
            try
            {
                using (var stream = new MemoryStream(data))
                {
                    return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
                }
            }
            catch (Exception ex) when (ex is SerializationException || ex is XmlException || ex is InvalidCastException)
            {
                throw new ArgumentException(LantavoNewToolsPortable.InvariantFormat("The file {0} holds no {1}.", file, typeof(T).Name), nameof(file), ex);
            }
        }

        /// <summary>
        /// Creates a directory when it does not exist.
        /// </summary>
        /// <param name="directory">The directory.</param>
        public static void CheckOrCreateDirectory(string directory)
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// Places the file name of a path in a folder; any folder part of the path is left out.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="fileNamePath">A file name or a path whose file name is taken.</param>
        public static string CombinePathWithFileName(this string folder, string fileNamePath)
        {
            return Path.Combine(folder, Path.GetFileName(fileNamePath ?? string.Empty));
        }

        /// <summary>
        /// Deletes a file, with <see cref="SecureFileShreddingTool"/> when asked and one is set.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="secure">Whether the file is shredded.</param>
        /// <exception cref="LantavoOperationFailedException">The file could not be deleted.</exception>
        public static void SecureOrNormalDeleteFile(string file, bool secure)
        {
            if (!File.Exists(file))
            {
                return;
            }
            try
            {
                if (secure && !string.IsNullOrWhiteSpace(SecureFileShreddingTool))
                {
                    using (Process shredder = Process.Start(new ProcessStartInfo(SecureFileShreddingTool, string.Format(CultureInfo.InvariantCulture, SecureFileShreddingToolArguments, file)) { UseShellExecute = false, CreateNoWindow = true }))
                    {
                        shredder.WaitForExit();
                        if (shredder.ExitCode != 0)
                        {
                            throw new LantavoOperationFailedException(LantavoNewToolsPortable.InvariantFormat("Shredding {0} ended with {1}.", file, shredder.ExitCode));
                        }
                    }
                }
                else
                {
                    File.Delete(file);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.ComponentModel.Win32Exception)
            {
                throw new LantavoOperationFailedException(LantavoNewToolsPortable.InvariantFormat("The file {0} could not be deleted.", file), ex);
            }
        }

        private static string ReadText(AppSettingsReader reader, string key)
        {
            try
            {
                return (string)reader.GetValue(key, typeof(string));
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Gives the relative id of an account (the last part of its SID) in the domain of the given base SID.
        /// </summary>
        /// <param name="sid">The SID of the account.</param>
        /// <param name="baseSid">The SID of the domain; null takes the account's own domain.</param>
        /// <returns>The relative id, <see cref="int.MaxValue"/> when it is larger; 0 when the account is not of that domain.</returns>
        public static int GetRelativeIdFromSid(System.Security.Principal.SecurityIdentifier sid, string baseSid)
        {
            if (sid == null)
            {
                throw new ArgumentNullException(nameof(sid));
            }

            var value = sid.Value;
            var separator = value.LastIndexOf('-');
            if (separator < 0 || baseSid != null && !string.Equals(value.Substring(0, separator), baseSid, StringComparison.OrdinalIgnoreCase))
            {
                return 0;
            }

            return long.TryParse(value.Substring(separator + 1), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var relativeId)
                ? (int)Math.Min(relativeId, int.MaxValue)
                : 0;
        }
    }
}
