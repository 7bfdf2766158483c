namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// The client's controller of its settings of one type; the view models take it from Ninject.
    /// </summary>
    /// <typeparam name="TSetting">The type of the client's settings.</typeparam>
    public interface ILantavoClientSettingController<TSetting>
    {
    }
}
