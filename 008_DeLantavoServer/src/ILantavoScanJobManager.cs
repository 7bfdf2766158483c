/*
 * Scan job management contract whose only member is an Initialize step.
 */
namespace De.Lantavo.Server
{
    public interface ILantavoScanJobManager
    {
        void Initialize();
    }
}
