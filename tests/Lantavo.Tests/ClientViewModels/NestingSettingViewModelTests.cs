/*
 * Tests LantavoNestingSettingViewModel against jobs built by ClientJobs. DoNest follows the
 * current job's nesting mode, a user change writes the mode into the job and sends a
 * NestingControlParameter update, and IsNestingAllowed is worked out again after job update
 * messages. DoNest is read at once, while IsNestingAllowed is polled through WaitFor because it
 * changes later. The class joins the messenger collection so messages from other tests do not
 * reach the view model mid-test.
 */
namespace Lantavo.Tests.ClientViewModels
{
    using System.Linq;
    using System.Threading;
    using De.Lantavo.Client.RichClient.ViewModels;
    using De.Lantavo.Client.XamlTools.ViewModelHelpers;
    using De.Lantavo.Common.Model;
    using GalaSoft.MvvmLight.Messaging;
    using Xunit;

    [Collection(ClientJobs.Collection)]
    public class NestingSettingViewModelTests
    {
        private static LantavoNestingSettingViewModel Create() =>
            new LantavoNestingSettingViewModel(new ClientJobs.JobItems(), new LantavoProviders { PageSizeProvider = new ClientJobs.PageSizes() });

        /// <summary>
        /// Polls for up to 5000 ms; if the property never reaches the value, the assertion fails
        /// with that value in its message.
        /// </summary>
        private static void WaitFor(LantavoNestingSettingViewModel vm, bool allowed) =>
            Assert.True(SpinWait.SpinUntil(() => vm.IsNestingAllowed == allowed, 5000), $"IsNestingAllowed did not become {allowed}");

        [Fact]
        public void DoNestFollowsTheJobsNestModeAndAUserSwitchWritesItAndTellsTheJob()
        {
            using (var jobs = new ClientJobs(501))
            {
                var vm = Create();
                var job = ClientJobs.Job(501, a => { });
                job.PrintSetting.NestingMode = LantavoNestMode.Copy;
                vm.CurrentJobItem = job;
                // A job in Copy mode shows as false.
                Assert.False(vm.DoNest);

                // (Reading the mode of a job that becomes current sends the message too.)
                int sent = jobs.Messages.Count;
                vm.DoNest = true;
                // Setting true writes SheetAndColor into the job.
                Assert.Equal(LantavoNestMode.SheetAndColor, job.PrintSetting.NestingMode);
                // Skipping the messages counted before the switch must leave exactly one, caused
                // by setting DoNest.
                var message = Assert.Single(jobs.Messages.Skip(sent));
                Assert.Equal(LantavoJobChangeCategory.NestingControlParameter, message.UpdateCategory);

                // No choice leaves the job's mode as it is.
                vm.DoNest = null;
                Assert.Equal(LantavoNestMode.SheetAndColor, job.PrintSetting.NestingMode);

                // A mode changed elsewhere is shown, until the job is no longer current.
                job.PrintSetting.NestingMode = LantavoNestMode.Copy;
                Assert.False(vm.DoNest);
                // Once job 502 is current, DoNest is null and changes to the old job no longer
                // reach it.
                vm.CurrentJobItem = ClientJobs.Job(502, a => { });
                Assert.Null(vm.DoNest);
                job.PrintSetting.NestingMode = LantavoNestMode.SheetAndColor;
                Assert.Null(vm.DoNest);
                vm.Cleanup();
            }
        }

        [Fact]
        public void NestingIsAllowedOnlyWithoutPanellingAndWithFoldingOff()
        {
            var vm = Create();
            // Two areas on two pages; only the second is changed for panelling, the first for
            // folding.
            var job = ClientJobs.Job(511, a => { }, a => { });
            var areas = job.AllJobAreas().ToList();
            vm.CurrentJobItem = job;
            WaitFor(vm, true);

            areas[1].PanelSetting.HorizontalPanelMode = LantavoPanelMode.Manual;
            // After each change the test sends an update for job 511, once with JobAreaSetting and
            // otherwise with PageSetting, and waits for the new value.
            Messenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(511, LantavoJobChangeCategory.JobAreaSetting));
            WaitFor(vm, false);

            areas[1].PanelSetting.HorizontalPanelMode = LantavoPanelMode.None;
            Messenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(511, LantavoJobChangeCategory.PageSetting));
            WaitFor(vm, true);

            // Folding on in any one area forbids nesting, as manual panelling did.
            areas[0].Finishing.Folding.DoFolding = true;
            Messenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(511, LantavoJobChangeCategory.PageSetting));
            WaitFor(vm, false);

            // A job without areas allows it, no job does not.
            vm.CurrentJobItem = ClientJobs.Job(512);
            // Job(512) has a file but no pages or areas and still allows nesting; a null job
            // forbids it.
            WaitFor(vm, true);
            vm.CurrentJobItem = null;
            WaitFor(vm, false);
            vm.Cleanup();
        }
    }
}
