namespace De.Lantavo.Common
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs an asynchronous work item periodically: first after the due time, then each period after the previous
    /// run has ended, so two runs never overlap. Disposing stops the timer and cancels the running work.
    /// </summary>
    public sealed class LantavoTimer : IDisposable
    {
        private readonly object _sync = new object();
        private readonly string _name;
        private readonly int _dueTime;
        private readonly int _period;
        private readonly Func<CancellationToken, Task> _work;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private Timer _timer;
        private bool _disposed;

        /// <summary>
        /// Creates a timer.
        /// </summary>
        /// <param name="name">The name the timer is traced with.</param>
        /// <param name="dueTime">Milliseconds before the first run.</param>
        /// <param name="period">Milliseconds between the end of a run and the next one.</param>
        /// <param name="autoStart">True to start at once; otherwise <see cref="Start"/> starts the timer.</param>
        /// <param name="work">The work, given a token that is cancelled when the timer is disposed.</param>
        public LantavoTimer(string name, int dueTime, int period, bool autoStart, Func<CancellationToken, Task> work)
        {
            _name = name;
            _dueTime = dueTime;
            _period = period;
            _work = work ?? throw new ArgumentNullException(nameof(work));
            if (autoStart)
            {
                Start();
            }
        }

        /// <summary>
        /// Starts the timer; the first run follows after the due time. A started timer is left as it is.
        /// </summary>
        public void Start()
        {
            lock (_sync)
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(_name);
                }

                if (_timer == null)
                {
                    _timer = new Timer(Elapsed, null, _dueTime, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Stops the timer and cancels the running work.
        /// </summary>
        public void Dispose()
        {
            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                _timer?.Dispose();
                _cancellation.Cancel();
            }
        }

        private async void Elapsed(object state)
        {
            try
            {
                await _work(_cancellation.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex, "Timer {0} failed.", _name);
            }

            lock (_sync)
            {
                if (!_disposed)
                {
                    _timer.Change(_period, Timeout.Infinite);
                }
            }
        }
    }
}
