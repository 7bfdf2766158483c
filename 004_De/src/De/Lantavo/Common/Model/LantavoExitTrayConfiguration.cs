namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How a printer's exit trays are set up at the server.
    /// </summary>
    [DataContract]
    public class LantavoExitTrayConfiguration
    {
        /// <summary>
        /// The exit trays a job asking for the default tray goes to.
        /// </summary>
        [DataMember]
        public LantavoExitTrayLocation Default { get; set; }

        /// <summary>
        /// Takes over the set-up of another configuration.
        /// </summary>
        /// <param name="source">The configuration to take over; null leaves this one as it is.</param>
        public void Merge(LantavoExitTrayConfiguration source)
        {
            if (source != null)
            {
                Default = source.Default;
            }
        }
    }
}
