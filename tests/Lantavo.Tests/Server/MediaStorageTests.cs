/*
 * Round-trips a user media through the media storage. It stores the media as XML at its physical
 * path, then reads the folder back, follows a print mode version path and deletes the media. A
 * file with the wrong root element in the same folder is not returned as a media. The storage
 * raises MediaInfoChanged for the store and the delete.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.IO;
    using System.Linq;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Printer;
    using De.Lantavo.Server;
    using Xunit;

    public sealed class MediaStorageTests : IDisposable
    {
        /// <summary>
        /// A fresh temporary folder per test, deleted with its content in Dispose.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "media-" + Guid.NewGuid().ToString("N"));
        private readonly LantavoMediaStorage _storage = new LantavoMediaStorage();

        public MediaStorageTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void AUserMediaIsStoredReadBackListedAndDeleted()
        {
            int changed = 0;
            // Counts MediaInfoChanged events over the whole test; checked after the delete.
            _storage.MediaInfoChanged += (sender, e) => changed++;
            var media = new LantavoMediaInfo { MediaId = 5, DisplayName = "Matt 90", Creator = LantavoMediaCreator.User, PhysicalPath = Path.Combine(_folder, "5.XML") };
            media.Header.XmlFile.Version = "2.1";
            media.UserTags.Add(3);
            var version = new LantavoMediaInfoVersion { Id = 1 };
            version.MediaType.MediaTypeParameter = "MATT";
            var printMode = new LantavoPrintMode { Id = 7 };
            printMode.PrintModeVersions.Add(new LantavoPrintModeVersion { Id = 2, DisplayName = "Draft" });
            // Print mode 7 with its version 2, reached through the media version's colorant
            // compatibility, is what the path lookup below searches.
            version.MediaColorantCompatibilities.Add(new LantavoMediaColorantCompatibility { PrintModes = { printMode } });
            media.MediaInfoVersions.Add(version);
            // A file with the wrong root element; the fetch below still returns only the one
            // stored media.
            File.WriteAllText(Path.Combine(_folder, "broken.xml"), "<NoMedia/>");

            Assert.True(_storage.Store(media));

            // Storing leaves the media's user tags as they were.
            Assert.Equal(3, media.UserTags.Single());
            var read = _storage.FetchAllMediaForPrinter(_folder, 1).Single();
            Assert.Equal((5L, "Matt 90", LantavoMediaCreator.User, "2.1", media.PhysicalPath), (read.MediaId, read.DisplayName, read.Creator, read.Header.XmlFile.Version, read.PhysicalPath));
            Assert.Equal(new[] { 3 }, read.UserTags);
            Assert.Equal("MATT", read.MediaInfoVersions.Single().MediaType.MediaTypeParameter);
            // Finds print mode 7 and its version 2 in the media read back.
            var path = new LantavoPrinterSpecificsMedia().CreateMediaPrintModeVersionPath(read, 7, 2);
            Assert.Equal("Draft", path.PrintModeVersion.DisplayName);
            // Version 3 does not exist under print mode 7, so the lookup throws instead of
            // returning an empty path.
            Assert.Throws<InvalidOperationException>(() => new LantavoPrinterSpecificsMedia().CreateMediaPrintModeVersionPath(read, 7, 3));

            Assert.True(_storage.Delete(read, 1));
            Assert.Empty(_storage.FetchAllMediaForPrinter(_folder, 1));
            // Two events by now, across the store and the delete.
            Assert.Equal(2, changed);
            // A folder that is only whitespace is refused with an ArgumentException.
            Assert.Throws<ArgumentException>(() => _storage.FetchAllMediaForPrinter(" ", 1));
        }
    }
}
