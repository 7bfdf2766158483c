using De.Lantavo.GraphicsEngine;

namespace De.Lantavo.Server
{
    /// <summary>
    /// A graphics engine command queued in the <see cref="ILantavoGraphicsCoreCommandManager"/>.
    /// </summary>
    public sealed class LantavoGraphicsCoreCommand
    {
        /// <summary>
        /// Creates the command of a parameter.
        /// </summary>
        /// <param name="commandParameter">The parameter of the command.</param>
        /// <param name="sequenceNumber">The position of the command in the order it was queued.</param>
        public LantavoGraphicsCoreCommand(LantavoGffCommandParameter commandParameter, long sequenceNumber)
        {
            CommandParameter = commandParameter;
            SequenceNumber = sequenceNumber;
        }

        /// <summary>
        /// The kind of the command.
        /// </summary>
        public LantavoGffCommandType CommandType => CommandParameter.CommandType;

        /// <summary>
        /// The parameter of the command.
        /// </summary>
        public LantavoGffCommandParameter CommandParameter { get; }

        /// <summary>
        /// The position of the command in the order it was queued; of two commands of one priority
        /// the earlier runs first.
        /// </summary>
        public long SequenceNumber { get; }
    }
}
