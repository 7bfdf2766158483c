/*
 * Tests that each preset manager writes its system presets to an XML file in the database
 * directory on first start. On restart it must read the same presets back, together with a user
 * copy added during the first run. Kinds feeds the theory one PresetKind per preset type: the file
 * name, the expected number of system presets and a factory for the manager. A second test checks
 * that the tag manager keeps its media and print-mode tags plus a user tag over a restart. System
 * presets are compared as id, name, active flag and tag type, while the user copy is compared as
 * DataContract XML.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Components;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Xunit;

    [Collection(ServerData.Collection)]
    public sealed class SystemPresetTests : IDisposable
    {
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        private readonly LantavoSettingManager _settingManager;

        /// <summary>
        /// Each test gets a reset data folder, so the second start in a test sees only the files
        /// written by the first.
        /// </summary>
        public SystemPresetTests()
        {
            ServerData.Reset();
            _sessionManager.Initialize();
            _settingManager = ServerData.NewSettingManager(_sessionManager, new LantavoProviders());
        }

        public void Dispose()
        {
            _settingManager.Dispose();
            _sessionManager.Dispose();
        }

        /// <summary>
        /// One theory case per preset type, with the number of system presets each manager must
        /// create on first start. The scaling-placement manager also needs a scale factor provider,
        /// and the stamp manager an initialized image preset manager.
        /// </summary>
        public static IEnumerable<object[]> Kinds()
        {
            yield return Kind<LantavoHpglPreset>("hpgl_presets.xml", 1, (s, m) => new LantavoHpglPresetManager(s, m));
            yield return Kind<LantavoPsPreset>("ps_presets.xml", 2, (s, m) => new LantavoPsPresetManager(s, m));
            yield return Kind<LantavoPrintQualityPreset>("print_quality_presets.xml", 3, (s, m) => new LantavoPrintQualityPresetManager(s, m));
            yield return Kind<LantavoScanQualityPreset>("scan_quality_presets.xml", 3, (s, m) => new LantavoScanQualityPresetManager(s, m));
            yield return Kind<LantavoFoldingPreset>("folding_presets.xml", 8, (s, m) => new LantavoFoldingPresetManager(s, m));
            yield return Kind<LantavoScalingPlacementPreset>("scaling_placement_presets.xml", 2, (s, m) => new LantavoScalingPlacementPresetManager(s, m, new HalfAndFull()));
            yield return Kind<LantavoFileFormatOutputPreset>("file_format_output_presets.xml", 5, (s, m) => new LantavoFileFormatOutputPresetManager(s, m));
            yield return Kind<LantavoTechnicalLabelPreset>("technical_label_presets.xml", 2, (s, m) => new LantavoTechnicalLabelPresetManager(s, m));
            yield return Kind<LantavoStampPreset>("stamp_presets.xml", 3, (s, m) => new LantavoStampPresetManager(s, m, Images(s, m)));
        }

        [Theory]
        [MemberData(nameof(Kinds))]
        public void FirstStartWritesTheSystemPresetsAndARestartReadsThemAndAUserCopyBack(IPresetKind kind)
        {
            string[] firstStart;
            string userCopy;
            // The using disposes the first manager before the restart, and the file check below
            // runs after that.
            using (var manager = kind.Start(_sessionManager, _settingManager))
            {
                firstStart = manager.Describe();
                Assert.Equal(kind.SystemCount, firstStart.Length);
                // The user copy is added while the first manager is still open, so it must be
                // persisted along with the system presets.
                userCopy = manager.AddUserCopyOfTheFirst();
            }

            Assert.Contains(Directory.GetFiles(_settingManager.ServerSetting.DatabaseDirectory), x => x.EndsWith(kind.FileName, StringComparison.Ordinal));
            using (var manager = kind.Start(_sessionManager, _settingManager))
            {
                // System presets must come first and unchanged, and the user copy must be last
                // with all of its serialized content intact.
                Assert.Equal(firstStart, manager.Describe().Take(kind.SystemCount));
                Assert.Equal(userCopy, manager.DescribeLast());
            }
        }

        [Fact]
        public void TheTagManagerKeepsMediaAndPrintModeTagsWithTheirUserTagsOverARestart()
        {
            // Before Initialize, reading PrintModeTags throws InvalidOperationException.
            using (var tags = new LantavoTagManager(_sessionManager, _settingManager))
            {
                Assert.Throws<InvalidOperationException>(() => tags.PrintModeTags);
                tags.Initialize();
                // A first start creates 13 media tags and 9 print-mode tags, in the display-name
                // order checked below.
                Assert.Equal((13, 9), (tags.MediaTags.Count, tags.PrintModeTags.Count));
                Assert.Equal(
                    new[] { "LineTech", "LineNormal", "LineQuality", "GraphicDraft", "GraphicNormal", "GraphicQuality", "GraphicTech", "PhotoNormal", "PhotoQuality" },
                    tags.PrintModeTags.Select(x => x.DisplayName));

                // One user tag is added and yields a single result, whose middle value 9 equals
                // the print-mode tag count before the add.
                var result = tags.AddUpdatePrintModeTags(new[] { new LantavoPrintModeTag { DisplayName = "PosterFast", GraphicsMode = "Photo", QualityMode = "Draft", IsActive = true, TagType = LantavoTagType.User } }).Single();
                Assert.Equal((nameof(LantavoPrintModeTag), 9, true), result);
                Assert.Throws<InvalidOperationException>(() => tags.Initialize());
            }

            // A new manager over the same setting manager reads the user tag back with its
            // graphics and quality modes, and still has 13 media tags.
            using (var tags = new LantavoTagManager(_sessionManager, _settingManager))
            {
                tags.Initialize();
                LantavoPrintModeTag poster = tags.PrintModeTags.Single(x => x.TagType == LantavoTagType.User);
                Assert.Equal(("PosterFast", "Photo", "Draft"), (poster.DisplayName, poster.GraphicsMode, poster.QualityMode));
                Assert.Equal(13, tags.MediaTags.Count);
            }
        }

        /// <summary>
        /// Creates the resource directory, then initializes an image preset manager over it for the
        /// stamp preset manager to use.
        /// </summary>
        private static ILantavoImagePresetManager Images(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager)
        {
            Directory.CreateDirectory(settingManager.ServerSetting.ResourceDirectory);
            var images = new LantavoImagePresetManager(sessionManager, settingManager);
            images.Initialize();
            return images;
        }

        /// <summary>
        /// MemberData expects one object array per theory case, so the kind is wrapped as that
        /// array's single element.
        /// </summary>
        private static object[] Kind<T>(string fileName, int systemCount, Func<ILantavoSessionManager, ILantavoSettingManager, LantavoPresetManager<T>> create)
            where T : LantavoListEntry<T>, new()
        {
            return new object[] { new PresetKind<T>(fileName, systemCount, create) };
        }

        /// <summary>
        /// Non-generic view of PresetKind, so the theory parameter can carry any preset type.
        /// </summary>
        public interface IPresetKind
        {
            string FileName { get; }

            int SystemCount { get; }

            IStartedManager Start(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager);
        }

        public interface IStartedManager : IDisposable
        {
            string[] Describe();

            string DescribeLast();

            string AddUserCopyOfTheFirst();
        }

        /// <summary>
        /// Serves as both the kind and its started manager. Start must be called before the other
        /// members, and each Start replaces the manager held in _manager.
        /// </summary>
        private sealed class PresetKind<T> : IPresetKind, IStartedManager
            where T : LantavoListEntry<T>, new()
        {
            private readonly Func<ILantavoSessionManager, ILantavoSettingManager, LantavoPresetManager<T>> _create;
            private LantavoPresetManager<T> _manager;

            public PresetKind(string fileName, int systemCount, Func<ILantavoSessionManager, ILantavoSettingManager, LantavoPresetManager<T>> create)
            {
                FileName = fileName;
                SystemCount = systemCount;
                _create = create;
            }

            public string FileName { get; }

            public int SystemCount { get; }

            public IStartedManager Start(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager)
            {
                _manager = _create(sessionManager, settingManager);
                _manager.Initialize();
                return this;
            }

            public string[] Describe()
            {
                return _manager.Presets.Select(x => $"{x.Id} {x.DisplayName} {x.IsActive} {x.TagType}").ToArray();
            }

            public string DescribeLast()
            {
                return Xml(_manager.Presets.Last());
            }

            /// <summary>
            /// A content copy of the first preset, marked as a user preset named "Mine", is added.
            /// The XML returned is that of the entry AddUpdatePreset returns, so anything the
            /// manager sets on that entry must also come back after the restart.
            /// </summary>
            public string AddUserCopyOfTheFirst()
            {
                var copy = new T();
                copy.CopyContentFrom(_manager.Presets.First(), true);
                copy.Id = 0;
                copy.TagType = LantavoTagType.User;
                copy.DisplayName = "Mine";
                return Xml(_manager.AddUpdatePreset(copy));
            }

            public void Dispose()
            {
                _manager.Dispose();
            }

            /// <summary>
            /// xUnit shows theory arguments by their ToString, so each case is named after its
            /// preset type.
            /// </summary>
            public override string ToString()
            {
                return typeof(T).Name;
            }

            /// <summary>
            /// Serializes the entry with DataContractSerializer. The XmlWriter is flushed before
            /// the StringWriter is read, so the whole document is in the string.
            /// </summary>
            private static string Xml(T entry)
            {
                using (var writer = new StringWriter())
                using (var xml = System.Xml.XmlWriter.Create(writer))
                {
                    new DataContractSerializer(typeof(T)).WriteObject(xml, entry);
                    xml.Flush();
                    return writer.ToString();
                }
            }
        }

        private sealed class HalfAndFull : ILantavoScaleFactorsProvider
        {
            public IEnumerable<double> ScaleFactors => new[] { 0.5, 1.0 };
        }
    }
}
