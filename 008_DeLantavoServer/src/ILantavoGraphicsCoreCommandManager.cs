using System;
using De.Lantavo.GraphicsEngine;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Queues graphics engine commands of the whole server and runs them, by priority, in graphics
    /// engine workers; every command ends with either <see cref="ExecutingCommandFinished"/> or
    /// <see cref="ExecutingCommandError"/>.
    /// </summary>
    public interface ILantavoGraphicsCoreCommandManager
    {
        /// <summary>
        /// Raised when a command has run successfully.
        /// </summary>
        event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandFinished;

        /// <summary>
        /// Raised when a command has failed.
        /// </summary>
        event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandError;

        /// <summary>
        /// Queues the command that the parameter describes.
        /// </summary>
        /// <param name="commandParameter">The parameter of the command.</param>
        void AddCommandFromParameter(LantavoGffCommandParameter commandParameter);

        /// <summary>
        /// Removes the queued commands that match; commands already running are not touched.
        /// </summary>
        /// <param name="predicate">Selects the commands to remove.</param>
        /// <returns>The number of commands removed.</returns>
        int ClearAllCommands(Func<LantavoGraphicsCoreCommand, bool> predicate);
    }
}
