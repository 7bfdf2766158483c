namespace De.Lantavo.Common
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Detail of the fault sent when a client id logs on a second time.
    /// </summary>
    [DataContract]
    public class LantavoServiceConcurrentLogOnFaultDetail : LantavoServiceFaultDetail
    {
        /// <summary>Initializes a new instance of the <see cref="LantavoServiceConcurrentLogOnFaultDetail"/> class.</summary>
        public LantavoServiceConcurrentLogOnFaultDetail()
        {
        }

        /// <summary>Initializes a new instance from the exception.</summary>
        /// <param name="exception">The exception.</param>
        public LantavoServiceConcurrentLogOnFaultDetail(LantavoConcurrentLogOnException exception)
            : base(exception)
        {
        }
    }
}
