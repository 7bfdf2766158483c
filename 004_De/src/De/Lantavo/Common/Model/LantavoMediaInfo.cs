namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    [DataContract]
    public class LantavoMediaInfo
    {
    }
}
