namespace De.Lantavo.Common
{
    using System;

    /// <summary>
    /// Helpers that trace around the work they run.
    /// </summary>
    public static partial class LantavoNewToolsPortable
    {
        /// <summary>
        /// Runs a callback between a trace of its start and one of its end.
        /// </summary>
        /// <param name="text">What the callback does, for the traces.</param>
        /// <param name="catchExceptions">True to trace an exception of the callback and give false instead of throwing it.</param>
        /// <param name="callback">The callback; it gives whether it succeeded.</param>
        /// <returns>What the callback gave; false when it threw and exceptions are caught.</returns>
        public static bool ExecuteCallbackWithSurroundTracing(string text, bool catchExceptions, Func<bool> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }

            LantavoTracer.TraceInfo("{0} started.", text);
            try
            {
                var result = callback();
                LantavoTracer.TraceInfo("{0} finished: {1}.", text, result ? "succeeded" : "failed");
                return result;
            }
            catch (Exception ex) when (catchExceptions)
            {
                LantavoTracer.TraceException(ex, "{0} failed.", text);
                return false;
            }
        }
    }
}
