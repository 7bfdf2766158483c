using System;
using System.Collections.Generic;
using De.Lantavo.Common.Model;
using De.Lantavo.Common;
using System.Diagnostics.CodeAnalysis;

namespace De.Lantavo.Server
{
    /// <summary>
    /// The <see cref="LantavoFilterActiveDongleFeaturesPostprocessor"/> checks, if the feature is listed in the DongleKey.
    /// If so, the client is allowed to use this feature. If not, the client is not allowed to use this
    /// feature.
    /// The Confidential Features are defined in the class <see cref="LantavoLicenseFeaturesMapper"/>.
    /// </summary>
    public class LantavoFilterActiveDongleFeaturesPostprocessor : ILantavoAuthorizationPostprocessor
    {

        /// <inheritdoc />
        public int Order
        {
            get
            {
                // int.MaxValue sets this postprocessor's Order value to the largest possible int.
                return int.MaxValue;
            }
        }

        private readonly ILantavoLicenseManager _licenseManager;
        private readonly ILantavoMappingProvider<string, int> _mappingProvider;

        /// <summary>
        /// Creates a new instance of the <see cref="LantavoFilterActiveDongleFeaturesPostprocessor"/> class.
        /// </summary>
        /// <param name="licenseManager">The license manager</param>
        /// <param name="mappingProvider">The mapping provider to map the feature keys to license keys</param>
        public LantavoFilterActiveDongleFeaturesPostprocessor(ILantavoLicenseManager licenseManager,
            ILantavoMappingProvider<string, int> mappingProvider)
        {
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
            _mappingProvider = mappingProvider ?? throw new ArgumentNullException(nameof(mappingProvider)); ;
        }

        /// <summary>
        /// Process is called after every client permission check (see <see cref="LantavoAuthorizationManager.GetAvailableFeatures"/>).
        /// <param name="features">Available features (not restricted by license) for client.</param>
        /// <returns>Features with restrictions applied (removing disabled license features from available features list).</returns>
        /// </summary>
        public IEnumerable<LantavoFeature> Process([NotNull] IList<LantavoFeature> features)
        {
            if (features == null)
            {
                throw new ArgumentNullException(nameof(features));
            }

            // A new list is returned, so the caller's features list is never changed.
            var featuresAllowed = new List<LantavoFeature>();
            LantavoTracer.TraceDebug(String.Format("Number of Features for test: {0}.", features.Count));
            foreach (var feature in features)
            {
                var key = feature.Key;
                // Each feature key is mapped to a license feature number, and that number is what
                // the license manager checks.
                int mappingKey = _mappingProvider.Map(key);

                //features can be configured to not needing a license feature
                if (mappingKey == (int)LantavoComplianceKeyNumbers.NoLicenseRequiredFeature)
                {
                    featuresAllowed.Add(feature);
                    LantavoTracer.TraceDebug("Feature " + feature.Key + " is always allowed.");
                }
                else if (_licenseManager.IsFeatureLicensed(mappingKey))
                {
                    featuresAllowed.Add(feature);
                    LantavoTracer.TraceDebug("Feature " + feature.Key + " is licensed by Dongle.");
                }
                else
                {
                    // A feature that is not licensed is left out of the result without any error,
                    // so the client simply does not receive it.
                    LantavoTracer.TraceDebug("Feature " + feature.Key + " is not licensed by Dongle.");
                }
            }

            LantavoTracer.TraceDebug(String.Format("Number of Features allowed: {0}.", featuresAllowed.Count));
            return featuresAllowed;
        }
    }
}
