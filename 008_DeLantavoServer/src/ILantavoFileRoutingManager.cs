/*
 * Contract with a single entry point that takes a file interaction card.
 */
using System.ServiceModel;

namespace De.Lantavo.Server
{
    public interface ILantavoFileRoutingManager
    {
        void HandleInitiateFileInteraction(LantavoFileInteractionCard interactionCard);
    }
}
