namespace De.Lantavo.Client.RichClient
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The settings of the rich (ImagePro) client.
    /// </summary>
    [DataContract]
    public class LantavoImageProClientSetting
    {
    }
}
