namespace De.Lantavo.Common
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Extensions of tasks.
    /// </summary>
    public static class LantavoTaskExtensions
    {
        /// <summary>
        /// Lets the task run on without waiting for it; a fault is traced with the given name
        /// instead of going unobserved.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="name">The name the trace gives the task.</param>
        public static void WaitNot(this Task task, string name)
        {
            task?.ContinueWith(
                t => LantavoTracer.TraceException(t.Exception, "Task {0} failed.", name),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Gives a task that has already completed.
        /// </summary>
        public static Task CreateCompletedTask()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Turns an action into a task function that runs the action and gives a completed task.
        /// </summary>
        /// <param name="action">The action.</param>
        public static Func<Task> CreateCompletedTaskFunction(this Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            return () =>
            {
                action();
                return CreateCompletedTask();
            };
        }
    }
}
