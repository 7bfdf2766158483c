namespace De.Lantavo.Common.Crypto
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Timers;

    /// <summary>
    /// The session salt of the server, which clients make their log on tokens with: a new salt replaces the
    /// current one every <see cref="TimerInterval"/> milliseconds, and the one before stays valid, so a token
    /// made just before a change still counts. With a folder, the two salts are kept in a file there and read
    /// again at the next start.
    /// </summary>
    public sealed class LantavoPeriodicChangingSessionSalt : IDisposable
    {
        /// <summary>
        /// How often the salt changes when nothing else is set: once a day, in milliseconds.
        /// </summary>
        public const int DefaultTimerInterval = 86400000;

        /// <summary>
        /// The name of the file the salts are kept in when no other name is given.
        /// </summary>
        public const string DefaultFileName = "session_salt.dat";

        private readonly object _lock = new object();
        private readonly string _filePath;
        private readonly ILantavoSaltGenerator _saltGenerator;
        private Timer _timer;
        private byte[] _current;
        private byte[] _previous;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoPeriodicChangingSessionSalt"/> class.
        /// </summary>
        /// <param name="directory">The folder the salts are kept in; null keeps them in memory only.</param>
        /// <param name="fileName">The name of the file in that folder; null for <see cref="DefaultFileName"/>.</param>
        /// <param name="saltGenerator">What makes the salts.</param>
        public LantavoPeriodicChangingSessionSalt(string directory, string fileName, ILantavoSaltGenerator saltGenerator)
        {
            _saltGenerator = saltGenerator ?? throw new ArgumentNullException(nameof(saltGenerator));
            _filePath = directory == null ? null : Path.Combine(directory, fileName ?? DefaultFileName);
        }

        /// <summary>
        /// Raised after the salt has changed.
        /// </summary>
        public event EventHandler SessionSaltChanged;

        /// <summary>
        /// Gets or sets how often the salt changes, in milliseconds; 0 or less: never. Set it before
        /// <see cref="InitPeriodicChangingSalt"/>.
        /// </summary>
        public int TimerInterval { get; set; } = DefaultTimerInterval;

        /// <summary>
        /// Gets the current salt and the one before it (while there is one).
        /// </summary>
        public IEnumerable<byte[]> SessionSalts
        {
            get
            {
                lock (_lock)
                {
                    return new[] { _current, _previous }.Where(x => x != null).ToList();
                }
            }
        }

        /// <summary>
        /// Reads the salts kept in the file, or makes a first one, and starts changing it.
        /// </summary>
        public void InitPeriodicChangingSalt()
        {
            lock (_lock)
            {
                if (!TryRead())
                {
                    _current = _saltGenerator.GetSalt();
                    _previous = null;
                    Write();
                }

                if (TimerInterval > 0 && _timer == null)
                {
                    _timer = new Timer(TimerInterval) { AutoReset = true };
                    _timer.Elapsed += (sender, e) => ChangeSalt();
                    _timer.Start();
                }
            }
        }

        /// <summary>
        /// Replaces the current salt by a new one; the current one becomes the one before.
        /// </summary>
        public void ChangeSalt()
        {
            lock (_lock)
            {
                _previous = _current;
                _current = _saltGenerator.GetSalt();
                Write();
            }

            SessionSaltChanged.Raise(this, EventArgs.Empty);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            lock (_lock)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        private bool TryRead()
        {
            if (_filePath == null || !File.Exists(_filePath))
            {
                return false;
            }

            try
            {
                var lines = File.ReadAllLines(_filePath).Where(x => x.Length != 0).Select(Convert.FromBase64String).ToArray();
                if (lines.Length == 0)
                {
                    return false;
                }

                _current = lines[0];
                _previous = lines.Length > 1 ? lines[1] : null;
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is FormatException || ex is UnauthorizedAccessException)
            {
                LantavoTracer.TraceException(ex);
                return false;
            }
        }

        private void Write()
        {
            if (_filePath == null)
            {
                return;
            }

            try
            {
                File.WriteAllLines(_filePath, new[] { _current, _previous }.Where(x => x != null).Select(Convert.ToBase64String));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                LantavoTracer.TraceException(ex);
            }
        }
    }
}
