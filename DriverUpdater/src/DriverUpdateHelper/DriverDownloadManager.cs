/*
 * Lists the downloads still known to the Background Intelligent Transfer Service. It walks the job
 * list and keeps only jobs whose display name carries the driver-download prefix, wrapping each
 * one in a DriverDownloader.
 */
using bits;
using System;
using System.Collections.Generic;

namespace DriverUpdateHelper
{
    public class DriverDownloadManager
    {
        public static DriverDownloader[] ActiveDownloads
        {
            get
            {
                BackgroundCopyManager bcm = new BackgroundCopyManager();
                bits.IEnumBackgroundCopyJobs jobs;
                // A flag value of 0 enumerates only the current user's jobs.
                bcm.EnumJobs(0, out jobs);
                DriverDownloader[] active = null;

                LinkedList<DriverDownloader> matching = new LinkedList<DriverDownloader>();
                uint requested = 1;
                uint count = 0;
                bits.IBackgroundCopyJob job;
                // Jobs are fetched one at a time, and count reports how many came back, so a count
                // of 0 ends the walk.
                jobs.Next(requested, out job, ref count);
                if (count > 0) do
                    {
                        string displayName;
                        job.GetDisplayName(out displayName);
                        if (displayName.StartsWith("DriverDownloadJob | "))
                            matching.AddLast(new DriverDownloader(job));
                        count = 0;
                        jobs.Next(requested, out job, ref count);
                    } while (count > 0);

                // With no matching job, this is an empty array rather than null.
                active = new DriverDownloader[matching.Count];
                matching.CopyTo(active, 0);

                return active;
            }
        }
    }
}
