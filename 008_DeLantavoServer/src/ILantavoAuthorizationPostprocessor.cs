/*
 * Contract for a step that processes a feature list and exposes an integer Order.
 */
using De.Lantavo.Common.Model;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    public interface ILantavoAuthorizationPostprocessor
    {
        int Order { get; }

        IEnumerable<LantavoFeature> Process(IList<LantavoFeature> features);
    }
}
