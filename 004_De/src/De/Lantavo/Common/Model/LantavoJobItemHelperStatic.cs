namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Reads what several job areas share and writes a setting into several job areas.
    /// </summary>
    public static class LantavoJobItemHelperStatic
    {
        /// <summary>
        /// Sets the colour space of colour management of every area.
        /// </summary>
        /// <param name="jobAreas">The areas.</param>
        /// <param name="colorSpace">The colour space.</param>
        public static void PropagateColorManagementColorSpace(IEnumerable<LantavoJobArea> jobAreas, LantavoColorManagementColorSpace colorSpace)
        {
            foreach (var setting in PrintQualitySettings(jobAreas))
            {
                setting.ColorManagementColorSpace = colorSpace;
            }
        }

        /// <summary>
        /// Applies a print quality preset (colour management and print-mode tag) to every area.
        /// </summary>
        /// <param name="jobAreas">The areas.</param>
        /// <param name="preset">The preset.</param>
        public static void PropagateUnitaryPrintQualityPreset(IEnumerable<LantavoJobArea> jobAreas, LantavoPrintQualityPreset preset)
        {
            foreach (var jobArea in jobAreas)
            {
                if (jobArea.PrintQualitySetting != null)
                {
                    preset.ApplySettingTo(jobArea.PrintQualitySetting);
                }

                jobArea.PrintModeIdentifier.TagId = preset.PrintModeTagId;
            }
        }

        /// <summary>
        /// Writes the colour management values a unitary setting carries (intent, input profiles and
        /// flags) into every area; the areas keep their Lab and grey profiles.
        /// </summary>
        /// <param name="jobAreas">The areas.</param>
        /// <param name="iccSetting">The colour management.</param>
        public static void PropagateUnitaryPrintQualitySettingIccSetting(IEnumerable<LantavoJobArea> jobAreas, LantavoIccSetting iccSetting)
        {
            foreach (var setting in PrintQualitySettings(jobAreas))
            {
                var icc = setting.IccSetting ?? (setting.IccSetting = new LantavoIccSetting());
                icc.RenderingIntent = iccSetting.RenderingIntent;
                icc.RgbUseEmbeddedProfile = iccSetting.RgbUseEmbeddedProfile;
                icc.RgbInputProfileId = iccSetting.RgbInputProfileId;
                icc.CmykUseEmbeddedProfile = iccSetting.CmykUseEmbeddedProfile;
                icc.CmykInputProfileId = iccSetting.CmykInputProfileId;
                icc.UseX3Profile = iccSetting.UseX3Profile;
                icc.UseFastColor = iccSetting.UseFastColor;
                icc.DisableColorManagementForDeviceCmyk = iccSetting.DisableColorManagementForDeviceCmyk;
                icc.EnableOverprint = iccSetting.EnableOverprint;
            }
        }

        /// <summary>
        /// Gives every area a copy of the Lab filter chain.
        /// </summary>
        /// <param name="jobAreas">The areas.</param>
        /// <param name="filterChain">The filter chain.</param>
        public static void PropagateUnitaryPrintQualitySettingFilterChainLab(IEnumerable<LantavoJobArea> jobAreas, LantavoFilterChain filterChain)
        {
            foreach (var setting in PrintQualitySettings(jobAreas))
            {
                setting.FilterChainLab = filterChain.DeepClone();
            }
        }

        /// <summary>
        /// Gives every area a copy of the RGB filter chain.
        /// </summary>
        /// <param name="jobAreas">The areas.</param>
        /// <param name="filterChain">The filter chain.</param>
        public static void PropagateUnitaryPrintQualitySettingFilterChainRgb(IEnumerable<LantavoJobArea> jobAreas, LantavoFilterChain filterChain)
        {
            foreach (var setting in PrintQualitySettings(jobAreas))
            {
                setting.FilterChainRgb = filterChain.DeepClone();
            }
        }

        /// <summary>
        /// Gives every area a copy of the grey filter chain.
        /// </summary>
        /// <param name="jobAreas">The areas.</param>
        /// <param name="filterChain">The filter chain.</param>
        public static void PropagateUnitaryPrintQualitySettingFilterChainGray(IEnumerable<LantavoJobArea> jobAreas, LantavoFilterChain filterChain)
        {
            foreach (var setting in PrintQualitySettings(jobAreas))
            {
                setting.FilterChainGray = filterChain.DeepClone();
            }
        }

        /// <summary>
        /// Gives every area a copy of the black and white filter chain.
        /// </summary>
        /// <param name="jobAreas">The areas.</param>
        /// <param name="filterChain">The filter chain.</param>
        public static void PropagateUnitaryPrintQualitySettingFilterChainBlack(IEnumerable<LantavoJobArea> jobAreas, LantavoFilterChain filterChain)
        {
            foreach (var setting in PrintQualitySettings(jobAreas))
            {
                setting.FilterChainBlack = filterChain.DeepClone();
            }
        }

        /// <summary>
        /// The print quality the areas share: a value all areas agree on, null (an id -1) where they
        /// do not.
        /// </summary>
        /// <param name="jobAreas">The areas.</param>
        /// <returns>The shared setting, or null for no area.</returns>
        public static LantavoUnitaryPrintQualitySetting CalculateUnitaryPrintQualitySetting(IEnumerable<LantavoJobArea> jobAreas)
        {
            var settings = PrintQualitySettings(jobAreas ?? Enumerable.Empty<LantavoJobArea>()).ToList();
            if (settings.Count == 0)
            {
                return null;
            }

            var iccSettings = settings.Select(x => x.IccSetting ?? new LantavoIccSetting()).ToList();
            return new LantavoUnitaryPrintQualitySetting
            {
                ColorManagementColorSpace = Unitary(settings, x => x.ColorManagementColorSpace),
                FilterChainLab = UnitaryFilterChain(settings.Select(x => x.FilterChainLab)),
                FilterChainRgb = UnitaryFilterChain(settings.Select(x => x.FilterChainRgb)),
                FilterChainGray = UnitaryFilterChain(settings.Select(x => x.FilterChainGray)),
                FilterChainBlack = UnitaryFilterChain(settings.Select(x => x.FilterChainBlack)),
                UnitaryIccSetting = new LantavoUnitaryIccSetting
                {
                    RenderingIntent = Unitary(iccSettings, x => x.RenderingIntent) ?? default,
                    RgbUseEmbeddedProfile = Unitary(iccSettings, x => x.RgbUseEmbeddedProfile),
                    RgbInputProfileId = Unitary(iccSettings, x => x.RgbInputProfileId) ?? -1,
                    CmykUseEmbeddedProfile = Unitary(iccSettings, x => x.CmykUseEmbeddedProfile),
                    CmykInputProfileId = Unitary(iccSettings, x => x.CmykInputProfileId) ?? -1,
                    UseX3Profile = Unitary(iccSettings, x => x.UseX3Profile),
                    UseFastColor = Unitary(iccSettings, x => x.UseFastColor),
                    DisableColorManagementForDeviceCmyk = Unitary(iccSettings, x => x.DisableColorManagementForDeviceCmyk),
                    EnableOverprint = Unitary(iccSettings, x => x.EnableOverprint),
                },
            };
        }

        /// <summary>
        /// The panelling the areas share.
        /// </summary>
        /// <param name="jobAreas">The areas.</param>
        /// <returns>The shared panelling; its mode is null if the areas do not agree.</returns>
        public static LantavoUnitaryPanelSetting CalculateUnitaryPanelSetting(IEnumerable<LantavoJobArea> jobAreas)
        {
            var panelSettings = jobAreas.Select(x => x.PanelSetting ?? new LantavoPanelSetting()).ToList();
            return new LantavoUnitaryPanelSetting { HorizontalPanelMode = Unitary(panelSettings, x => x.HorizontalPanelMode) };
        }

        /// <summary>
        /// The finishing the areas share. Its folding is the areas' folding preset if they all name
        /// the same one and it is resolved; otherwise null.
        /// </summary>
        /// <param name="jobAreas">The areas.</param>
        /// <param name="providers">The providers of the client.</param>
        /// <returns>The shared finishing, or null for no area.</returns>
        public static LantavoFinishingSetting CalculateUnitaryFinishing(IEnumerable<LantavoJobArea> jobAreas, ILantavoProviders providers)
        {
            if (providers == null)
            {
                throw new ArgumentNullException(nameof(providers));
            }

            var finishings = jobAreas.Select(x => x.Finishing ?? new LantavoFinishingSetting()).ToList();
            if (finishings.Count == 0)
            {
                return null;
            }

            var foldingId = Unitary(finishings, x => x.FoldingId);
            return new LantavoFinishingSetting
            {
                FoldingId = foldingId ?? 0,
                Folding = foldingId.HasValue && finishings.All(x => x.Folding != null) ? finishings[0].Folding : null,
                ExitTray = Unitary(finishings, x => x.ExitTray) ?? LantavoExitTrayLocation.Default,
            };
        }

        private static IEnumerable<LantavoPrintQualitySetting> PrintQualitySettings(IEnumerable<LantavoJobArea> jobAreas)
        {
            return jobAreas.Select(x => x.PrintQualitySetting).Where(x => x != null);
        }

        private static TValue? Unitary<TItem, TValue>(IList<TItem> items, Func<TItem, TValue> value)
            where TValue : struct
        {
            var first = value(items[0]);
            return items.All(x => value(x).Equals(first)) ? first : (TValue?)null;
        }

        private static LantavoFilterChain UnitaryFilterChain(IEnumerable<LantavoFilterChain> filterChains)
        {
            var chains = filterChains.ToList();
            if (chains.Any(x => x == null))
            {
                return null;
            }

            var first = Serialize(chains[0]);
            return chains.All(x => Serialize(x) == first) ? chains[0].DeepClone() : null;
        }

        private static string Serialize(LantavoFilterChain filterChain)
        {
            var serializer = new DataContractSerializer(typeof(LantavoFilterChain));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, filterChain);
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }
}
