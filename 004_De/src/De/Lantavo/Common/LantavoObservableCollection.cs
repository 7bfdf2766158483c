namespace De.Lantavo.Common
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Collection that tells its listeners about every change.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    public class LantavoObservableCollection<T> : ObservableCollection<T>
    {
    }
}
