/*
 * Closes the generic callback manager over ILantavoServiceCallback so that Ninject can construct
 * it from the session manager.
 */
using De.Lantavo.Server.Logic;
using Ninject;

namespace De.Lantavo.Server.Logic
{
    public class LantavoCallbackManager : LantavoCallbackManager<De.Lantavo.Common.ILantavoServiceCallback>, ILantavoCallbackManager<De.Lantavo.Common.ILantavoServiceCallback>
    {
        [Inject]
        public LantavoCallbackManager(ILantavoSessionManager sessionManager) : base(sessionManager)
        { }
    }
}
