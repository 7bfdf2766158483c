namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Gives the colour profiles (ICC) the server knows.
    /// </summary>
    public interface ILantavoColorProfileProvider : ILantavoListEntryProvider<LantavoColorProfile>
    {
    }
}
