namespace De.Lantavo.Common
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Detail of the fault sent for a missing argument.
    /// </summary>
    [DataContract]
    public class LantavoServiceArgumentNullFaultDetail : LantavoServiceFaultDetail
    {
        /// <summary>Initializes a new instance of the <see cref="LantavoServiceArgumentNullFaultDetail"/> class.</summary>
        public LantavoServiceArgumentNullFaultDetail()
        {
        }

        /// <summary>Initializes a new instance from the exception.</summary>
        /// <param name="exception">The exception.</param>
        public LantavoServiceArgumentNullFaultDetail(ArgumentNullException exception)
            : base(exception)
        {
            ParamName = exception?.ParamName;
        }

        /// <summary>Gets or sets the name of the missing parameter.</summary>
        [DataMember]
        public string ParamName { get; set; }
    }
}
