using System.Resources;

namespace De.Lantavo.Server
{
    /// <summary>
    /// The mapping of feature keys to their index in the licence, read from FeatureMapping.resx.
    /// </summary>
    internal static class FeatureMapping
    {
        /// <summary>
        /// Gets the resource manager of the mapping.
        /// </summary>
        internal static ResourceManager ResourceManager { get; } = new ResourceManager(typeof(FeatureMapping));
    }
}
