namespace De.Lantavo.Common
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Thrown when an operation of the server could not be carried out.
    /// </summary>
    [Serializable]
    public class LantavoOperationFailedException : Exception
    {
        /// <summary>Initializes a new instance with a message.</summary>
        /// <param name="message">The message.</param>
        public LantavoOperationFailedException(string message)
            : base(message)
        {
        }

        /// <summary>Initializes a new instance with a message and the exception that caused it.</summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The cause.</param>
        public LantavoOperationFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>Initializes a new instance from the exception that caused it.</summary>
        /// <param name="innerException">The cause.</param>
        public LantavoOperationFailedException(Exception innerException)
            : base(innerException?.Message, innerException)
        {
        }

        /// <summary>Initializes a new instance from serialized data.</summary>
        protected LantavoOperationFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
