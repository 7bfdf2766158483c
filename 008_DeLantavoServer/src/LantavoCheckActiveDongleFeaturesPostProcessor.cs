/*
 * Authorization postprocessor that sets each feature's IsActive flag according to whether the
 * license manager reports it licensed. The feature's string Key is first mapped to an int through
 * the mapping provider. The given features are changed in place, and none are removed.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Set the active state of the given features depending of the installed dongle licenses
    /// </summary>
    public class LantavoCheckActiveDongleFeaturesPostProcessor : ILantavoAuthorizationPostprocessor
    {
        private readonly ILantavoLicenseManager _licenseManager;
        private readonly ILantavoMappingProvider<string, int> _mappingProvider;
        /// <summary>
        /// Processors run in ascending Order, so this one follows any with a lower value.
        /// </summary>
        public int Order => 1;

        public LantavoCheckActiveDongleFeaturesPostProcessor(ILantavoLicenseManager licenseManager, ILantavoMappingProvider<string, int> mappingProvider)
        {
            _licenseManager = licenseManager;
            _mappingProvider = mappingProvider;
        }

        public IEnumerable<LantavoFeature> Process(IList<LantavoFeature> features)
        {
            if (features == null)
            {
                throw new ArgumentNullException(nameof(features));
            }

            foreach (var current in features)
            {
                current.IsActive = _licenseManager.IsFeatureLicensed(_mappingProvider.Map(current.Key));
            }
            // Returns a new list holding the same objects, so the caller's list also shows the
            // updated flags.
            return features.ToList();
        }
    }
}
