namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// The client's controller of the media of the printers; the view models take it from Ninject.
    /// </summary>
    public interface ILantavoMediaInfoController
    {
    }
}
