namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Gives the print targets of the server, above all the host printer. Its members (HostPrinter,
    /// HostPrinterChanged) come with the target manager, which brings their types.
    /// </summary>
    public interface ILantavoTargetProvider
    {
    }
}
