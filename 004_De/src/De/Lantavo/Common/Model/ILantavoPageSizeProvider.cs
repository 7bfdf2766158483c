namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Gives the page sizes of the server. Its member (PageSizeHelperProvider) comes with the page
    /// size manager, which brings its type.
    /// </summary>
    public interface ILantavoPageSizeProvider
    {
    }
}
