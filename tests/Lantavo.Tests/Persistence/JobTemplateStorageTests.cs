/*
 * Runs the static job template storage against a new temporary directory. Two templates are
 * stored, then read back by id and by predicate, changed through the update calls, and listed by
 * filter. The callback given to Initialize shows up on what is read back: the job item id becomes
 * 7. Unknown ids give null from both the read and the update.
 */
namespace Lantavo.Tests.Persistence
{
    using System;
    using System.IO;
    using System.Linq;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Persistence;
    using Xunit;

    /// <summary>
    /// The job templates kept in the database directory; the storage is static, so it runs with the persistence tests.
    /// </summary>
    [Collection(nameof(PersistenceTests))]
    public class JobTemplateStorageTests
    {
        [Fact]
        public void TemplatesAreStoredUpdatedListedAndReadBackThroughTheFixup()
        {
            // A GUID in the folder name keeps each run's stored templates apart; the finally block
            // deletes the folder again.
            var directory = Path.Combine(Path.GetTempPath(), "lantavo-templates-" + Guid.NewGuid().ToString("N"));
            try
            {
                // Initialize has to come before any store or read. Its second argument is why the
                // template read back below has job item id 7, although the stored job item never
                // set an id.
                LantavoJobTemplateStorage.Initialize(directory, x => x.JobItem.Id = 7);
                var user = new LantavoJobTemplate(new LantavoJobItem { JobType = LantavoJobTypes.PrintColor }, Guid.NewGuid(), LantavoTemplateType.User) { DisplayName = "A0" };
                var last = new LantavoJobTemplate(new LantavoJobItem { JobType = LantavoJobTypes.CopyMono }, Guid.NewGuid(), LantavoTemplateType.LastUser);
                LantavoJobTemplateStorage.StoreJobTemplate(user);
                LantavoJobTemplateStorage.StoreJobTemplate(last);

                var read = LantavoJobTemplateStorage.RetrieveJobTemplate(user.Id);
                Assert.Equal("A0", read.DisplayName);
                Assert.Equal(LantavoJobTypes.PrintColor, read.JobType);
                Assert.Equal(7, read.JobItem.Id);
                // An id that was never stored gives null from the read. The update gives null too,
                // so its action has nothing to change.
                Assert.Null(LantavoJobTemplateStorage.RetrieveJobTemplate(Guid.NewGuid()));
                Assert.Null(LantavoJobTemplateStorage.UpdateJobTemplate(Guid.NewGuid(), x => x.DisplayName = "lost"));

                // A change is kept only through an update; the copy handed out is the caller's own.
                read.DisplayName = "not stored";
                // UpdateFirstJobTemplate returns the template it changed. Only the second template
                // has type LastUser, so its id comes back.
                Assert.Equal(last.Id, LantavoJobTemplateStorage.UpdateFirstJobTemplate(x => x.TemplateType == LantavoTemplateType.LastUser, x => x.DisplayName = "last").Id);
                LantavoJobTemplateStorage.UpdateJobTemplate(user.Id, x => x.DisplayName = "A1");
                // The copy read by the CopyMono flag already has the name set through the
                // predicate update above.
                Assert.Equal("last", LantavoJobTemplateStorage.RetrieveFirstJobTemplate(x => x.JobType.HasFlag(LantavoJobTypes.CopyMono)).DisplayName);

                // Single requires exactly one User template. It holds "A1" from the update by id,
                // not "not stored", so editing the copy that was read back did not reach the
                // storage.
                var subset = LantavoJobTemplateStorage.CalculateJobTemplateSubsetList(x => x.TemplateType == LantavoTemplateType.User).Single();
                Assert.Equal(user.Id, subset.Id);
                Assert.Equal("A1", subset.DisplayName);
            }
            finally
            {
                // Recursive delete, because the storage has written files into the folder.
                Directory.Delete(directory, true);
            }
        }
    }
}
