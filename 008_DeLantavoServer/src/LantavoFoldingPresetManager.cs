/*
 * Seeds the folding preset manager's system list with eight built-in presets, numbered 1 to 8, and
 * connects the manager to its base through a constructor that Ninject calls. InitSystemList
 * overrides a base hook. It first checks that the inherited SystemUserList exists, then runs one
 * builder method per preset. Each builder creates a LantavoFoldingPreset, appends
 * LantavoRollWidthMapping entries to its RollWidthMappings and passes it to
 * SystemUserList.AddListEntry; the builders share no other state. In most folding presets the
 * mappings run from the widest roll down, and each short-edge range starts where the next narrower
 * one ends. The No folding preset has no mappings and is the only preset created active.
 */
using System;
using Ninject;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System.Diagnostics.Contracts;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Manages the manipulation of the lantavo interface FoldingPreset.
    /// </summary>
    public class LantavoFoldingPresetManager : LantavoPresetManager<LantavoFoldingPreset>, ILantavoListEntryProvider<LantavoFoldingPreset>
    {
        #region Ctor

        /// <summary>
        /// The Inject attribute makes Ninject use this constructor and supply both managers.
        /// Everything is forwarded to the base constructor: the change identifier
        /// LantavoChanges.FoldingPresetManagerChanges, the file name "folding_presets.xml", the two
        /// managers, and the arguments true, null and true, whose meaning belongs to the base
        /// signature. The body is empty and the class declares no fields, so all list state lives
        /// in the base.
        /// </summary>
        [Inject]
        public LantavoFoldingPresetManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager)
            : base(LantavoChanges.FoldingPresetManagerChanges, "folding_presets.xml", sessionManager, settingManager, true ,null, true)
        { }
        #endregion

        #region internal logic

        #region create

        /// <summary>
        /// Takes care of creating the default list.
        /// </summary>
        protected override void InitSystemList()
        {
            // Every builder below dereferences SystemUserList when it adds its preset, so this
            // check runs before any of them. Without it, a null list would show up as a
            // NullReferenceException at the first AddListEntry call, inside InitSystemListNoFold,
            // rather than as this descriptive error.
            if (SystemUserList == null)
            {
                // ExceptionFormat builds the message from a format string and
                // nameof(SystemUserList). Because of nameof, the text still names the property
                // correctly if it is renamed.
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", nameof(SystemUserList)));
            }

            // Presets are created in ascending Id order. No folding gets Id 1 here, followed by
            // Auto Chn 2, Auto DIN 3, DLA Snap 4, Auto JIS 5, Auto JPN1 6, Auto JPN2 7 and Auto
            // USA 8. Each call adds exactly one entry, so eight AddListEntry calls happen in this
            // order. Reordering these lines changes the call order but not the Ids, which are
            // fixed inside each builder.
            InitSystemListNoFold();
            // Auto Chn uses media size ids 1002, 1004, 1006 and 1019, which appear in no other
            // builder, and sets FoldingProgramNumber 1 on all four of its mappings.
            InitSystemListAutoCHN();
            // Auto DIN is the only preset with FoldingProgramNumber 6, on its first mapping.
            InitSystemListAutoDin();
            // DLA Snap is the only preset whose mappings fill SnapToLength; every mapping in the
            // other builders leaves it as string.Empty.
            InitSystemListDLASnap();
            // Auto JIS introduces media size ids 750, 751, 753 and 754, which no other builder
            // uses, next to id 100 for its widest roll.
            InitSystemListAutoJIS();
            // Auto JPN1 and Auto JPN2 use the same media size ids (100 to 104) and roll widths.
            // JPN1 is added before JPN2.
            InitSystemListAutoJPN1();
            InitSystemListAutoJPN2();
            // Auto USA and Auto DIN both begin with MediaSizeId 1007 and RollWidth 914.4. USA sets
            // a long-edge ceiling of 6096.0, while DIN uses 6000.0.
            InitSystemListAutoUSA();
        }

        /// <summary>
        /// Builds preset 8 with nine mappings. The first eight descend from RollWidth 914.4 to
        /// 279.4, and a ninth reuses MediaSizeId 1016 and RollWidth 279.4 for much shorter sheets.
        /// In the first eight, each short-edge Maximum is RollWidth + 6.35 (914.4 + 6.35 = 920.75).
        /// In the first seven, each long-edge Minimum equals the next mapping's RollWidth (863.6
        /// for the 914.4 roll). So each short-edge band is as wide as the step to the next roll:
        /// 914.4 - 863.6 = 50.8 = 920.75 - 869.95.
        /// </summary>
        private void InitSystemListAutoUSA()
        {
            // Every folding preset built in this class has the same shape: inactive, visible,
            // tagged System, folding on, legend position off and the CuttingFileWithKnife icon.
            // Only Id and display name differ. SetLocalizedDisplayName is chained on the object
            // initializer, so preset holds whatever that call returns, and the later
            // RollWidthMappings.Add calls act on that returned object.
            var preset = new LantavoFoldingPreset
            {
                Id = 8,
                IsActive = false,
                IsVisible = true,
                TagType = LantavoTagType.System,
                DoFolding = true,
                UseLegendPosition = false,

                IconKey = LantavoFoldingPresetIconKey.CuttingFileWithKnife
            }.SetLocalizedDisplayName("FoldingPreset_AutoUsa_Name", "Auto USA");

            // Widest USA roll. Its short-edge range covers 869.95 to 920.75, and its long-edge
            // range runs from 863.6 up to 6096.0, the ceiling used by all but the last USA
            // mapping. Every mapping in this class sets Alignment Right, DelayForNextPage 0 and
            // LegendLocation TopRight. Every range marks both ends Unlimited.
            var mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 3,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1007,
                RollWidth = 914.4,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6096.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 863.5999999999999, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 920.75, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 869.9499999999999, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            // The Add calls run widest roll first, in the order the mappings are written.
            preset.RollWidthMappings.Add(mappingWidth);

            // Second band: short edge 768.35 to 869.95. Its Maximum is the same literal as the
            // previous mapping's Minimum, so a short edge of exactly 869.95 lies on the bound of
            // both ranges. The ceiling again follows RollWidth + 6.35 (863.6 + 6.35 = 869.95). The
            // program changes to 10.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 10,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1008,
                RollWidth = 863.6,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6096.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 762.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 869.9499999999999, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 768.3499999999999, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            // mappingWidth is reassigned to a new object before each Add, so no two list entries
            // share a mapping instance.
            preset.RollWidthMappings.Add(mappingWidth);


            // Roll 762.0: short edge 615.95 to 768.35 (762 + 6.35) and long edges from 609.6, the
            // next roll width. This is the only mapping in the class with FoldingProgramNumber 15.
            // Its band is 152.4 wide because the next roll is 152.4 narrower.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 15,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1009,
                RollWidth = 762.0,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6096.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 609.5999999999999, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 768.3499999999999, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 615.9499999999999, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // Roll 609.6: short edge 565.15 to 615.95 and long edges from 558.8.
            // FoldingProgramNumber 3 appears again, as on the 914.4 and 457.2 mappings.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 3,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1010,
                RollWidth = 609.6,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6096.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 558.8, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 615.9499999999999, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 565.15, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // Roll 558.8: short edge 463.55 to 565.15 and long edges from 457.2, with program 1.
            // The band is 101.6 wide, matching 558.8 - 457.2.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1011,
                RollWidth = 558.8,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6096.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 457.2, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 565.15, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 463.54999999999995, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);


            // Roll 457.2: the short-edge band is only 25.4 wide (438.15 to 463.55) because the
            // next roll, 431.8, is just 25.4 narrower.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 3,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1012,
                RollWidth = 457.2,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6096.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 431.79999999999995, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 463.54999999999995, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 438.15, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // Roll 431.8: short edge 285.75 to 438.15, a 152.4 band, because the next roll, 279.4,
            // is 152.4 narrower. The long-edge floor drops to 279.4.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1013,
                RollWidth = 431.8,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6096.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 279.4, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 438.15, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 285.75, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // Roll 279.4 with MediaSizeId 1016, the same id and width that every DLA Snap mapping
            // uses. No narrower roll follows, so this is the only USA band whose lower bound is
            // also 6.35 from its roll (279.4 - 6.35 = 273.05). Its long-edge floor equals its own
            // roll width, and the program is 2.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1016,
                RollWidth = 279.4,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6096.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 279.4, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 285.75, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 273.05, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // Second entry for MediaSizeId 1016 and roll 279.4, with a different range pair. The
            // long edge spans 273.05 to 285.75, the short-edge band of the entry above, and the
            // short edge spans 209.55 to 222.25. The roll width therefore falls inside the
            // long-edge range rather than the short-edge range. Both ranges are 12.7 wide, and the
            // program is 1.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1016,
                RollWidth = 279.4,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 285.75, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 273.05, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 222.25, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 209.54999999999998, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };

            // This Add, unlike the earlier USA ones, attaches a mapping whose long edge is capped
            // at 285.75 rather than 6096.0.
            preset.RollWidthMappings.Add(mappingWidth);

            // The preset is added only after all nine mappings are attached, so the entry is
            // complete when AddListEntry receives it.
            SystemUserList.AddListEntry(preset);
        }

        /// <summary>
        /// Builds preset 7 with five mappings for rolls 841, 594, 420, 297 and 210 (media size ids
        /// 100 to 104). Each short-edge Maximum is RollWidth + 5 (841 + 5 = 846), and each Minimum
        /// is the next entry's Maximum, giving the chain 846, 599, 425, 302, 215, 200. It differs
        /// from Auto JPN1 in the program number, 13 instead of 10, and in a few long-edge and
        /// short-edge bounds on the two narrowest entries.
        /// </summary>
        private void InitSystemListAutoJPN2()
        {
            // Id 7 and key FoldingPreset_AutoJpn2_Name. Every other field matches the other
            // folding presets.
            var preset = new LantavoFoldingPreset
            {
                Id = 7,
                IsActive = false,
                IsVisible = true,
                TagType = LantavoTagType.System,
                DoFolding = true,
                UseLegendPosition = false,

                IconKey = LantavoFoldingPresetIconKey.CuttingFileWithKnife
            }.SetLocalizedDisplayName("FoldingPreset_AutoJpn2_Name", "Auto JPN2");

            // Roll 841: short edge 599 to 846, long edge 600 to 6000. The first four JPN2 mappings
            // all use program 13.
            var mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 13,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 100,
                RollWidth = 841,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6000.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 600.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 846.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 599.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // Roll 594: short edge 425 to 599. The long-edge floor stays at 600 instead of
            // stepping down to the next roll width as in Auto USA.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 13,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 101,
                RollWidth = 594,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6000.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 600.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 599.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 425.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // Roll 420: short edge 302 to 425. The long-edge floor drops to 420, equal to this
            // roll width.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 13,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 102,
                RollWidth = 420,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6000.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 420.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 425.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 302.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // Roll 297: short edge 215 to 302. The long-edge floor is 297, again equal to the roll
            // width, where Auto JPN1's matching entry uses 305.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 13,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 103,
                RollWidth = 297,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6000.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 297.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 302.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 215.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // Narrowest entry, roll 210. It uses FoldingProgramNumber 0 and the fallback pair
            // landscape Rotate0 and portrait Rotate90, instead of Rotate180 and Rotate0. Its long
            // edge runs 280 to 302, ending at the short-edge ceiling of the 297 entry, and its
            // short edge runs 200 to 215.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate0,
                FallbackRotationPortrait = LantavoRotation.Rotate90,
                FoldingProgramNumber = 0,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 104,
                RollWidth = 210,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 302.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 280.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 215.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 200.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // Adds preset 7 once all five mappings are attached.
            SystemUserList.AddListEntry(preset);
        }

        /// <summary>
        /// Builds preset 6 with the same five media size ids and roll widths as Auto JPN2, but
        /// every folding entry uses FoldingProgramNumber 10 instead of 13. Only the 297 and 210
        /// entries differ in ranges. The 297 long-edge floor is 305 instead of 297. The 210 entry
        /// allows long edges 280 to 305 and short edges 205 to 215, instead of 280 to 302 and 200
        /// to 215.
        /// </summary>
        private void InitSystemListAutoJPN1()
        {
            // Id 6 and key FoldingPreset_AutoJpn1_Name. The remaining preset fields match Auto
            // JPN2.
            var preset = new LantavoFoldingPreset
            {
                Id = 6,
                IsActive = false,
                IsVisible = true,
                TagType = LantavoTagType.System,
                DoFolding = true,
                UseLegendPosition = false,

                IconKey = LantavoFoldingPresetIconKey.CuttingFileWithKnife
            }.SetLocalizedDisplayName("FoldingPreset_AutoJpn1_Name", "Auto JPN1");

            // Roll 841: short edge 599 to 846 and long edge 600 to 6000, identical to the JPN2
            // entry apart from program 10.
            var mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 10,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 100,
                RollWidth = 841,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6000.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 600.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 846.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 599.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);


            // Roll 594: short edge 425 to 599 with the long-edge floor kept at 600, as in JPN2.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 10,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 101,
                RollWidth = 594,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6000.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 600.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 599.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 425.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // Roll 420: short edge 302 to 425, long-edge floor 420.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 10,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 102,
                RollWidth = 420,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6000.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 420.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 425.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 302.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // Roll 297: the long-edge floor is 305 here, 8 above the roll width. The short-edge
            // band stays 215 to 302.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 10,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 103,
                RollWidth = 297,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6000.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 305.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 302.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 215.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // Roll 210 with program 0 and the Rotate0/Rotate90 fallbacks used in JPN2. The
            // long-edge ceiling 305 equals the long-edge floor of the 297 entry above, and the
            // short edge starts at 205 rather than 200.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate0,
                FallbackRotationPortrait = LantavoRotation.Rotate90,
                FoldingProgramNumber = 0,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 104,
                RollWidth = 210,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 305.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 280.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 215.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 205.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            SystemUserList.AddListEntry(preset);
        }

        /// <summary>
        /// Builds preset 5 with rolls 841, 728, 515, 364 and 257 and media size ids 100, 750, 751,
        /// 753 and 754. Every short-edge Maximum is RollWidth + 5 (728 + 5 = 733), giving the chain
        /// 846, 733, 520, 369, 262, 200. The first four mappings use program 1 and long edges up to
        /// 6000, and the last one is capped far lower.
        /// </summary>
        private void InitSystemListAutoJIS()
        {
            // Id 5 and key FoldingPreset_AutoJis_Name, with the same fixed fields as the other
            // folding presets.
            var preset = new LantavoFoldingPreset
            {
                Id = 5,
                IsActive = false,
                IsVisible = true,
                TagType = LantavoTagType.System,
                DoFolding = true,
                UseLegendPosition = false,

                IconKey = LantavoFoldingPresetIconKey.CuttingFileWithKnife
            }.SetLocalizedDisplayName("FoldingPreset_AutoJis_Name", "Auto JIS");

            // Roll 841: the short edge starts at 733, which is 728 + 5 for the next JIS roll,
            // rather than at 599 as in the JPN presets, whose next roll is 594.
            var mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 100,
                RollWidth = 841,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6000.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 600.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 846.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 733.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);


            // Roll 728: short edge 520 to 733, and the long-edge floor is also 520.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 750,
                RollWidth = 728,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6000.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 520.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 733.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 520.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // Roll 515: short edge 369 to 520, long-edge floor 380.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 751,
                RollWidth = 515,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6000.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 380.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 520.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 369.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // Roll 364: short edge 262 to 369, long-edge floor 270.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 753,
                RollWidth = 364,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6000.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 270.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 369.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 262.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // Roll 257 with program 0. It is the only mapping in the class with landscape fallback
            // Rotate90 and portrait Rotate0. Its long edge runs 280 to 369, ending at the
            // short-edge ceiling of the 364 entry above, and its short edge runs 200 to 262.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate90,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 0,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 754,
                RollWidth = 257,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 369.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 280.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 262.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 200.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            SystemUserList.AddListEntry(preset);
        }

        /// <summary>
        /// Builds preset 4, where all ten mappings share one roll (RollWidth 279.4, MediaSizeId
        /// 1016, program 2) and one short-edge range, 273.05 to 285.75. They differ only in
        /// long-edge band and SnapToLength. Each of the first nine carries a string of two
        /// semicolon-separated numbers equal to its band's Minimum and Maximum. Consecutive bands
        /// are separated by 0.254, for example 432.054 to 432.308. The tenth has no snap string and
        /// covers 978.154 to 2489.2.
        /// </summary>
        private void InitSystemListDLASnap()
        {
            // Id 4 and key FoldingPreset_DlaSnap_Name, with the same fixed fields as the other
            // folding presets.
            var preset = new LantavoFoldingPreset
            {
                Id = 4,
                IsActive = false,
                IsVisible = true,
                TagType = LantavoTagType.System,
                DoFolding = true,
                UseLegendPosition = false,

                IconKey = LantavoFoldingPresetIconKey.CuttingFileWithKnife
            }.SetLocalizedDisplayName("FoldingPreset_DlaSnap_Name", "DLA Snap");

            // First band: long edge 279.4 to 432.054, 152.654 wide. The string holds 432.054,
            // while the field literal is written 432.05400000000003, so a change to this band has
            // to update both the string and the range.
            var mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1016,
                RollWidth = 279.4,
                SnapToLength = "279.4;432.054",
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 432.05400000000003, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 279.4, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 285.75, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 273.05, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // Second band: it starts 0.254 after the first ends (432.054 + 0.254 = 432.308) and
            // runs to 596.9, 164.592 wide.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1016,
                RollWidth = 279.4,
                SnapToLength = "432.308;596.9",
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 596.9, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 432.308, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 285.75, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 273.05, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // Third band: 597.154 (596.9 + 0.254) to 673.1, 75.946 wide. The field literal reads
            // 673.0999999999999 against 673.1 in the string.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1016,
                RollWidth = 279.4,
                SnapToLength = "597.154;673.1",
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 673.0999999999999, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 597.154, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 285.75, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 273.05, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // From this band on, each band ends 50.8 after the previous end (673.1 + 50.8 = 723.9)
            // and starts 0.254 after it, so each is 50.546 wide.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1016,
                RollWidth = 279.4,
                SnapToLength = "673.354;723.9",
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 723.9, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 673.354, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 285.75, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 273.05, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);


            // Band 724.154 to 774.7. The Maximum literal is 774.6999999999999 while the string
            // says 774.7.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1016,
                RollWidth = 279.4,
                SnapToLength = "724.154;774.7",
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 774.6999999999999, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 724.154, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 285.75, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 273.05, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);


            // Band 774.954 to 825.5, following the 50.8 step (774.7 + 50.8 = 825.5).
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1016,
                RollWidth = 279.4,
                SnapToLength = "774.954;825.5",
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 825.5, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 774.954, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 285.75, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 273.05, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);


            // Band 825.754 to 876.3. The Minimum literal is 825.7539999999999 against 825.754 in
            // the string.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1016,
                RollWidth = 279.4,
                SnapToLength = "825.754;876.3",
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 876.3, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 825.7539999999999, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 285.75, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 273.05, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);


            // Band 876.554 to 927.1. Both field literals carry long fractions (876.5539999999999,
            // 927.0999999999999) while the string keeps the short forms.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1016,
                RollWidth = 279.4,
                SnapToLength = "876.554;927.1",
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 927.0999999999999, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 876.5539999999999, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 285.75, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 273.05, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // Band 927.354 to 977.9, the last band with a snap string.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1016,
                RollWidth = 279.4,
                SnapToLength = "927.354;977.9",
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 977.9, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 927.3539999999999, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 285.75, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 273.05, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);


            // Final band with an empty SnapToLength. It covers long edges from 978.154 (977.9 +
            // 0.254) to 2489.2, a ceiling well below the 6000 or 6096 used by the other presets.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1016,
                RollWidth = 279.4,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 2489.2, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 978.1539999999999, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 285.75, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 273.05, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // Adds preset 4 with its ten bands in ascending long-edge order.
            SystemUserList.AddListEntry(preset);
        }

        /// <summary>
        /// Builds preset 3 with six mappings: MediaSizeId 1007 at roll 914.4, then rolls 841, 594,
        /// 420 and 297, plus a second 297 entry. The gap between roll width and short-edge ceiling
        /// varies (920 - 914.4 = 5.6, 847 - 841 = 6, 305 - 297 = 8), unlike the fixed gaps in the
        /// other presets. FoldingProgramNumber takes the values 6, 1 and 2. Every long-edge floor
        /// except the last is 305.
        /// </summary>
        private void InitSystemListAutoDin()
        {
            // Id 3 and key FoldingPreset_AutoDin_Name, with the same fixed fields as the other
            // folding presets.
            var preset = new LantavoFoldingPreset
            {
                Id = 3,
                IsActive = false,
                IsVisible = true,
                TagType = LantavoTagType.System,
                DoFolding = true,
                UseLegendPosition = false,

                IconKey = LantavoFoldingPresetIconKey.CuttingFileWithKnife
            }.SetLocalizedDisplayName("FoldingPreset_AutoDin_Name", "Auto DIN");

            // Roll 914.4: short edge 847 to 920, long edge 305 to 6000, program 6.
            var mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 6,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1007,
                RollWidth = 914.4,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6000.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 305.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 920.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 847.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);


            // Roll 841: short edge 600 to 847, program 1.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 100,
                RollWidth = 841,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6000.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 305.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 847.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 600.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // Roll 594: short edge 426 to 600, program 2.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 101,
                RollWidth = 594,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6000.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 305.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 600.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 426.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);


            // Roll 420: short edge 305 to 426. The lower bound equals the long-edge floor of 305
            // shared by these entries.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 102,
                RollWidth = 420,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6000.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 305.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 426.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 305.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);


            // Roll 297: short edge 290 to 305, a band only 15 wide.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 103,
                RollWidth = 297,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6000.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 305.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 305.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 290.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);


            // Second entry for MediaSizeId 103 and roll 297, with short edges 200 to 220 and long
            // edges 290 to 305. Its long-edge range equals the short-edge range of the entry
            // above, so the roll width 297 falls inside the long-edge range. The fallback pair
            // switches to landscape Rotate0 and portrait Rotate90.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate0,
                FallbackRotationPortrait = LantavoRotation.Rotate90,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 103,
                RollWidth = 297,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 305.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 290.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 220.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 200.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // Adds preset 3 with its six mappings.
            SystemUserList.AddListEntry(preset);
        }

        /// <summary>
        /// Builds preset 2 with four mappings for rolls 880, 620, 440 and 310, all program 1. Each
        /// short-edge ceiling is RollWidth + 5 (880 + 5 = 885), and the bands chain 885, 625, 445,
        /// 315, 290.
        /// </summary>
        private void InitSystemListAutoCHN()
        {
            // Id 2 and key FoldingPreset_AutoChn_Name, with the same fixed fields as the other
            // folding presets.
            var preset = new LantavoFoldingPreset
            {
                Id = 2,
                IsActive = false,
                IsVisible = true,
                TagType = LantavoTagType.System,
                DoFolding = true,
                UseLegendPosition = false,

                IconKey = LantavoFoldingPresetIconKey.CuttingFileWithKnife
            }.SetLocalizedDisplayName("FoldingPreset_AutoChn_Name", "Auto Chn");

            // Roll 880: short edge 625 to 885, long-edge floor 800.
            var mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1002,
                RollWidth = 880,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6000.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 800.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 885.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 625.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);


            // Roll 620: short edge 445 to 625. Its long-edge floor of 625 equals its own
            // short-edge ceiling.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1004,
                RollWidth = 620,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6000.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 625.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 625.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 445.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);


            // Roll 440: short edge 315 to 445, long-edge floor 500.
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1006,
                RollWidth = 440,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6000.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 500.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 445.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 315.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);


            // Roll 310: the short-edge and long-edge floors are both 290, and the short band is 25
            // wide (290 to 315).
            mappingWidth = new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Right,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Rotate180,
                FallbackRotationPortrait = LantavoRotation.Rotate0,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.TopRight,
                MediaSizeId = 1019,
                RollWidth = 310,
                SnapToLength = string.Empty,
                LongEdgeRange = new LantavoMillimeterRange { Maximum = 6000.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 290.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited },
                ShortEdgeRange = new LantavoMillimeterRange { Maximum = 315.0, MaximumRangeValueState = LantavoRangeValueState.Unlimited, Minimum = 290.0, MinimumRangeValueState = LantavoRangeValueState.Unlimited }
            };
            preset.RollWidthMappings.Add(mappingWidth);

            // Adds preset 2 with its four mappings.
            SystemUserList.AddListEntry(preset);
        }
        /// <summary>
        /// Builds preset 1, the non-folding entry. Nothing is added to RollWidthMappings here.
        /// </summary>
        private void InitSystemListNoFold()
        {
            // This preset differs from every other one built in this class in three fields:
            // IsActive true, DoFolding false and the NoFolding icon key. InitSystemList calls this
            // builder first, so the active preset is the first one added to SystemUserList.
            var preset = new LantavoFoldingPreset
            {
                Id = 1,
                IsActive = true,
                IsVisible = true,
                TagType = LantavoTagType.System,
                DoFolding = false,
                UseLegendPosition = false,

                IconKey = LantavoFoldingPresetIconKey.NoFolding
            }.SetLocalizedDisplayName("FoldingPreset_NoFolding_Name", "No folding");

            // Adds preset 1 without any mappings.
            SystemUserList.AddListEntry(preset);
        }
        #endregion
        #endregion
    }
}
