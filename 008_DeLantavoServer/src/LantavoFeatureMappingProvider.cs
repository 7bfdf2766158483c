using System;
using System.Globalization;
using De.Lantavo.Common;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Concrete Mapping Provider for Features.
    /// </summary>
    public class LantavoFeatureMappingProvider : ILantavoMappingProvider<string, int>
    {
        /// <summary>
        /// The name of the feature of the service mode, which only the service technicians get.
        /// </summary>
        public const string FEATURE_SERVICE_MODE = "ServiceMode";

        /// <summary>
        /// Returns the index of the feature in case of that the feature is found.
        /// Otherwise return -1
        /// </summary>
        /// <param name="arg">The feature.</param>
        /// <returns>The index.</returns>
        public int Map(string arg)
        {
            // -1 is the result for an unknown feature, a missing resource entry, or a value that
            // is not an integer.
            var index = -1;

            try
            {
                // The resource value is parsed with the invariant culture, so an entry "12" maps
                // to 12 regardless of the server locale. A null arg or missing entry throws and is
                // caught below.
                index = int.Parse(
                    FeatureMapping.ResourceManager.GetString(arg, CultureInfo.InvariantCulture),
                    CultureInfo.InvariantCulture);
            }
            catch (Exception x)
            {
                LantavoTracer.TraceExceptionMessageAndType(x, "Could not successfully get the feature index for '{0}'.", arg);
            }

            return index;
        }
    }
}
