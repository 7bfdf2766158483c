namespace De.Lantavo.Common
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Thrown when the job or accounting storage failed.
    /// </summary>
    [Serializable]
    public class LantavoStorageException : Exception
    {
        /// <summary>Initializes a new instance with a message.</summary>
        /// <param name="message">The message.</param>
        public LantavoStorageException(string message)
            : base(message)
        {
        }

        /// <summary>Initializes a new instance from the exception that caused it.</summary>
        /// <param name="innerException">The cause.</param>
        public LantavoStorageException(Exception innerException)
            : base(innerException?.Message, innerException)
        {
        }

        /// <summary>Initializes a new instance from serialized data.</summary>
        protected LantavoStorageException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
