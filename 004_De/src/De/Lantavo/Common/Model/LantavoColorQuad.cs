namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Up to four channel values of one colour or setting (for example red, green, blue and alpha, or the gamma of three channels).
    /// </summary>
    [DataContract]
    public class LantavoColorQuad
    {
        private const double WhiteValue = 255;

        /// <summary>
        /// Creates the values 0, 0, 0, 0.
        /// </summary>
        public LantavoColorQuad()
        {
        }

        /// <summary>
        /// Creates the values.
        /// </summary>
        /// <param name="value0">The first channel.</param>
        /// <param name="value1">The second channel.</param>
        /// <param name="value2">The third channel.</param>
        /// <param name="value3">The fourth channel (the alpha of a colour).</param>
        public LantavoColorQuad(double value0, double value1, double value2, double value3)
        {
            Value0 = value0;
            Value1 = value1;
            Value2 = value2;
            Value3 = value3;
        }

        /// <summary>
        /// Creates a copy.
        /// </summary>
        /// <param name="other">The values to copy.</param>
        public LantavoColorQuad(LantavoColorQuad other)
            : this(other.Value0, other.Value1, other.Value2, other.Value3)
        {
        }

        /// <summary>
        /// The first channel.
        /// </summary>
        [DataMember]
        public double Value0 { get; set; }

        /// <summary>
        /// The second channel.
        /// </summary>
        [DataMember]
        public double Value1 { get; set; }

        /// <summary>
        /// The third channel.
        /// </summary>
        [DataMember]
        public double Value2 { get; set; }

        /// <summary>
        /// The fourth channel (the alpha of a colour).
        /// </summary>
        [DataMember]
        public double Value3 { get; set; }

        /// <summary>
        /// Whether the first three channels are equal, that is, the colour is a grey.
        /// </summary>
        public bool IsAllTheSame => AllSameValue(3);

        /// <summary>
        /// Tells whether the first channels are all equal.
        /// </summary>
        /// <param name="count">How many channels, from the first, are compared (at most 4).</param>
        public bool AllSameValue(int count)
        {
            double[] values = { Value0, Value1, Value2, Value3 };
            for (int i = 1; i < count && i < values.Length; i++)
            {
                if (values[i] != values[0])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Turns pure white (255 in the first three channels) into 254, 254, 254, which stays visible after the colour transformation of the client.
        /// </summary>
        public void FixIfWhite()
        {
            if (Value0 == WhiteValue && Value1 == WhiteValue && Value2 == WhiteValue)
            {
                Value0 = WhiteValue - 1;
                Value1 = WhiteValue - 1;
                Value2 = WhiteValue - 1;
            }
        }
    }
}
