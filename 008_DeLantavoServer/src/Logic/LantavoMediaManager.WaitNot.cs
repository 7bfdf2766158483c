using System.Threading.Tasks;
using De.Lantavo.Common;

namespace De.Lantavo.Server.Logic
{
    /// <summary>
    /// The rest of the media manager: the storage writes it starts and does not wait for.
    /// </summary>
    public sealed partial class LantavoMediaManager
    {
        /// <summary>
        /// Lets a started task run on without waiting for it; a fault is traced under the given name.
        /// </summary>
        private static void WaitNot(Task task, string name)
        {
            task.WaitNot(name);
        }
    }
}
