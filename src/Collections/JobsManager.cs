/*
 * Keeps a registry from Id to live Job, plus a pool of released Job objects that Create reuses.
 * Each method holds myLock for its whole body.
 */
using System.Collections.Generic;
using Events;

namespace Collections
{
    public class JobsManager
    {
        private readonly SyncLock myLock = new SyncLock();
        private readonly HashMap<int, Job> myJobs = new HashMap<int, Job>(false, "");
        private readonly PooledList<Job> myJobsCache = new PooledList<Job>(100, false, "");
        /// <summary>
        /// Number of Job objects constructed, not of live jobs; it is never decremented.
        /// </summary>
        private int count = 0;

        public Job Create(long inTime, JobCallback job, string jobName, bool repeat = false, int repeatCount = 0) {
            try {
                myLock.Enter();
                Job created;
                int cachedJobsNumber = myJobsCache.GetCount();
                if (cachedJobsNumber == 0) {
                    // The repeat interval is the first delay when repeat is set and 0 otherwise,
                    // which the processors read as one-shot.
                    created = new Job(job, jobName, repeat ? inTime : 0L, repeatCount);
                    ++count;
                } else {
                    // Takes the most recently pooled Job; Reset gives it a fresh Id.
                    created = myJobsCache.removeAt(cachedJobsNumber - 1);
                    created.Reset(job, jobName, repeat ? inTime : 0L, repeatCount);
                }
                myJobs.Put(created.Id, created);
                return created;
            } finally {
                myLock.Exit();
            }
        }

        public void Release(Job job) {
            try {
                myLock.Enter();
                // A job not in the registry, such as one already released, is ignored, so a second
                // Release does not pool it twice.
                if (myJobs.ContainsKey(job.Id)) {
                    myJobs.Remove(job.Id);
                    myJobsCache.add(job);
                }
            } finally {
                myLock.Exit();
            }
        }

        public Job GetById(int jobId) {
            try {
                myLock.Enter();
                return myJobs[jobId];
            } finally {
                myLock.Exit();
            }
        }

        public void Clear() {
            try {
                myLock.Enter();
                for (int i = 0; i < myJobs.Count; ++i) {
                    if (myJobs[i] != null) {
                        myJobsCache.add(myJobs[i]);
                    }
                }
                myJobs.Clear();
            } finally {
                myLock.Exit();
            }
        }
    }
}
