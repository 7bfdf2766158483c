/*
 * Exercises the preset managers against the shared server data folder. The constructor resets that
 * folder, and the test collection keeps these tests from running in parallel with others that
 * touch it. Most tests create a manager, change entries, dispose it and build a new manager over
 * the same folder to prove the changes were stored. The media tag test also logs a session on, so
 * the change flags sent to clients can be read back.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.IO;
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Xunit;

    [Collection(ServerData.Collection)]
    public sealed class PresetManagerTests : IDisposable
    {
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        private readonly LantavoSettingManager _settingManager;

        public PresetManagerTests()
        {
            // The reset comes first so each test starts from the shipped data. The setting manager
            // is then built from the already initialized session manager.
            ServerData.Reset();
            _sessionManager.Initialize();
            _settingManager = ServerData.NewSettingManager(_sessionManager, new LantavoProviders());
        }

        public void Dispose()
        {
            // Disposal runs in reverse order of creation.
            _settingManager.Dispose();
            _sessionManager.Dispose();
        }

        [Fact]
        public void SystemAndUserTagsSurviveARestartWithTheirChanges()
        {
            var client = new FakeSession(Guid.NewGuid(), LantavoClientTypes.MonitorUser);
            // The logged-on session collects change flags, which RetrieveAndResetChanges reads and
            // clears.
            _sessionManager.LogOn(client);
            int userTagId;
            using (var tags = NewMediaTags())
            {
                // A fresh store holds thirteen shipped media tags, all active.
                Assert.Equal(13, tags.Presets.Count);
                Assert.All(tags.Presets, x => Assert.True(x.IsActive));

                // Item3 is true for a newly added tag and Item2 is its index in Presets. Adding
                // the tag flags the system media group as changed for the logged-on client.
                var added = tags.AddUpdatePresets(new[] { new LantavoTag { DisplayName = "Canvas", IsActive = true, TagType = LantavoTagType.User } }).Single();
                Assert.True(added.Item3);
                Assert.Equal(LantavoChanges.TagMediaSystemGroupChanged, client.RetrieveAndResetChanges());
                userTagId = tags.Presets.Single(x => x.DisplayName == "Canvas").Id;
                Assert.Equal(userTagId, tags.Presets[added.Item2].Id);

                LantavoTag film = tags.FindAllListEntryById(LantavoTagMediaSubManager.MediaTagFilm);
                film.IsActive = false;
                // For an existing entry, AddUpdatePreset returns the same instance it was given.
                Assert.Same(film, tags.AddUpdatePreset(film));
            }

            // A second manager over the same folder reads back both the deactivated film tag and
            // the new user tag.
            using (var tags = NewMediaTags())
            {
                Assert.False(tags.FindAllListEntryById(LantavoTagMediaSubManager.MediaTagFilm).IsActive);
                LantavoTag canvas = tags.FindActiveListEntryById(userTagId);
                Assert.Equal(LantavoTagType.User, canvas.TagType);

                canvas.DisplayName = "Linen";
                tags.AddUpdatePresets(new[] { canvas });
                // Hiding goes through the all-entries lookup, because once the entry is hidden the
                // active lookup returns null, as the next assertion shows.
                LantavoTag hidden = tags.FindAllListEntryById(userTagId);
                hidden.IsVisible = false;
                tags.AddUpdatePresets(new[] { hidden });
                Assert.Null(tags.FindActiveListEntryById(userTagId));
            }

            using (var tags = NewMediaTags())
            {
                LantavoTag linen = tags.FindAllListEntryById(userTagId);
                Assert.Equal("Linen", linen.DisplayName);
                Assert.False(linen.IsVisible);
                // After a third start, neither the inactive film tag nor the hidden user tag is
                // among the active entries.
                Assert.DoesNotContain(tags.ActiveListEntries, x => x.Id == userTagId || x.Id == LantavoTagMediaSubManager.MediaTagFilm);
            }
        }

        [Fact]
        public void AnIccProfileInTheColorProfileFolderIsListedUntilItsFileIsGone()
        {
            // Two ICC files and one text file are written. Only Photo.icc, with a Lab connection
            // space, is expected as a user-tag entry; Office.icc with XYZ and the text file are
            // not.
            string folder = Path.Combine(_settingManager.ServerSetting.ResourceDirectory, "ColorProfiles");
            Directory.CreateDirectory(folder);
            string photo = Path.Combine(folder, "Photo.icc");
            File.WriteAllBytes(photo, IccHeader("RGB ", "Lab "));
            File.WriteAllBytes(Path.Combine(folder, "Office.icc"), IccHeader("RGB ", "XYZ "));
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a profile");

            using (var profiles = new LantavoColorProfileManager(_sessionManager, _settingManager))
            {
                profiles.Initialize();
                LantavoColorProfile found = profiles.ActiveListEntries.Single(x => x.TagType == LantavoTagType.UserTag);
                // The display name is the file name without its extension, and the RGB data space
                // maps to the sRGB colour space and icon.
                Assert.Equal(("Photo", photo, LantavoColorManagementColorSpace.sRGB, LantavoColorProfileIconKey.SRGB),
                    (found.DisplayName, found.FileName, found.InputColorManagementColorSpace, found.IconKey));
                Assert.Equal(12, profiles.Presets.Count);
            }

            // Once the file is deleted, the entry stays in the presets with the count unchanged,
            // but it becomes inactive.
            File.Delete(photo);
            using (var profiles = new LantavoColorProfileManager(_sessionManager, _settingManager))
            {
                profiles.Initialize();
                Assert.Equal(12, profiles.Presets.Count);
                Assert.False(profiles.Presets.Single(x => x.FileName == photo).IsActive);
            }
        }

        [Fact]
        public void PageSizesAreJoinedWithTheirGroupsAndAddedWithoutDuplicates()
        {
            var providers = new LantavoProviders();
            LantavoPageSizeHelper poster;
            using (var pageSizes = new LantavoPageSizeManager(_sessionManager, _settingManager, providers))
            {
                pageSizes.Initialize();
                // A4 is found through the provider that the manager filled, which links each size
                // to its group and that group's main group.
                LantavoPageSizeHelper a4 = providers.PageSizeProvider.PageSizeHelperProvider.ActiveListEntries.Single(x => x.ShortName == "A4");
                Assert.Equal(("ISO A", "ISO"), (a4.PageSizeGroupHelper.DisplayName, a4.PageSizeGroupHelper.PageSizeMainGroup.DisplayName));
                // No visible page size belongs to group 1.
                Assert.DoesNotContain(pageSizes.PageSizeHelperList, x => x.IsVisible && x.GroupId == 1);

                poster = new LantavoPageSizeHelper
                {
                    DisplayName = "Poster", Width = 500, Height = 700, IsActive = true,
                    PageSizeGroupHelper = new LantavoPageSizeGroupHelper { DisplayName = "Posters", IsActive = true, PageSizeMainGroup = a4.PageSizeGroupHelper.PageSizeMainGroup },
                };
                // Sorted with successes first, the first three results are two successes and one
                // failure. Adding the poster with a new group is expected to mark it Custom.
                Assert.Equal(new[] { true, true, false }, pageSizes.AddUpdatePageSizeHelper(new[] { poster }).Select(x => x.successful).OrderByDescending(x => x).Take(3));
                Assert.Equal(LantavoTagType.Custom, poster.TagType);

                // Same width and height as the stored poster counts as a duplicate. No result
                // succeeds, and the candidate takes the stored poster's id and name instead.
                var sameSize = new LantavoPageSizeHelper { DisplayName = "Big poster", Width = 500, Height = 700, PageSizeGroupHelper = poster.PageSizeGroupHelper };
                Assert.DoesNotContain(pageSizes.AddUpdatePageSizeHelper(new[] { sameSize }), x => x.successful);
                Assert.Equal((poster.Id, "Poster"), (sameSize.Id, sameSize.DisplayName));

                // Changing one dimension of the stored poster turns the call into an update that
                // succeeds.
                poster.Height = 750;
                Assert.Contains(pageSizes.AddUpdatePageSizeHelper(new[] { poster }), x => x.successful);
            }

            // A new manager with new providers reads the custom size back from disk with its new
            // height and group name.
            using (var pageSizes = new LantavoPageSizeManager(_sessionManager, _settingManager, new LantavoProviders()))
            {
                pageSizes.Initialize();
                LantavoPageSizeHelper stored = pageSizes.PageSizeHelperList.Single(x => x.TagType == LantavoTagType.Custom);
                Assert.Equal((poster.Id, 750.0, "Posters"), (stored.Id, stored.Height, stored.PageSizeGroupHelper.DisplayName));
            }
        }

        [Fact]
        public void WithOneActiveEntryEnforcedDeactivatingTheLastActivatesTheFirstVisibleEntry()
        {
            // Deactivating every active size, saving each in turn, would leave none active. The
            // manager is expected to reactivate exactly one: the first visible, non-private entry
            // in list order.
            using (var pageSizes = new LantavoPageSizeSubManager(_settingManager.ServerSetting.DatabaseDirectory, null))
            {
                pageSizes.Initialize(false);
                // ToList takes a snapshot of the active entries, because UpdateEntry changes
                // IsActive flags while the loop runs.
                foreach (LantavoPageSize pageSize in pageSizes.ListOfEntries.Where(x => x.IsActive).ToList())
                {
                    pageSize.IsActive = false;
                    pageSizes.UpdateEntry(pageSize);
                }

                Assert.Equal(pageSizes.ListOfEntries.First(x => x.IsVisible && !x.IsPrivate).Id, pageSizes.ListOfEntries.Single(x => x.IsActive).Id);
            }
        }

        [Fact]
        public void AUserImageIsListedWithItsSizeAndHidingItDeletesTheFile()
        {
            string userFolder = Path.Combine(_settingManager.ServerSetting.ResourceDirectory, "Image", "User");
            Directory.CreateDirectory(userFolder);
            string logo = Path.Combine(userFolder, "logo.png");
            using (var bitmap = new System.Drawing.Bitmap(300, 150))
            {
                // At 96 dpi, 300 by 150 pixels measure 300 / 96 × 25.4 = 79.375 and 150 / 96 ×
                // 25.4 = 39.6875 millimetres. Rounded to one decimal, these are the 79.4 and 39.7
                // asserted below.
                bitmap.SetResolution(96, 96);
                bitmap.Save(logo, System.Drawing.Imaging.ImageFormat.Png);
            }

            int logoId;
            using (var images = new LantavoImagePresetManager(_sessionManager, _settingManager))
            {
                images.Initialize();
                LantavoImageEntry entry = images.Presets.Single();
                Assert.Equal(("logo.png", LantavoTagType.User, 79.4, 39.7), (entry.DisplayName, entry.TagType, Math.Round(entry.ImageWidth, 1), Math.Round(entry.ImageHeight, 1)));
                // The stored relative file name resolves back to the full path of the written
                // file.
                Assert.Equal(logo, images.ResolveImagePath(entry.RelativeFileName));
                logoId = entry.Id;
            }

            using (var images = new LantavoImagePresetManager(_sessionManager, _settingManager))
            {
                images.Initialize();
                LantavoImageEntry entry = images.Presets.Single();
                // The image keeps its id when it is read again by a new manager.
                Assert.Equal(logoId, entry.Id);

                // Hiding a user image deletes its file from the folder.
                entry.IsVisible = false;
                images.AddUpdatePreset(entry);
                Assert.False(File.Exists(logo));
            }
        }

        [Fact]
        public void APresetManagerRefusesWorkBeforeItIsInitialized()
        {
            using (var tags = new LantavoTagMediaSubManager(_sessionManager, _settingManager))
            {
                // Before Initialize, Presets is null and adding entries throws.
                Assert.Null(tags.Presets);
                Assert.Throws<InvalidOperationException>(() => tags.AddUpdatePresets(new[] { new LantavoTag() }));
            }
        }

        private static byte[] IccHeader(string dataColorSpace, string connectionSpace)
        {
            // Only bytes 16 to 23 are set, holding the ICC header's data colour space and
            // connection space signatures of four ASCII characters each. All other bytes stay
            // zero.
            var header = new byte[128];
            System.Text.Encoding.ASCII.GetBytes(dataColorSpace + connectionSpace).CopyTo(header, 16);
            return header;
        }

        private LantavoTagMediaSubManager NewMediaTags()
        {
            // Each call returns a freshly initialized manager over the same stored data, and the
            // caller disposes it.
            var tags = new LantavoTagMediaSubManager(_sessionManager, _settingManager);
            tags.Initialize();
            return tags;
        }
    }
}
