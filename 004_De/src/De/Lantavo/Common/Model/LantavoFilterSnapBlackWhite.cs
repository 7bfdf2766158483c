namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Snaps colours near black to black and colours near white to white.
    /// </summary>
    [DataContract]
    public class LantavoFilterSnapBlackWhite : LantavoFilterBlackWhiteBase
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoFilterSnapBlackWhite()
        {
        }
    }
}
