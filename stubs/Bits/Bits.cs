// Stand-in for Windows BITS (Background Intelligent Transfer Service, namespace "bits" as its COM interop names it):
// keeps the jobs of the process with their display names and copies each job's files from their URL
// (file: or a loopback http:) to the local path on a worker thread.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace bits
{
    public enum BG_JOB_TYPE
    {
        BG_JOB_TYPE_DOWNLOAD = 0
    }

    public enum BG_JOB_STATE
    {
        BG_JOB_STATE_TRANSFERRING = 2,
        BG_JOB_STATE_SUSPENDED = 3,
        BG_JOB_STATE_ERROR = 4,
        BG_JOB_STATE_TRANSFERRED = 6
    }

    public interface IBackgroundCopyJob
    {
        void AddFile(string RemoteUrl, string LocalName);
        void Resume();
        void Complete();
        void Cancel();
        void GetState(out BG_JOB_STATE pVal);
        void GetDisplayName(out string pVal);
    }

    public interface IEnumBackgroundCopyJobs
    {
        void Next(uint celt, out IBackgroundCopyJob rgelt, ref uint pceltFetched);
    }

    public class BackgroundCopyManager
    {
        private static readonly List<IBackgroundCopyJob> jobs = new List<IBackgroundCopyJob>();

        public void CreateJob(string DisplayName, BG_JOB_TYPE Type, out Guid pJobId, out IBackgroundCopyJob ppJob)
        {
            pJobId = Guid.NewGuid();
            ppJob = new Job(DisplayName);
            lock (jobs) jobs.Add(ppJob);
        }

        /// <summary>
        /// dwFlags is ignored, and only this process's jobs are listed, whereas BITS keeps jobs
        /// across processes.
        /// </summary>
        public void EnumJobs(uint dwFlags, out IEnumBackgroundCopyJobs ppenum)
        {
            lock (jobs) ppenum = new JobEnumerator(jobs.ToArray());
        }

        private static void Remove(IBackgroundCopyJob job)
        {
            lock (jobs) jobs.Remove(job);
        }

        private class JobEnumerator : IEnumBackgroundCopyJobs
        {
            private readonly IBackgroundCopyJob[] list;
            private int next;

            public JobEnumerator(IBackgroundCopyJob[] list) { this.list = list; }

            public void Next(uint celt, out IBackgroundCopyJob rgelt, ref uint pceltFetched)
            {
                rgelt = next < list.Length ? list[next++] : null;
                pceltFetched = rgelt == null ? 0u : 1u;
            }
        }

        private class Job : IBackgroundCopyJob
        {
            private readonly string displayName;
            private readonly List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();
            private volatile BG_JOB_STATE state = BG_JOB_STATE.BG_JOB_STATE_SUSPENDED;

            public Job(string displayName) { this.displayName = displayName; }

            public void AddFile(string RemoteUrl, string LocalName) => files.Add(new KeyValuePair<string, string>(RemoteUrl, LocalName));

            public void Resume()
            {
                state = BG_JOB_STATE.BG_JOB_STATE_TRANSFERRING;
                new Thread(() =>
                {
                    try
                    {
                        using (var client = new WebClient())
                            foreach (var file in files)
                                client.DownloadFile(file.Key, file.Value);
                        state = BG_JOB_STATE.BG_JOB_STATE_TRANSFERRED;
                    }
                    catch (Exception)
                    {
                        state = BG_JOB_STATE.BG_JOB_STATE_ERROR;
                    }
                }) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Only removes the job from the list. The files already sit at their local names,
            /// whereas BITS keeps them as temporary files until Complete.
            /// </summary>
            public void Complete() => Remove(this);

            /// <summary>
            /// Only removes the job from the list. A running download thread goes on, whereas BITS
            /// stops the transfer and deletes the temporary files.
            /// </summary>
            public void Cancel() => Remove(this);

            public void GetState(out BG_JOB_STATE pVal) => pVal = state;

            public void GetDisplayName(out string pVal) => pVal = displayName;
        }
    }
}
