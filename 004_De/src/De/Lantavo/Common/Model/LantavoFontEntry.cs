namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A font the server keeps for stamps; its display name is the font file's name.
    /// </summary>
    [DataContract]
    public class LantavoFontEntry : LantavoListEntry<LantavoFontEntry>
    {
    }
}
