namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How the scanner finds the width of a sheet to cut the scan to.
    /// </summary>
    [DataContract]
    public enum LantavoCutMode
    {
        /// <summary>
        /// The scanner detects the sheet's width itself and cuts the scan to it.
        /// </summary>
        [EnumMember]
        EcoCut = 0,
    }
}
