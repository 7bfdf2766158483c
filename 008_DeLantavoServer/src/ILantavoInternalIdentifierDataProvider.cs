/*
 * Internal contract that maps string keys to sequences of strings.
 */
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    internal interface ILantavoInternalIdentifierDataProvider
    {
        IDictionary<string, IEnumerable<string>> GetData();
    }
}
