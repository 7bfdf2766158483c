/*
 * Gives the client view model tests a shared harness. A ClientJobs instance registers on MVVM
 * Light's Messenger.Default for the length of a using block and records each job update message
 * whose job id matches the one it was built with. Its static helpers build a small job tree and an
 * RGB histogram, and its nested classes answer the interfaces the view models' constructors ask
 * for, mostly with null, true or nothing. Because the messenger is global, the tests that read
 * Messages join the collection named by Collection so that no other test sends messages while they
 * run. Dispose must run so the instance unregisters before the next test.
 */
namespace Lantavo.Tests.ClientViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using De.Lantavo.Client.Common;
    using De.Lantavo.Client.Common.Controllers;
    using De.Lantavo.Client.XamlTools.ViewModelHelpers;
    using De.Lantavo.Common.Model;
    using GalaSoft.MvvmLight.Messaging;

    // The client's view models talk through the one global messenger, so their tests run one at a time.
    [Xunit.CollectionDefinition(ClientJobs.Collection)]
    public class ClientMessengerCollection
    {
    }

    // Counts a job's update messages, and makes the jobs and the client's parts the view models take.
    public class ClientJobs : IDisposable
    {
        /// <summary>
        /// The same constant names the collection definition and marks each test class, which is
        /// how xUnit knows to run those classes one after another.
        /// </summary>
        public const string Collection = "Client messenger";

        private readonly List<LantavoUpdateViewModelJobMessageObject> _messages = new List<LantavoUpdateViewModelJobMessageObject>();

        public ClientJobs(long jobId)
        {
            // The handler locks the list because messages may arrive on threads other than the
            // test's. Messages for other job ids are dropped, so a test sees only its own job's
            // traffic.
            Messenger.Default.Register<LantavoUpdateViewModelJobMessageObject>(this, m => { lock (_messages) { if (m.JobId == jobId) _messages.Add(m); } }, true);
        }

        /// <summary>
        /// Returns a copy taken under the lock, so a test can count or enumerate it while further
        /// messages are still being added.
        /// </summary>
        public List<LantavoUpdateViewModelJobMessageObject> Messages { get { lock (_messages) return _messages.ToList(); } }

        public void Dispose() => Messenger.Default.Unregister(this);

        // A print job of one file with a page of one area per given area set-up.
        public static LantavoJobItem Job(long id, params Action<LantavoJobArea>[] areas)
        {
            // Each set-up adds one page with one area to the single file. Job(7, a => { }, a => {
            // }) gives one file with two pages of one area each, and Job(7) gives a file with no
            // pages at all.
            var job = new LantavoJobItem { Id = id, JobType = LantavoJobTypes.PrintPublisher };
            var file = new LantavoJobFile { JobItem = job };
            job.JobFiles.Add(file);
            foreach (var setUp in areas)
            {
                var page = new LantavoJobPage { JobFile = file };
                var area = new LantavoJobArea { JobPage = page, PrintQualitySetting = new LantavoPrintQualitySetting() };
                // The filters and a folding preset exist before setUp runs, so a set-up can write
                // into the filter chains or Finishing.Folding directly.
                area.PrintQualitySetting.CreateFilters();
                area.Finishing.Folding = new LantavoFoldingPreset();
                setUp(area);
                page.JobAreas.Add(area);
                file.JobPages.Add(page);
            }

            return job;
        }

        public static LantavoHistogramRgb Rgb(int red, int green, int blue)
        {
            // Each channel gets a single non-zero bin, count 10, at the given level; Rgb(30, 20,
            // 40) has red only at 30, green only at 20 and blue only at 40.
            var histogram = new LantavoHistogramRgb();
            histogram.RedChannel.HistogramData[red] = 10;
            histogram.GreenChannel.HistogramData[green] = 10;
            histogram.BlueChannel.HistogramData[blue] = 10;
            return histogram;
        }

        public class JobItems : ILantavoJobItemsController { }

        public class PageSizes : ILantavoPageSizeProvider
        {
            /// <summary>
            /// Every provider is null, so only view models that do not read them can be built with
            /// this class.
            /// </summary>
            public ILantavoListEntryProvider<LantavoPageSizeHelper> PageSizeHelperProvider => null;
            public ILantavoListEntryProvider<LantavoPageSizeGroupHelper> PageSizeGroupHelperProvider => null;
            public ILantavoListEntryProvider<LantavoPageSizeMainGroup> PageSizeMainGroupProvider => null;
        }

        public class Profiles : ILantavoColorProfileProvider
        {
            public ReadOnlyObservableCollection<LantavoColorProfile> ActiveListEntries => null;
            public LantavoColorProfile FindActiveListEntryById(int id) => null;
            public LantavoColorProfile FindAllListEntryById(int id) => null;
        }

        public class Features : ILantavoFeatureManager
        {
            /// <summary>
            /// Handlers are dropped, so FeaturesChanged never fires and every feature counts as
            /// active.
            /// </summary>
            public event EventHandler FeaturesChanged { add { } remove { } }
            public bool FeatureActive(string feature, string part) => true;
        }

        // Answers every calculation at once with the histogram it is given, as the server's reply would.
        public class FilterChains : ILantavoFilterChainManager
        {
            /// <summary>
            /// Must be set before use; each enqueue method calls its callback with it on the
            /// calling thread, before returning.
            /// </summary>
            public LantavoHistogram Histogram { get; set; }
            public LantavoMillimeterRectangle Rectangle { get; private set; }

            public void EnqueueAdaptiveBlackWhitePointCalculation(LantavoJobArea jobArea, Action<LantavoHistogram, LantavoJobArea> callback) => callback(Histogram, jobArea);

            public void EnqueueColorPickerCalculation(LantavoJobArea jobArea, LantavoMillimeterRectangle rectangle, Action<LantavoHistogram, LantavoJobArea> callback)
            {
                // Kept so a test can check which rectangle the colour picker passed on.
                Rectangle = rectangle;
                callback(Histogram, jobArea);
            }

            public void EnqueueLabColorPickerCalculation(LantavoJobArea jobArea, LantavoPrintQualitySetting printQualitySetting, LantavoMillimeterRectangle rectangle, Action<LantavoHistogram, LantavoJobArea> callback)
            {
                Rectangle = rectangle;
                callback(Histogram, jobArea);
            }
        }
    }
}
