using bits;
using System;
using System.Threading.Tasks;

namespace DriverUpdateHelper
{
    /// <summary>A driver package download, run as a BITS job named "DriverDownloadJob | " + driver name.</summary>
    public class DriverDownloader
    {
        private readonly IBackgroundCopyJob job;

        public DriverDownloader(IBackgroundCopyJob job)
        {
            this.job = job;
        }

        public static DriverDownloader Create(string driverName, string url, string localPath)
        {
            new BackgroundCopyManager().CreateJob("DriverDownloadJob | " + driverName, BG_JOB_TYPE.BG_JOB_TYPE_DOWNLOAD, out Guid _, out IBackgroundCopyJob job);
            job.AddFile(url, localPath);
            return new DriverDownloader(job);
        }

        public string DisplayName
        {
            get
            {
                job.GetDisplayName(out string name);
                return name;
            }
        }

        /// <summary>Starts the job and waits until it is transferred (completes it, true) or failed (cancels it, false).</summary>
        public async Task<bool> DownloadAsync()
        {
            job.Resume();
            while (true)
            {
                job.GetState(out BG_JOB_STATE state);
                if (state == BG_JOB_STATE.BG_JOB_STATE_TRANSFERRED)
                {
                    job.Complete();
                    return true;
                }
                if (state == BG_JOB_STATE.BG_JOB_STATE_ERROR)
                {
                    job.Cancel();
                    return false;
                }
                await Task.Delay(100);
            }
        }
    }
}
