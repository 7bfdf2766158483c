namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// An RGB colour with channel values from 0 to 255.
    /// </summary>
    [DataContract]
    public class LantavoRgbColorValue
    {
        /// <summary>
        /// Creates black.
        /// </summary>
        public LantavoRgbColorValue()
        {
        }

        /// <summary>
        /// Creates a colour; the values are rounded to whole numbers.
        /// </summary>
        /// <param name="red">The red channel.</param>
        /// <param name="green">The green channel.</param>
        /// <param name="blue">The blue channel.</param>
        public LantavoRgbColorValue(double red, double green, double blue)
        {
            ValueR = Convert.ToInt16(red);
            ValueG = Convert.ToInt16(green);
            ValueB = Convert.ToInt16(blue);
        }

        /// <summary>
        /// The red channel.
        /// </summary>
        [DataMember]
        public short ValueR { get; set; }

        /// <summary>
        /// The green channel.
        /// </summary>
        [DataMember]
        public short ValueG { get; set; }

        /// <summary>
        /// The blue channel.
        /// </summary>
        [DataMember]
        public short ValueB { get; set; }
    }
}
