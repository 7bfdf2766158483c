namespace De.Lantavo.Common
{
    /// <summary>
    /// Marks an entity of the user accounting that credentials are checked against (it keeps a salt and
    /// a secret made from its password).
    /// </summary>
    public interface IRecognizeCredentials
    {
    }
}
