/*
 * Generic one-way mapping from TIn to TOut.
 */
namespace De.Lantavo.Server
{
    /// <summary>
    /// The in/out variance allows assignment across compatible types.
    /// </summary>
    public interface ILantavoMappingProvider<in TIn, out TOut>
    {
        TOut Map(TIn arg);
    }
}
