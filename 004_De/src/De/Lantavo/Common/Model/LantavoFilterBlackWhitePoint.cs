namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Moves the black and the white point of an image.
    /// </summary>
    [DataContract]
    public class LantavoFilterBlackWhitePoint : LantavoFilterBlackWhiteBase
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoFilterBlackWhitePoint()
        {
        }

        /// <summary>
        /// Whether the saturation is kept while the points move.
        /// </summary>
        [DataMember]
        public bool KeepSaturation { get; set; }
    }
}
