namespace De.Lantavo.Printer
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Tells a print service which function to run on the host printer.
    /// </summary>
    [DataContract]
    public class LantavoHostPrinterFunctionEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments without a function.
        /// </summary>
        public LantavoHostPrinterFunctionEventArgs()
        {
        }

        /// <summary>
        /// Creates the arguments for a function of a printer.
        /// </summary>
        /// <param name="printerId">The id of the printer.</param>
        /// <param name="function">The function to run.</param>
        /// <param name="additionalParameter">The parameter of the function.</param>
        public LantavoHostPrinterFunctionEventArgs(long printerId, LantavoOpenApiExecuteFunction function, int additionalParameter)
        {
            PrinterId = printerId;
            Function = function;
            AdditionalParameter = additionalParameter;
        }

        /// <summary>
        /// The id of the printer.
        /// </summary>
        [DataMember]
        public long PrinterId { get; set; }

        /// <summary>
        /// The function to run.
        /// </summary>
        [DataMember]
        public LantavoOpenApiExecuteFunction Function { get; set; }

        /// <summary>
        /// The parameter of the function.
        /// </summary>
        [DataMember]
        public int AdditionalParameter { get; set; }
    }
}
