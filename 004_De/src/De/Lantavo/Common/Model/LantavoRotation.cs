namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A rotation of the page in steps of 90 degrees (clockwise); several spellings name the same rotation.
    /// </summary>
    [DataContract]
    public enum LantavoRotation
    {
        /// <summary>
        /// Not rotated.
        /// </summary>
        [EnumMember]
        Reset = 0,

        /// <summary>
        /// Same as Reset.
        /// </summary>
        Degree000 = Reset,

        /// <summary>
        /// Same as Reset.
        /// </summary>
        Rotate0 = Reset,

        /// <summary>
        /// Same as Reset.
        /// </summary>
        Deg0 = Reset,

        /// <summary>
        /// Same as Reset.
        /// </summary>
        Rot0 = Reset,

        /// <summary>
        /// Same as Reset.
        /// </summary>
        None = Reset,

        /// <summary>
        /// Rotated by 90 degrees clockwise.
        /// </summary>
        [EnumMember]
        Right90 = 1,

        /// <summary>
        /// Same as Right90.
        /// </summary>
        Degree090 = Right90,

        /// <summary>
        /// Same as Right90.
        /// </summary>
        Rotate90 = Right90,

        /// <summary>
        /// Same as Right90.
        /// </summary>
        Deg90 = Right90,

        /// <summary>
        /// Same as Right90.
        /// </summary>
        Clockwise90 = Right90,

        /// <summary>
        /// Same as Right90.
        /// </summary>
        Rotate90R = Right90,

        /// <summary>
        /// Rotated by 180 degrees.
        /// </summary>
        [EnumMember]
        Full180 = 2,

        /// <summary>
        /// Same as Full180.
        /// </summary>
        Degree180 = Full180,

        /// <summary>
        /// Same as Full180.
        /// </summary>
        Rotate180 = Full180,

        /// <summary>
        /// Same as Full180.
        /// </summary>
        Deg180 = Full180,

        /// <summary>
        /// Rotated by 270 degrees clockwise (90 degrees counterclockwise).
        /// </summary>
        [EnumMember]
        Left270 = 3,

        /// <summary>
        /// Same as Left270.
        /// </summary>
        Degree270 = Left270,

        /// <summary>
        /// Same as Left270.
        /// </summary>
        Rotate270 = Left270,

        /// <summary>
        /// Same as Left270.
        /// </summary>
        Deg270 = Left270,

        /// <summary>
        /// Same as Left270.
        /// </summary>
        CounterClockwise90 = Left270,

        /// <summary>
        /// Same as Left270.
        /// </summary>
        Rotate90L = Left270,

        /// <summary>
        /// The rotation is chosen to fit the media.
        /// </summary>
        [EnumMember]
        Automatically = 4,

        /// <summary>
        /// Same as Automatically.
        /// </summary>
        Automatic = Automatically,

        /// <summary>
        /// No rotation was set.
        /// </summary>
        [EnumMember]
        Undefined = 5,

        /// <summary>
        /// The rotation is not valid.
        /// </summary>
        [EnumMember]
        Invalid = 6,
    }
}
