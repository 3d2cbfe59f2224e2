/*
 * Checks the driver download path. DriverDownloader.Create builds a download from a name, a source
 * URL and a target file, and DownloadAsync copies the source and reports whether it succeeded.
 * DriverDownloadManager.ActiveDownloads shows the pending driver jobs. Each test works in its own
 * temporary folder, which is created in the constructor and deleted with its contents in Dispose.
 * Sources are file URIs, so no network is needed.
 */
using bits;
using DriverUpdateHelper;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace DriverUpdater.Tests
{
    // The BITS stand-in's job list is process-wide, so these share the host-state collection.
    [Collection("HostData")]
    public class DownloaderTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public DownloaderTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public async Task DownloadCopiesFileAndReportsTrue()
        {
            var source = Path.Combine(folder, "pkg.zip");
            File.WriteAllText(source, "package");
            var target = Path.Combine(folder, "downloaded.zip");

            Assert.True(await DriverDownloader.Create("Net", new Uri(source).AbsoluteUri, target).DownloadAsync());
            Assert.Equal("package", File.ReadAllText(target));
        }

        [Fact]
        public async Task DownloadOfMissingUrlReportsFalse()
        {
            var missing = new Uri(Path.Combine(folder, "missing.zip")).AbsoluteUri;
            // A source that does not exist gives false rather than an exception.
            Assert.False(await DriverDownloader.Create("Net", missing, Path.Combine(folder, "x.zip")).DownloadAsync());
        }

        [Fact]
        public async Task ActiveDownloadsListsOnlyDriverDownloadJobs()
        {
            Assert.Empty(DriverDownloadManager.ActiveDownloads);
            new BackgroundCopyManager().CreateJob("Other job", BG_JOB_TYPE.BG_JOB_TYPE_DOWNLOAD, out _, out IBackgroundCopyJob other);
            var missing = new Uri(Path.Combine(folder, "missing.zip")).AbsoluteUri;
            var downloader = DriverDownloader.Create("Net", missing, Path.Combine(folder, "x.zip"));

            // The driver job is listed as soon as Create returns, before DownloadAsync runs. The
            // job made directly through BackgroundCopyManager is left out.
            Assert.Equal(new[] { "DriverDownloadJob | Net" }, DriverDownloadManager.ActiveDownloads.Select(d => d.DisplayName));

            // Cancelling the other job leaves the shared job list as it was found. Once the failed
            // download has ended, its own job is gone as well.
            other.Cancel();
            await downloader.DownloadAsync();
            Assert.Empty(DriverDownloadManager.ActiveDownloads);
        }
    }
}
