namespace De.Lantavo.Common
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Detail of the fault sent for an invalid argument.
    /// </summary>
    [DataContract]
    public class LantavoServiceArgumentFaultDetail : LantavoServiceFaultDetail
    {
        /// <summary>Initializes a new instance of the <see cref="LantavoServiceArgumentFaultDetail"/> class.</summary>
        public LantavoServiceArgumentFaultDetail()
        {
        }

        /// <summary>Initializes a new instance from the exception.</summary>
        /// <param name="exception">The exception.</param>
        public LantavoServiceArgumentFaultDetail(ArgumentException exception)
            : base(exception)
        {
            ParamName = exception?.ParamName;
        }

        /// <summary>Gets or sets the name of the invalid parameter.</summary>
        [DataMember]
        public string ParamName { get; set; }
    }
}
