namespace De.Lantavo.Common
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs one worker on the thread pool, never twice at once: a run asked for while the worker runs
    /// is made once after it, however many were asked for meanwhile.
    /// </summary>
    public sealed class LantavoTaskExecutionHelper
    {
        private readonly object _sync = new object();
        private Func<Task> _worker;
        private bool _running;
        private TaskCompletionSource<bool> _next;

        /// <summary>
        /// Creates the helper.
        /// </summary>
        /// <param name="name">The name the traces give the helper.</param>
        public LantavoTaskExecutionHelper(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The name the traces give the helper.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Sets the worker that each run awaits.
        /// </summary>
        /// <param name="worker">The worker.</param>
        /// <returns>This helper.</returns>
        public LantavoTaskExecutionHelper SetWorker(Func<Task> worker)
        {
            _worker = worker ?? throw new ArgumentNullException(nameof(worker));
            return this;
        }

        /// <summary>
        /// Asks for a run of the worker: now when it is idle, otherwise once after the current run.
        /// </summary>
        /// <param name="reason">Why the run is asked for (traced).</param>
        /// <returns>A task that ends with the run that covers this request; faulted when that run failed.</returns>
        public Task RunAsync(string reason)
        {
            if (_worker == null)
            {
                throw new InvalidOperationException("No worker is set for " + Name);
            }

            LantavoTracer.TraceDebug("{0} run requested by {1}", Name, reason);
            lock (_sync)
            {
                if (_next == null)
                {
                    _next = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                }

                Task result = _next.Task;
                if (!_running)
                {
                    StartNext();
                }

                return result;
            }
        }

        /// <summary>
        /// Starts the requested run; called under the lock.
        /// </summary>
        private void StartNext()
        {
            TaskCompletionSource<bool> current = _next;
            _next = null;
            _running = true;
            Task.Run(async () =>
            {
                try
                {
                    await _worker().ConfigureAwait(false);
                    current.TrySetResult(true);
                }
                catch (Exception exception)
                {
                    current.TrySetException(exception);
                }

                lock (_sync)
                {
                    _running = false;
                    if (_next != null)
                    {
                        StartNext();
                    }
                }
            });
        }
    }
}
