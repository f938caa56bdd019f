/*
 * Defines Job, the pooled unit that both processors schedule. A Job carries the callback, its
 * timing and repeat state, and a pointer to its latest queued operation, and it orders itself by
 * due time for the pending-jobs tree. The file also holds a shared no-op delegate and a wrapper
 * exception.
 */
using System;
using App;
using App.Processing;

namespace Collections {
    public static class EmptyDelegates {
        public static readonly ActionHandler emptyVoidDelegate = () => {};
    }

    public class JobException : Exception {
        public JobException (string message, Exception innerException) : base(message, innerException) {}
    }

    public class Job : IComparable {
        public int Id;
        private JobCallback myJob;
        /// <summary>
        /// Shared counter; each construction and each Reset takes the next value, so a recycled Job
        /// never keeps its old Id.
        /// </summary>
        private static int _lastId;
        internal string myJobName;
        internal long myRepeatIn;
        internal int myRepeatCount;
        internal long myStartTime;
        internal long myInTime;
        internal long myExecutionTime;
        internal long myRemainingTime;
        internal bool myCancelled;
        /// <summary>
        /// The last operation appended for this job; the processors act only on the node that still
        /// matches it.
        /// </summary>
        internal JobQueueNode<Job> myQueueOP;

        public Job(JobCallback job, string jobName, long repeatIn = 0, int repeatCount = 0) {
            Id = _lastId++;
            myJob = job;
            myJobName = jobName;
            myRepeatIn = repeatIn;
            myRepeatCount = repeatCount;
        }

        public void Reset(JobCallback job, string jobName, long repeatIn = 0, int repeatCount = 0) {
            Id = _lastId++;
            myJob = job;
            myJobName = jobName;
            myRepeatIn = repeatIn;
            myRepeatCount = repeatCount;
            myStartTime = 0;
            myInTime = 0;
            myExecutionTime = 0;
            myRemainingTime = 0;
            myCancelled = false;
            // Clearing it means operation nodes left over from the job's previous use no longer
            // match.
            myQueueOP = null;
        }

        public bool IsCancelled() {
            return myCancelled;
        }

        public string GetJobName() {
            return myJobName;
        }

        /// <summary>
        /// Exceptions from the callback are passed to GameContext.errorManager rather than
        /// rethrown.
        /// </summary>
        public void Execute() {
            try {
                myJob.Invoke();
            }
            catch (Exception e) {
                GameContext.errorManager.registerException(e, "");
            }
        }

        /// <summary>
        /// Ties on due time fall back to Id, so two distinct jobs never compare equal: if both are
        /// due at 500 with Ids 3 and 7, job 3 compares as -1.
        /// </summary>
        public int CompareTo(object obj) {
            if (this == obj) {
                return 0;
            }
            Job other = (Job)obj;
            int result;
            if (myExecutionTime < other.myExecutionTime) {
                result = -1;
            } else if (myExecutionTime == other.myExecutionTime) {
                result = Id.CompareTo(other.Id);
            } else {
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Returns the fraction of the delay that has elapsed: start 1000, due 1500 and now 1200
        /// give 200/500 = 0.4; a job that is cancelled, has a zero-length delay or is already due
        /// reports 1.
        /// </summary>
        public float GetProgress(long currentTime) {
            if (myCancelled || myExecutionTime <= myStartTime || myExecutionTime <= currentTime) {
                return 1f;
            }
            return UnityEngine.Mathf.Clamp(((float)(currentTime - myStartTime)) / ((float)(myExecutionTime - myStartTime)), 0f, 1f);
        }
    }
}
