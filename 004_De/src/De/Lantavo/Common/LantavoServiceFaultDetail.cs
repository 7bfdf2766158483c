namespace De.Lantavo.Common
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Detail of a fault the server sends for an exception it did not expect.
    /// </summary>
    [DataContract]
    public class LantavoServiceFaultDetail
    {
        /// <summary>Initializes a new instance of the <see cref="LantavoServiceFaultDetail"/> class.</summary>
        public LantavoServiceFaultDetail()
        {
        }

        /// <summary>Initializes a new instance from the exception.</summary>
        /// <param name="exception">The exception.</param>
        public LantavoServiceFaultDetail(Exception exception)
        {
            Message = exception?.Message;
            ExceptionType = exception?.GetType().FullName;
        }

        /// <summary>Gets or sets the message of the exception.</summary>
        [DataMember]
        public string Message { get; set; }

        /// <summary>Gets or sets the full name of the exception's type.</summary>
        [DataMember]
        public string ExceptionType { get; set; }
    }
}
