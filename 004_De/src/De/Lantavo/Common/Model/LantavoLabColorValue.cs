namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A CIE Lab colour.
    /// </summary>
    [DataContract]
    public class LantavoLabColorValue
    {
        /// <summary>
        /// Creates the colour 0, 0, 0.
        /// </summary>
        public LantavoLabColorValue()
        {
        }

        /// <summary>
        /// Creates a colour.
        /// </summary>
        /// <param name="valueL">The lightness.</param>
        /// <param name="valueA">The a (green to red) channel.</param>
        /// <param name="valueB">The b (blue to yellow) channel.</param>
        public LantavoLabColorValue(double valueL, double valueA, double valueB)
        {
            ValueL = valueL;
            ValueA = valueA;
            ValueB = valueB;
        }

        /// <summary>
        /// The lightness.
        /// </summary>
        [DataMember]
        public double ValueL { get; set; }

        /// <summary>
        /// The a (green to red) channel.
        /// </summary>
        [DataMember]
        public double ValueA { get; set; }

        /// <summary>
        /// The b (blue to yellow) channel.
        /// </summary>
        [DataMember]
        public double ValueB { get; set; }

        /// <summary>
        /// Tells whether another colour has the same values.
        /// </summary>
        /// <param name="other">The other colour.</param>
        /// <param name="roundValues">Whether the values are compared rounded to whole numbers.</param>
        public bool ValueEquals(LantavoLabColorValue other, bool roundValues)
        {
            if (other == null)
            {
                return false;
            }

            Func<double, double> round = value => roundValues ? Math.Round(value) : value;
            return round(ValueL) == round(other.ValueL) && round(ValueA) == round(other.ValueA) && round(ValueB) == round(other.ValueB);
        }
    }
}
