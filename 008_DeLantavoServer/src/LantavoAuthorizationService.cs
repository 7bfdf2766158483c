/*
 * Turns the features of a user, a role or a given collection into claims. The features are copied
 * into a list and passed through the postprocessors in ascending Order, each receiving the
 * previous one's output. Every feature left at the end becomes a claim with a fixed type URI, the
 * feature's Key as its value, and "FeaturePermitted". Instance methods use the processors given at
 * construction, while the static overload takes them per call. Results are built with ToList, so
 * every processor runs before the method returns.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace De.Lantavo.Server
{
    public class LantavoAuthorizationService : ILantavoAuthorizationService
    {
        /// <summary>
        /// Set once in the constructor and never null; it is empty when no processors are given.
        /// </summary>
        readonly ILantavoAuthorizationPostprocessor[] _postProcessors;

        public LantavoAuthorizationService(params ILantavoAuthorizationPostprocessor[] postProcessors)
        {
            // A params array is null only when null is passed explicitly, because a call with no
            // arguments already yields an empty array. Both cases end up empty here.
            _postProcessors = postProcessors ?? Array.Empty<ILantavoAuthorizationPostprocessor>();
        }

        public IEnumerable<LantavoClaim> AuthorizeFeaturesFor(LantavoUser user)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }
            var featuers = user.GetFeatures();
            LantavoTracer.TraceDebug($"Checking {featuers.Count} features of user {user.DisplayName} with {_postProcessors.Length} processors");
            return AuthorizeFeaturesFor(featuers);
        }


        public IEnumerable<LantavoClaim> AuthorizeFeaturesFor(LantavoRole role)
        {
            if (role == null)
            {
                throw new ArgumentNullException(nameof(role));
            }
            var featuers = role.Features;
            LantavoTracer.TraceDebug($"Checking {featuers.Count} features of role {role.DisplayName} with {_postProcessors.Length} processors");
            return AuthorizeFeaturesFor(featuers);
        }

        public IEnumerable<LantavoClaim> AuthorizeFeatures(ICollection<LantavoFeature> features)
        {
            if (features == null)
            {
                throw new ArgumentNullException(nameof(features));
            }
            LantavoTracer.TraceDebug($"Checking {features.Count} features with {_postProcessors.Length} processors");
            return AuthorizeFeaturesFor(features);
        }

        /// <summary>
        /// Runs the same pipeline without an instance. With null or no processors, the features are
        /// turned into claims unchanged.
        /// </summary>
        public static IEnumerable<LantavoClaim> AuthorizeFeaturesFor(IEnumerable<LantavoFeature> features, ILantavoAuthorizationPostprocessor[] postProcessors)
        {
            if (features == null)
            {
                throw new ArgumentNullException(nameof(features));
            }

            postProcessors = postProcessors ?? Array.Empty<ILantavoAuthorizationPostprocessor>();

            List<LantavoFeature> result = features.ToList();
            // OrderBy is stable, so processors with equal Order keep their given order. For
            // example, processors A, B and C with Orders 2, 1 and 2 run as B, then A, then C.
            foreach (var postProcessor in postProcessors.OrderBy(c => c.Order))
            {
                // A processor can drop or change features, and later processors see only what it
                // returned.
                result = postProcessor.Process(result).ToList();
            }
            // Convert features to claims
            return result.Select(current => new LantavoClaim("http://www.vendor.example/claims/allowedfeature", current.Key, "FeaturePermitted")).ToList();
        }

        /// <summary>
        /// Shared by the three public instance methods, which do their own null check and trace
        /// line before calling it.
        /// </summary>
        IEnumerable<LantavoClaim> AuthorizeFeaturesFor(IEnumerable<LantavoFeature> features)
        {
            if (features == null)
            {
                throw new ArgumentNullException(nameof(features));
            }

            // Copying into a List both materializes lazy input and gives each processor the IList
            // it takes.
            List<LantavoFeature> result = features.ToList();
            foreach (var postProcessor in _postProcessors.OrderBy(c => c.Order))
            {
                result = postProcessor.Process(result).ToList();
            }
            // Convert features to claims
            return result.Select(current => new LantavoClaim("http://www.vendor.example/claims/allowedfeature", current.Key, "FeaturePermitted")).ToList();
        }
    }
}
