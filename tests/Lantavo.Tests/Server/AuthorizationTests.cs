/*
 * Checks how the features of a user's roles become allowed-feature claims, and how license
 * postprocessors filter them or mark them inactive. UserWith builds a user with one role holding
 * active features. The authorization service is built either bare or with a postprocessor that
 * consults a license manager and a feature-to-license-number mapping. The private Mapping class
 * lets a test set that mapping through dictionary entries.
 */
namespace Lantavo.Tests.Server
{
    using System.Collections.Generic;
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Server;
    using Xunit;

    public class AuthorizationTests
    {
        /// <summary>
        /// Each given key becomes an active feature of a single role with id 1.
        /// </summary>
        private static LantavoUser UserWith(params string[] featureKeys)
        {
            var role = new LantavoRole { Id = 1, DisplayName = "Users" };
            foreach (var key in featureKeys)
            {
                role.Features.Add(new LantavoFeature { Key = key, IsActive = true });
            }
            var user = new LantavoUser { DisplayName = "user" };
            user.Roles.Add(role);
            return user;
        }

        [Fact]
        public void AnInstalledKeyCodeLicensesNoFeatureSoTheDongleFilterLeavesTheUserNoClaims()
        {
            var licenseManager = new LantavoLicenseManager();
            var changes = new List<LantavoLicenseChangedEventArgs>();
            licenseManager.LicenseChanged += (sender, e) => changes.Add(e);
            var service = new LantavoAuthorizationService(new LantavoFilterActiveDongleFeaturesPostprocessor(licenseManager, new LantavoFeatureMappingProvider()));

            // The key code is stored and announced exactly once, yet it makes the license neither
            // valid nor activated.
            licenseManager.UpdateLicense("12345-67890-12345-67890");

            Assert.Single(changes);
            Assert.Equal("12345-67890-12345-67890", licenseManager.LicenseData.KeyCode);
            Assert.False(licenseManager.IsValidLicense);
            Assert.False(licenseManager.IsActivated());
            // No feature is licensed, so the dongle filter removes both features and no claim is
            // issued.
            Assert.Empty(service.AuthorizeFeaturesFor(UserWith("PresetSetup", "PresetAdmin")));
        }

        [Fact]
        public void AnUnknownFeatureMapsToMinusOne()
        {
            var provider = new LantavoFeatureMappingProvider();

            // A feature with no known license number maps to -1, and null input also maps to -1
            // instead of throwing.
            Assert.Equal(-1, provider.Map("PresetSetup"));
            Assert.Equal(-1, provider.Map(null));
        }

        [Fact]
        public void WithoutPostprocessorsEveryFeatureOfTheRoleBecomesAnAllowedFeatureClaim()
        {
            var role = UserWith("PresetSetup", "PresetAdmin").Roles.Single();

            // With no postprocessor, the role's features pass through unchanged and keep the
            // role's order.
            var claims = new LantavoAuthorizationService().AuthorizeFeaturesFor(role).ToList();

            Assert.Equal(new[] { "PresetSetup", "PresetAdmin" }, claims.Select(c => c.Resource));
            // Every claim carries the allowed-feature claim type.
            Assert.All(claims, c => Assert.Equal("http://www.vendor.example/claims/allowedfeature", c.ClaimType));
        }

        [Fact]
        public void OnlyAFeatureMappedAsNeedingNoLicensePassesTheFilter()
        {
            // Free maps to the number meaning no license is needed. Licensed maps to 3, which the
            // license manager with no installed license does not grant.
            var mapping = new Mapping { ["Free"] = (int)LantavoComplianceKeyNumbers.NoLicenseRequiredFeature, ["Licensed"] = 3 };
            var filter = new LantavoFilterActiveDongleFeaturesPostprocessor(new LantavoLicenseManager(), mapping);

            var kept = filter.Process(new List<LantavoFeature> { new LantavoFeature { Key = "Free" }, new LantavoFeature { Key = "Licensed" } });

            Assert.Equal(new[] { "Free" }, kept.Select(f => f.Key));
        }

        [Fact]
        public void TheCheckPostprocessorKeepsEveryFeatureButMarksTheUnlicensedInactive()
        {
            var features = UserWith("PresetSetup", "PresetAdmin").GetFeatures().ToList();
            var check = new LantavoCheckActiveDongleFeaturesPostProcessor(new LantavoLicenseManager(), new LantavoFeatureMappingProvider());

            // Unlike the filter, the check postprocessor returns both features, but sets IsActive
            // to false on each. UserWith had created them active.
            var result = check.Process(features).ToList();

            Assert.Equal(2, result.Count);
            Assert.All(result, f => Assert.False(f.IsActive));
        }

        [Fact]
        public void AUserGetsTheFeaturesOfItsActiveRolesOnly()
        {
            var user = UserWith("PresetSetup");
            // A role with DeactivatedAt set is inactive, so its feature adds no claim.
            var deactivated = new LantavoRole { Id = 2, DeactivatedAt = System.DateTime.Now };
            deactivated.Features.Add(new LantavoFeature { Key = "PresetAdmin" });
            user.Roles.Add(deactivated);

            var claims = new LantavoAuthorizationService().AuthorizeFeaturesFor(user);

            Assert.Equal(new[] { "PresetSetup" }, claims.Select(c => c.Resource));
        }

        private class Mapping : Dictionary<string, int>, ILantavoMappingProvider<string, int>
        {
            /// <summary>
            /// The indexer throws for a key that was never added, so a test must map every feature
            /// it passes in.
            /// </summary>
            public int Map(string arg) => this[arg];
        }
    }
}
