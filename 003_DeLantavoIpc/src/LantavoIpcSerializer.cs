namespace De.Lantavo.Ipc {
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Xml;

    /// <summary>
    /// The framing of commands and replies on the pipe: a four byte length (little endian) and the
    /// command serialized with the NetDataContractSerializer (binary XML), which carries the type and
    /// both the data contract model and [Serializable] classes and exceptions.
    /// </summary>
    public static class LantavoIpcSerializer {
        /// <summary>
        /// The largest frame read; a longer length means the stream is out of step.
        /// </summary>
        public const int MaximumFrameLength = 256 * 1024 * 1024;

        /// <summary>
        /// Writes one command.
        /// </summary>
        /// <param name="stream">The pipe.</param>
        /// <param name="command">The command or reply.</param>
        public static void Write(Stream stream, LantavoIpcCommandBase command) {
            if (stream == null) {
                throw new ArgumentNullException(nameof(stream));
            }

            byte[] payload;
            using (var buffer = new MemoryStream()) {
                using (var writer = XmlDictionaryWriter.CreateBinaryWriter(buffer)) {
                    new NetDataContractSerializer().WriteObject(writer, command);
                }

                payload = buffer.ToArray();
            }

            var frame = new byte[4 + payload.Length];
            BitConverter.GetBytes(payload.Length).CopyTo(frame, 0);
            payload.CopyTo(frame, 4);
            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        /// <summary>
        /// Reads one command.
        /// </summary>
        /// <param name="stream">The pipe.</param>
        /// <returns>The command; null when the other side closed the pipe.</returns>
        /// <exception cref="IOException">If the pipe ends inside a frame or the frame is not a command</exception>
        public static LantavoIpcCommandBase Read(Stream stream) {
            var header = new byte[4];
            if (!ReadFully(stream, header, true)) {
                return null;
            }

            int length = BitConverter.ToInt32(header, 0);
            if (length < 0 || length > MaximumFrameLength) {
                throw new IOException("Invalid frame length " + length);
            }

            var payload = new byte[length];
            ReadFully(stream, payload, false);
            using (var reader = XmlDictionaryReader.CreateBinaryReader(payload, XmlDictionaryReaderQuotas.Max)) {
                return new NetDataContractSerializer().ReadObject(reader) as LantavoIpcCommandBase
                    ?? throw new IOException("The frame holds no command");
            }
        }

        private static bool ReadFully(Stream stream, byte[] buffer, bool endAllowed) {
            int offset = 0;
            while (offset < buffer.Length) {
                int read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read <= 0) {
                    if (offset == 0 && endAllowed) {
                        return false;
                    }

                    throw new EndOfStreamException("The pipe ended inside a frame");
                }

                offset += read;
            }

            return true;
        }
    }
}
