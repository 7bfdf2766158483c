namespace De.Lantavo.Client.XamlTools
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs work for the bound properties of the view models. The client has no UI thread of its
    /// own here (there is no WPF dispatcher on this platform), so the work runs on the calling thread.
    /// </summary>
    public static class LantavoDispatcherHelper
    {
        /// <summary>
        /// Runs an action.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>A task that has ended when the action has run, faulted if it threw.</returns>
        public static Task RunNormalPriorityAsync(Action action)
        {
            try
            {
                action();
                return Task.FromResult<object>(null);
            }
            catch (Exception ex)
            {
                var failed = new TaskCompletionSource<object>();
                failed.SetException(ex);
                return failed.Task;
            }
        }
    }
}
