namespace De.Lantavo.Common
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Detail of the fault sent when an operation could not be carried out.
    /// </summary>
    [DataContract]
    public class LantavoServiceOperationFailedFaultDetail : LantavoServiceFaultDetail
    {
        /// <summary>Initializes a new instance of the <see cref="LantavoServiceOperationFailedFaultDetail"/> class.</summary>
        public LantavoServiceOperationFailedFaultDetail()
        {
        }

        /// <summary>Initializes a new instance from the exception.</summary>
        /// <param name="exception">The exception.</param>
        public LantavoServiceOperationFailedFaultDetail(LantavoOperationFailedException exception)
            : base(exception)
        {
        }
    }
}
