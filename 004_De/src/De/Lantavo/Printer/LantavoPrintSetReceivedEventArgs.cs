namespace De.Lantavo.Printer
{
    using System;
    using System.Runtime.Serialization;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Hands a print service a print set to print.
    /// </summary>
    [DataContract]
    public class LantavoPrintSetReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments without a print set.
        /// </summary>
        public LantavoPrintSetReceivedEventArgs()
        {
        }

        /// <summary>
        /// Creates the arguments for a print set.
        /// </summary>
        /// <param name="printSet">The print set.</param>
        public LantavoPrintSetReceivedEventArgs(LantavoPrintSet printSet)
        {
            PrintSet = printSet;
        }

        /// <summary>
        /// The print set.
        /// </summary>
        [DataMember]
        public LantavoPrintSet PrintSet { get; set; }
    }
}
