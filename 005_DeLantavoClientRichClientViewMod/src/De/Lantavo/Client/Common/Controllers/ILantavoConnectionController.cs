namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// The client's controller of the connection to the server; the view models take it from Ninject.
    /// </summary>
    public interface ILantavoConnectionController
    {
    }
}
