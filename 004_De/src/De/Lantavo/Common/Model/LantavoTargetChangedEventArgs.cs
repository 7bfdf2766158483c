namespace De.Lantavo.Common.Model
{
    using System;

    /// <summary>
    /// Tells which target changed and what changed about it.
    /// </summary>
    public class LantavoTargetChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments.
        /// </summary>
        /// <param name="targetId">The id of the target that changed.</param>
        /// <param name="changeType">What changed.</param>
        public LantavoTargetChangedEventArgs(long targetId, LantavoTargetChangeTypes changeType)
        {
            TargetId = targetId;
            ChangeType = changeType;
        }

        /// <summary>
        /// The id of the target that changed.
        /// </summary>
        public long TargetId { get; }

        /// <summary>
        /// What changed.
        /// </summary>
        public LantavoTargetChangeTypes ChangeType { get; }
    }
}
