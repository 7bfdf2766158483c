namespace De.Lantavo.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs the sub-processes of one process one after another in the order of their order numbers, whichever
    /// thread hands them in and in whatever order they arrive: a sub-process runs once every lower order number
    /// has run (sub-processes of one number run in the order they came), and none runs while the process is
    /// paused. The final sub-process ends the process: the completing task runs after it, and sub-processes
    /// handed in after that are refused.
    /// </summary>
    /// <typeparam name="T">The type of the key the process is filed under by its owner.</typeparam>
    public class LantavoProcessSynchronizer<T>
    {
        private readonly object _sync = new object();
        private readonly List<SubProcess> _waiting = new List<SubProcess>();
        private readonly Func<LantavoProcessSynchronizer<T>, Task> _startingTask;
        private readonly Action<LantavoProcessSynchronizer<T>, int, Exception> _subProcessFailed;
        private readonly TaskScheduler _taskScheduler;
        private readonly Func<LantavoProcessSynchronizer<T>, Task> _completingTask;
        private bool _isProcessPaused;
        private bool _isRunning;
        private bool _isStarted;
        private int _highestOrderNumberRun;
        private long _arrival;

        /// <summary>
        /// Creates the process.
        /// </summary>
        /// <param name="isProcessPaused">Whether the process starts paused (see <see cref="TrySetProcessPaused"/>).</param>
        /// <param name="startingTask">Run before the first sub-process; <c>null</c> for none.</param>
        /// <param name="subProcessFailed">Told of each sub-process that throws, with its order number; <c>null</c> for none.</param>
        /// <param name="taskScheduler">Runs the sub-processes; <c>null</c> for the default scheduler.</param>
        /// <param name="completingTask">Run after the final sub-process; <c>null</c> for none.</param>
        protected LantavoProcessSynchronizer(bool isProcessPaused,
            Func<LantavoProcessSynchronizer<T>, Task> startingTask,
            Action<LantavoProcessSynchronizer<T>, int, Exception> subProcessFailed,
            TaskScheduler taskScheduler,
            Func<LantavoProcessSynchronizer<T>, Task> completingTask)
        {
            _isProcessPaused = isProcessPaused;
            _startingTask = startingTask;
            _subProcessFailed = subProcessFailed;
            _taskScheduler = taskScheduler ?? TaskScheduler.Default;
            _completingTask = completingTask;
        }

        /// <summary>
        /// The first exception a sub-process threw, or <c>null</c>.
        /// </summary>
        public Exception ProcessException { get; private set; }

        /// <summary>
        /// The order number of the sub-process that threw <see cref="ProcessException"/>.
        /// </summary>
        public int ProcessExceptionOrderNumber { get; private set; }

        /// <summary>
        /// Whether the final sub-process and the completing task have run.
        /// </summary>
        public bool IsProcessCompleted { get; private set; }

        /// <summary>
        /// Hands in a sub-process.
        /// </summary>
        /// <param name="isFinalSubProcess">Whether the sub-process ends the process.</param>
        /// <param name="orderNumber">Its place in the order (1 for the first).</param>
        /// <param name="action">The work.</param>
        /// <returns><c>false</c> if the process has already completed; the sub-process is dropped then.</returns>
        public bool AddSubProcess(bool isFinalSubProcess, int orderNumber, Action action)
        {
            lock (_sync)
            {
                if (IsProcessCompleted)
                {
                    return false;
                }

                _waiting.Add(new SubProcess(isFinalSubProcess, orderNumber, _arrival++, action));
                RunIfDue();
                return true;
            }
        }

        /// <summary>
        /// Pauses or resumes the process.
        /// </summary>
        /// <param name="isProcessPaused">Whether to pause it.</param>
        /// <returns><c>false</c> if the process is already completed.</returns>
        public bool TrySetProcessPaused(bool isProcessPaused)
        {
            lock (_sync)
            {
                if (IsProcessCompleted)
                {
                    return false;
                }

                _isProcessPaused = isProcessPaused;
                RunIfDue();
                return true;
            }
        }

        // Called under _sync: starts the runner when a sub-process is due and none runs.
        private void RunIfDue()
        {
            if (_isRunning || _isProcessPaused || NextDue() == null)
            {
                return;
            }

            _isRunning = true;
            Task.Factory.StartNew(RunDue, default, TaskCreationOptions.None, _taskScheduler);
        }

        // Called under _sync: the earliest waiting sub-process whose lower order numbers have all run.
        private SubProcess NextDue()
        {
            SubProcess next = _waiting.OrderBy(x => x.OrderNumber).ThenBy(x => x.Arrival).FirstOrDefault();
            return next != null && next.OrderNumber <= _highestOrderNumberRun + 1 ? next : null;
        }

        private void RunDue()
        {
            if (!_isStarted)
            {
                _isStarted = true;
                _startingTask?.Invoke(this)?.Wait();
            }

            while (true)
            {
                SubProcess next;
                lock (_sync)
                {
                    next = _isProcessPaused ? null : NextDue();
                    if (next == null)
                    {
                        _isRunning = false;
                        return;
                    }

                    _waiting.Remove(next);
                }

                try
                {
                    next.Action?.Invoke();
                }
                catch (Exception ex)
                {
                    if (ProcessException == null)
                    {
                        ProcessException = ex;
                        ProcessExceptionOrderNumber = next.OrderNumber;
                    }

                    _subProcessFailed?.Invoke(this, next.OrderNumber, ex);
                }

                lock (_sync)
                {
                    _highestOrderNumberRun = Math.Max(_highestOrderNumberRun, next.OrderNumber);
                }

                if (next.IsFinal)
                {
                    _completingTask?.Invoke(this)?.Wait();
                    lock (_sync)
                    {
                        IsProcessCompleted = true;
                        _waiting.Clear();
                        _isRunning = false;
                    }

                    return;
                }
            }
        }

        private sealed class SubProcess
        {
            public SubProcess(bool isFinal, int orderNumber, long arrival, Action action)
            {
                IsFinal = isFinal;
                OrderNumber = orderNumber;
                Arrival = arrival;
                Action = action;
            }

            public bool IsFinal { get; }

            public int OrderNumber { get; }

            public long Arrival { get; }

            public Action Action { get; }
        }
    }
}
