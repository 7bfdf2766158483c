namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The setting a scan is run with; the scanner command carries it to the graphics engine.
    /// </summary>
    [DataContract]
    public class LantavoScannerSetting
    {
    }
}
