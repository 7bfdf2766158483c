namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// The client's controller of the client's jobs; the view models take it from Ninject.
    /// </summary>
    public interface ILantavoJobItemsController
    {
    }
}
