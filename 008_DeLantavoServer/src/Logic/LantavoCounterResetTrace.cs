/*
 * Record of one counter reset, serialized as a data contract: a timestamp, the reset action, and
 * two counter sets, one labeled controller and one printer.
 */
using System;
using System.Runtime.Serialization;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Server.Logic
{
    /// <summary>
    /// DataContractSerializer also writes these internal properties, because each one is marked
    /// DataMember.
    /// </summary>
    [DataContract]
    sealed class LantavoCounterResetTrace
    {
        [DataMember]
        internal DateTime Timestamp { get; set; }

        [DataMember]
        internal LantavoHostPrinterCounterReset Action { get; set; }

        [DataMember]
        internal LantavoOpenApiCounters ControllerValues { get; set; }

        [DataMember]
        internal LantavoOpenApiCounters PrinterValues { get; set; }
    }
}
