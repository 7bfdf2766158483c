namespace De.Lantavo.Common
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Detail of the fault sent when the storage failed.
    /// </summary>
    [DataContract]
    public class LantavoServiceStorageFaultDetail : LantavoServiceFaultDetail
    {
        /// <summary>Initializes a new instance of the <see cref="LantavoServiceStorageFaultDetail"/> class.</summary>
        public LantavoServiceStorageFaultDetail()
        {
        }

        /// <summary>Initializes a new instance from the exception.</summary>
        /// <param name="exception">The exception.</param>
        public LantavoServiceStorageFaultDetail(LantavoStorageException exception)
            : base(exception)
        {
        }
    }
}
