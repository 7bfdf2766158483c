namespace De.Lantavo.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// A stream one thread writes while another reads it: what is read is dropped, a read waits for
    /// data, and a write of no bytes with a null buffer marks the end of the data.
    /// </summary>
    public class LantavoSlidingStream : Stream
    {
        private readonly object _syncRoot = new object();
        private readonly Queue<byte[]> _chunks = new Queue<byte[]>();
        private int _chunkOffset;
        private long _length;
        private long _position;
        private bool _endOfData;
        private bool _disposed;

        /// <inheritdoc/>
        public override bool CanRead => !_disposed;

        /// <inheritdoc/>
        public override bool CanSeek => false;

        /// <inheritdoc/>
        public override bool CanWrite => !_disposed && !_endOfData;

        /// <summary>
        /// The number of bytes written so far.
        /// </summary>
        public override long Length
        {
            get
            {
                lock (_syncRoot)
                {
                    return _length;
                }
            }
        }

        /// <summary>
        /// The number of bytes read so far; it cannot be set.
        /// </summary>
        public override long Position
        {
            get
            {
                lock (_syncRoot)
                {
                    return _position;
                }
            }

            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Reads what has been written and not yet read, waiting until some data or the end of the
        /// data is there.
        /// </summary>
        /// <returns>The number of bytes read; 0 at the end of the data.</returns>
        /// <exception cref="ObjectDisposedException">If the stream is disposed</exception>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            lock (_syncRoot)
            {
                while (_chunks.Count == 0 && !_endOfData && !_disposed)
                {
                    Monitor.Wait(_syncRoot);
                }

                ThrowIfDisposed();
                int read = 0;
                while (read < count && _chunks.Count > 0)
                {
                    byte[] chunk = _chunks.Peek();
                    int part = Math.Min(count - read, chunk.Length - _chunkOffset);
                    Buffer.BlockCopy(chunk, _chunkOffset, buffer, offset + read, part);
                    read += part;
                    _chunkOffset += part;
                    if (_chunkOffset == chunk.Length)
                    {
                        _chunks.Dequeue();
                        _chunkOffset = 0;
                    }
                }

                _position += read;
                return read;
            }
        }

        /// <summary>
        /// Adds data for the reader; a null buffer with no bytes marks the end of the data.
        /// </summary>
        /// <exception cref="ObjectDisposedException">If the stream is disposed</exception>
        /// <exception cref="InvalidOperationException">If the end of the data was marked before</exception>
        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (_syncRoot)
            {
                ThrowIfDisposed();
                if (_endOfData)
                {
                    throw new InvalidOperationException("The end of the data has been written");
                }

                if (buffer == null && count == 0)
                {
                    _endOfData = true;
                }
                else if (count > 0)
                {
                    var chunk = new byte[count];
                    Buffer.BlockCopy(buffer, offset, chunk, 0, count);
                    _chunks.Enqueue(chunk);
                    _length += count;
                }

                Monitor.PulseAll(_syncRoot);
            }
        }

        /// <inheritdoc/>
        public override void Flush()
        {
        }

        /// <inheritdoc/>
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Drops the data; a waiting reader and every later call fail with an ObjectDisposedException.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            lock (_syncRoot)
            {
                _disposed = true;
                _chunks.Clear();
                Monitor.PulseAll(_syncRoot);
            }

            base.Dispose(disposing);
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }
    }
}
