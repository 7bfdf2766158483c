namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The dither parameters of a media's print modes with their names and default values.
    /// </summary>
    [DataContract]
    public class LantavoPrintModeMetaInformation
    {
    }
}
