namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The basic output of a print mode: bits, colour mixing and the colorant planes.
    /// </summary>
    [DataContract]
    public class LantavoPrintModeBasicSetting
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrintModeBasicSetting()
        {
            BitsPerPlane = 1;
            Planes = new List<LantavoColorantColor>();
        }

        /// <summary>
        /// The bits per plane.
        /// </summary>
        [DataMember]
        public int BitsPerPlane { get; set; }

        /// <summary>
        /// How the colorants mix.
        /// </summary>
        [DataMember]
        public LantavoColorMixingMode ColorMixingMode { get; set; }

        /// <summary>
        /// The colorant planes.
        /// </summary>
        [DataMember]
        public List<LantavoColorantColor> Planes { get; set; }
    }
}
