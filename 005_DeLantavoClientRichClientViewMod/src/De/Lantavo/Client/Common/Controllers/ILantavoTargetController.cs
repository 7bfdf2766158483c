namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// The client's controller of the printers (targets) the client can print on; the view models take it from Ninject.
    /// </summary>
    public interface ILantavoTargetController
    {
    }
}
