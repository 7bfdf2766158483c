namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// The client's controller of the accounting fields of the user; the view models take it from Ninject.
    /// </summary>
    public interface ILantavoUserAccountingController
    {
    }
}
