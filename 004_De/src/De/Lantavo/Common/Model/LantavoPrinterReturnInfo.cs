namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// What the printer reported back after a print (written by the engine into the return info file).
    /// </summary>
    [DataContract]
    public class LantavoPrinterReturnInfo
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrinterReturnInfo()
        {
        }
    }
}
