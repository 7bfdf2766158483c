namespace De.Lantavo.Common
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Thrown when a client logs on while a session with the same client id is still open.
    /// </summary>
    [Serializable]
    public class LantavoConcurrentLogOnException : Exception
    {
        /// <summary>Initializes a new instance of the <see cref="LantavoConcurrentLogOnException"/> class.</summary>
        public LantavoConcurrentLogOnException()
            : base("A client with the same client id is already logged on.")
        {
        }

        /// <summary>Initializes a new instance with a message.</summary>
        /// <param name="message">The message.</param>
        public LantavoConcurrentLogOnException(string message)
            : base(message)
        {
        }

        /// <summary>Initializes a new instance from serialized data.</summary>
        protected LantavoConcurrentLogOnException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
