/*
 * Tests the template manager with a settings answer pointing the database directory at a temp
 * folder, a host printer 1 whose default color and mono media are 5, and one loaded media 5 with
 * one print-mode subset. The first test checks that the default color print template takes printer
 * 1, media 5 and automatic color mode. It then checks that a user template survives a restart in
 * the same folder and that saving it again under the same name updates it in place. The second
 * test covers calls before Initialize and input that is refused.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using De.Lantavo.Common.Interfaces;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Printer;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Xunit;

    public class TemplateManagerTests
    {
        /// <summary>
        /// xUnit creates a new class instance per test, so each test has its own folder. Both
        /// managers in one test share it, and the restart check depends on that.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "lantavo-templates-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Builds a manager over a new session manager each call, with every remaining dependency
        /// passed as null.
        /// </summary>
        private LantavoTemplateManager NewManager()
        {
            var printer = new LantavoInstalledPrinter { Id = 1, DefaultColorMediaId = 5, DefaultMonoMediaId = 5, IsMetric = true };
            var media = new LantavoMediaInfoSubset { Identifier = new LantavoMediaIdentifier { MediaId = 5 }, MediaType = new LantavoMediaType(), IsLoaded = true };
            media.PrintModeSubsets.Add(new LantavoPrintModeSubset());
            var settings = new InterfaceFake<ILantavoSettingManager>()
                .Answer("get_ServerSetting", _ => new LantavoServerSetting { DatabaseDirectory = _directory });
            var targets = new InterfaceFake<ILantavoTargetManager>().Answer("get_HostPrinter", _ => printer);
            var mediaProvider = new InterfaceFake<ILantavoMediaInfoSubsetProvider>()
                .Answer("GetMediaInfoSubsetsForTarget", _ => new ReadOnlyObservableCollection<LantavoMediaInfoSubset>(new ObservableCollection<LantavoMediaInfoSubset> { media }));
            var sessions = new LantavoSessionManager();
            sessions.Initialize();
            return new LantavoTemplateManager(sessions, settings.Object, targets.Object, mediaProvider.Object,
                null, null, null, null, null, null, null, null, null, null);
        }

        [Fact]
        public void DefaultsTakeThePrintersMedia_AndAUserTemplateIsStoredAcrossARestartAndUpdatedByName()
        {
            Guid id;
            using (var manager = NewManager())
            {
                manager.Initialize();
                var print = manager.GetDefaultTemplate(LantavoJobTypes.PrintColor);
                var area = print.JobItem.AllJobAreas().Single();
                Assert.Equal(1, area.TargetId);
                Assert.Equal(5, area.MediaIdentifier.MediaId);
                Assert.Equal(LantavoColorMode.Auto, area.PrintQualitySetting.ColorMode);

                // The working template's job is changed in collate and rotation, so the restart
                // can show that both were stored.
                var job = manager.ConstructWorkingTemplate(print.Id).JobItem;
                job.SetCollate = false;
                job.AllJobAreas().Single().UserRotation = LantavoRotation.Right90;
                id = manager.CreateTemplate(job, 0, "plans", "S-1", false);
            }

            using (var manager = NewManager())
            {
                manager.Initialize();
                Assert.Equal(new[] { "plans" }, manager.CalculateUserTemplateSubsetList().Select(x => x.DisplayName));
                var stored = manager.GetTemplate(id).JobItem;
                Assert.False(stored.SetCollate);
                Assert.Equal(LantavoRotation.Right90, stored.AllJobAreas().Single().UserRotation);

                stored.SetCollate = true;
                // Saving again under "plans" and "S-1" returns the same id, changes the stored job
                // and leaves one user template.
                Assert.Equal(id, manager.CreateTemplate(stored, 0, "plans", "S-1", false));
                Assert.True(manager.GetTemplate(id).JobItem.SetCollate);
                Assert.Single(manager.CalculateUserTemplateSubsetList());
            }
        }

        [Fact]
        public void RefusesAJobWithoutPagesAndCallsBeforeInitialize()
        {
            using (var manager = NewManager())
            {
                // Before Initialize, GetTemplate throws. After Initialize, an unknown id returns
                // null instead.
                Assert.Throws<InvalidOperationException>(() => manager.GetTemplate(Guid.NewGuid()));
                manager.Initialize();
                // A new job item with no pages is refused with ArgumentException.
                Assert.Throws<ArgumentException>(() => manager.CreateTemplate(new LantavoJobItem(), 0, "empty", "S-1", false));
                Assert.Null(manager.GetDefaultTemplate(LantavoJobTypes.None));
                Assert.Null(manager.GetTemplate(Guid.NewGuid()));
            }
        }
    }
}
