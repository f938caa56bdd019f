/*
 * Runs scheduled callbacks and per-frame listeners on the thread that constructed it, driven by
 * calls to Update. Schedule and Cancel may come from any thread, since they only append operations
 * to a linked list under myQueueOperationsLock. Update applies that list to a tree of pending jobs
 * ordered by due time, runs the due jobs within a short time budget, and calls every frame
 * listener with the milliseconds since the last Update. Time comes from TimeManager as gameplay or
 * real time, and a gameplay-time processor does nothing while paused or in editor mode. The other
 * public members log when called from the wrong thread but still go ahead.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using App;
using App.Processing;
using Animation2;
using ni.utils.math;

namespace Collections
{
    public class JobProcessor
    {
        /// <summary>
        /// A deferred add or remove of a frame listener, applied in order at the next Update.
        /// </summary>
        private class FrameListenerOperation
        {
            public readonly bool myIsAdded;
            public readonly ProgressHandler myFrameListener;

            public FrameListenerOperation(bool isAdded, ProgressHandler frameListener) {
                this.myIsAdded = isAdded;
                this.myFrameListener = frameListener;
            }
        }

        /// <summary>
        /// The constructing thread; checks against it only log.
        /// </summary>
        private readonly Thread THREAD;

        private readonly ObjectRedBlackTree myJobsQueue = new ObjectRedBlackTree();
        private readonly JobsManager myJobsManager = new JobsManager();
        private readonly float FLOAT_MAX_VALUE = float.PositiveInfinity;

        /// <summary>
        /// Cached due time of the earliest job, or infinity when there is none; Update scans the
        /// tree only when this is at or before now.
        /// </summary>
        private float myAwaitingTime;

        private JobQueueNode<Job> myQueueOperations;
        private JobQueueNode<Job> myQueueOperationsTail;
        /// <summary>
        /// Spare operation nodes, used only while myQueueOperationsLock is held.
        /// </summary>
        private readonly Stack<JobQueueNode<Job>> myOperationsCache = new Stack<JobQueueNode<Job>>(100);
        private readonly List<ProgressHandler> myFrameListeners = new List<ProgressHandler>();
        private readonly List<FrameListenerOperation> myFrameListenersOperations = new List<FrameListenerOperation>();
        /// <summary>
        /// Static, so all JobProcessor instances share one timer.
        /// </summary>
        private static readonly PerfTimer myWatcher = new PerfTimer("JobProcessorWatcher");

        /// <summary>
        /// Time of the last Update that got past the pause check, in milliseconds; the next frame
        /// delta is measured from it.
        /// </summary>
        private float myLastTimeStamp;
        private readonly bool myIsGameplayTime;
        private ErrorHandler myExceptionHandler;
        private readonly SyncLock myQueueOperationsLock = new SyncLock();

        public JobProcessor(bool isGameplayTime = false, ErrorHandler exceptionHandler = null) {
            THREAD = Thread.CurrentThread;
            myIsGameplayTime = isGameplayTime;
            // Setting the timestamp here makes the first Update's delta the time since
            // construction.
            myLastTimeStamp = TimeManager.GetRealtimeSinceStartup(myIsGameplayTime) * 1000f;
            myAwaitingTime = FLOAT_MAX_VALUE;
            GameContext.GetLogger(LogLevel.core)?.Log("blue", "JobProcessor is up");
            if (exceptionHandler != null) {
                myExceptionHandler = exceptionHandler;
            } else {
                myExceptionHandler = (System.Exception error) => {
                    GameContext.GetLogger(LogLevel.core)?.Log("red", "Exception = " + error.Message + "\n");
                    GameContext.GetLogger(LogLevel.core)?.Log("red", "stackTrace = " + error.StackTrace + "\n");
                    GameContext.GetLogger(LogLevel.core)?.Log("red", "type = " + error.GetType().ToString() + "\n");
                };
            }
        }

        public int Schedule(long inTime, JobCallback job, string jobName, bool repeat = false, int repeatCount = 0, ValueCallback<int> callback = null) {
            if (string.IsNullOrEmpty(jobName)) {
                throw new ArgumentNullException("jobName", "Please, specify job name");
            }
            // A repeat interval of 0 would mark the job as one-shot, because JobsManager stores 0
            // for non-repeating jobs, so zero-delay repeats are refused.
            if (repeat && inTime == 0L) {
                throw new GameDataException("repeatable job cannot exectute each 0 milliseconds");
            }
            Job created = myJobsManager.Create(inTime, job, jobName, repeat, repeatCount);
            // Unlike AsyncProcessor, the callback gets the id before the operation is queued.
            if (callback != null) {
                callback(created.Id);
            }
            return Enqueue(inTime, created).Id;
        }

        public int ScheduleRandom(int mean, int deviation, JobCallback job, string jobName) {
            // The delay is a normal random draw, truncated to whole milliseconds by the cast.
            return Schedule((long)NIMathUtils.randomNormal(mean, deviation), job, jobName);
        }

        public void Cancel(int jobId) {
            Job job = myJobsManager.GetById(jobId);
            if (job == null) {
                return;
            }
            QueueOperation(job, true);
        }

        public void SetExceptionHandler(ErrorHandler exceptionHandler) {
            if (exceptionHandler != null) {
                myExceptionHandler = exceptionHandler;
            }
        }

        /// <summary>
        /// Pending operations can be appended from other threads, so the reset runs under the
        /// operations lock; myAwaitingTime goes back to infinity so Update skips the scan until new
        /// operations arrive.
        /// </summary>
        public void Clear() {
            try {
                myQueueOperationsLock.Enter();
                myQueueOperations = null;
                myQueueOperationsTail = null;
                myJobsQueue.Clear();
                myJobsManager.Clear();
                myAwaitingTime = FLOAT_MAX_VALUE;
            } finally {
                myQueueOperationsLock.Exit();
            }
        }

        /// <summary>
        /// Runs the callback at once on the calling thread; the job stays queued, and its due time
        /// and repeat count are untouched.
        /// </summary>
        public void RunJob(int jobId) {
            Job job = myJobsManager.GetById(jobId);
            if (job != null) {
                job.Execute();
            }
        }

        /// <summary>
        /// Counts jobs already in the tree, not operations still waiting for Update.
        /// </summary>
        public int GetPendingCount() {
            if ((object)THREAD != (object)Thread.CurrentThread) {
                GameContext.GetLogger(LogLevel.core)?.Log("red", "Wrong thread used to access method");
            }
            return myJobsQueue.Count;
        }

        /// <summary>
        /// Additions are deferred and applied at the next Update. Duplicates of a current listener
        /// or a queued addition throw; a current listener queued to be removed may be added again.
        /// </summary>
        public void AddFrameListener(ProgressHandler frameListener) {
            if ((object)THREAD != (object)Thread.CurrentThread) {
                GameContext.GetLogger(LogLevel.core)?.Log("red", "Wrong thread used to access method");
            }
            // This starting value is overridden by the last queued operation for the listener, if
            // there is one.
            bool registered = myFrameListeners.Contains(frameListener);
            bool queued = false;
            for (int i = 0; i < myFrameListenersOperations.Count; ++i) {
                FrameListenerOperation operation = myFrameListenersOperations[i];
                // Queued operations are applied in order, so the last one for the listener decides.
                if (operation.myFrameListener == frameListener) {
                    registered = queued = operation.myIsAdded;
                }
            }
            if (queued) {
                throw new GameDataException("Such listener already queued to add");
            }
            if (registered) {
                throw new GameDataException("Such listener already registered");
            }
            myFrameListenersOperations.Add(new FrameListenerOperation(true, frameListener));
        }

        public void RemoveFrameListener(ProgressHandler frameListener) {
            if ((object)THREAD != (object)Thread.CurrentThread) {
                GameContext.GetLogger(LogLevel.core)?.Log("red", "Wrong thread used to access method");
            }
            // No duplicate check is made, and List.Remove on a listener that is not present does
            // nothing.
            myFrameListenersOperations.Add(new FrameListenerOperation(false, frameListener));
        }

        public int GetFrameListenerCount() {
            if ((object)THREAD != (object)Thread.CurrentThread) {
                GameContext.GetLogger(LogLevel.core)?.Log("red", "Wrong thread used to access method");
            }
            return myFrameListeners.Count;
        }

        public List<Job> GetJobs() {
            if ((object)THREAD != (object)Thread.CurrentThread) {
                GameContext.GetLogger(LogLevel.core)?.Log("red", "Wrong thread used to access method");
            }
            // Walks the tree from MaxNode through Next, the same order in which Update runs the
            // jobs.
            var jobList = new List<Job>();
            TreeNode node = myJobsQueue.MaxNode();
            while (node != null) {
                jobList.Add((Job)node.Key);
                node = myJobsQueue.Next(node);
            }
            return jobList;
        }

        private Job Enqueue(long inTime, Job job) {
            // The delay is stored on the job and becomes a due time only when Update applies the
            // operation.
            job.myInTime = inTime;
            QueueOperation(job, false);
            return job;
        }

        private JobQueueNode<Job> CreateOperation(Job job, bool cancel, JobQueueNode<Job> next) {
            if (myOperationsCache.Count == 0) {
                return new JobQueueNode<Job>(job, cancel, next);
            }
            JobQueueNode<Job> queueOperation = myOperationsCache.Pop();
            queueOperation.myJob = job;
            queueOperation.myIsCancel = cancel;
            queueOperation.myNext = next;
            return queueOperation;
        }

        private void RecycleOperation(JobQueueNode<Job> queueOperation) {
            myOperationsCache.Push(queueOperation);
        }

        private void QueueOperation(Job job, bool cancel) {
            try {
                myQueueOperationsLock.Enter();
                JobQueueNode<Job> queueOperation = CreateOperation(job, cancel, null);
                if (myQueueOperations == null) {
                    myQueueOperations = queueOperation;
                }
                else {
                    myQueueOperationsTail.myNext = queueOperation;
                }
                myQueueOperationsTail = queueOperation;
                job.myQueueOP = myQueueOperationsTail;
                // The flag is set now rather than when Update applies the cancel, so a job
                // cancelled by another job's callback in the same Update is removed from the tree
                // without running.
                if (cancel) {
                    job.myCancelled = true;
                }
            } finally {
                myQueueOperationsLock.Exit();
            }
        }

        public void Update() {
            if ((object)THREAD != (object)Thread.CurrentThread) {
                GameContext.GetLogger(LogLevel.core)?.Log("red", "Wrong thread used to access method");
            }
            if (myIsGameplayTime) {
                if (TimeManager.IsPaused || GameContext.EditorMode) {
                    return;
                }
            }
            // Milliseconds since startup, from gameplay or real time depending on
            // myIsGameplayTime.
            long now = (long)(TimeManager.GetRealtimeSinceStartup(myIsGameplayTime) * 1000f);
            bool operationsApplied = false;
            try {
                myQueueOperationsLock.Enter();
                if (myQueueOperations != null) {
                    for (JobQueueNode<Job> begin = myQueueOperations; begin != null; begin = begin.myNext) {
                        Job job = begin.myJob;
                        // Only the job's latest operation takes effect; a Schedule followed by a
                        // Cancel leaves the schedule node stale, and the cancel removes and
                        // releases the job.
                        if (begin == job.myQueueOP) {
                            if (begin.myIsCancel) {
                                myJobsQueue.Remove(job);
                                myJobsManager.Release(job);
                            }
                            else {
                                job.myStartTime = now;
                                // For example, now 8000 and myInTime 300 give a due time of 8300.
                                job.myExecutionTime = now + job.myInTime;
                                myJobsQueue.Insert(job);
                            }
                        }
                        // The loop increment reads myNext after the node is pushed to the cache,
                        // and nothing can pop the cache in between, since popping needs the lock
                        // held here.
                        RecycleOperation(begin);
                    }
                    myQueueOperations = null;
                    operationsApplied = true;
                }
            } finally {
                myQueueOperationsLock.Exit();
            }
            if (operationsApplied) {
                // Recomputed only after operations were applied; otherwise the tree changes only
                // in the run loop below, which keeps myAwaitingTime current itself.
                if (myJobsQueue.Count == 0) {
                    myAwaitingTime = FLOAT_MAX_VALUE;
                }
                else {
                    TreeNode node = myJobsQueue.MaxNode();
                    myAwaitingTime = ((Job)node.Key).myExecutionTime;
                }
            }
            if (myAwaitingTime <= now) {
                // Resetting first means a tree emptied by this scan leaves the processor idle
                // until new operations arrive; the loop overwrites the value when it stops early.
                myAwaitingTime = FLOAT_MAX_VALUE;
                TreeNode node = myJobsQueue.MaxNode();
                myWatcher.Start();
                while (node != null) {
                    var job = (Job)node.Key;
                    // Jobs keep running while they are due and the shared timer reads under 0.01
                    // in PerfTimer's units; the first job that fails either test sets
                    // myAwaitingTime to its due time, so a due job left over runs at the next
                    // Update.
                    if (job.myExecutionTime <= now && myWatcher.Stop() < 0.01f) {
                        // A job that pauses gameplay time stops the scan, and the remaining due
                        // jobs wait for an unpaused Update.
                        if (myIsGameplayTime && TimeManager.IsPaused) {
                            myAwaitingTime = job.myExecutionTime;
                            break;
                        }
                        bool canRemove = true;
                        myJobsQueue.RemoveNode(node);
                        // A cancelled job is removed and released without running.
                        if (!job.myCancelled) {
                            // Repeats are queued before the callback runs, as an operation applied
                            // at the next Update and timed from that Update's clock; myRepeatCount
                            // 0 repeats forever, and otherwise it counts runs left, so 2 gives two
                            // runs.
                            if (job.myRepeatIn != 0) {
                                if (job.myRepeatCount == 0) {
                                    Enqueue(job.myRepeatIn, job);
                                    canRemove = false;
                                } else {
                                    job.myRepeatCount--;
                                    if (job.myRepeatCount > 0) {
                                        Enqueue(job.myRepeatIn, job);
                                        canRemove = false;
                                    }
                                }
                            }
                            try {
                                job.Execute();
                            } catch(JobException e) {
                                GameContext.GetLogger(null)?.Log(e.Message);
                                myExceptionHandler(e.InnerException);
                                GameContext.errorManager.registerException(e.InnerException, "");
                            } catch(System.Exception e) {
                                myExceptionHandler(e);
                            }
                        }
                        // Released only after the callback, so the pooled Job is not reused while
                        // it runs.
                        if (canRemove) {
                            myJobsManager.Release(job);
                        }
                    }
                    else {
                        myAwaitingTime = job.myExecutionTime;
                        break;
                    }
                    // Re-read after each removal, because the first job in the tree has changed.
                    node = myJobsQueue.MaxNode();
                }
            }
            // Milliseconds since the last unpaused Update: 1016 minus 1000 gives 16.
            float deltaTime = now - myLastTimeStamp;

            // Operations apply in queue order, so an add followed by a remove in one frame leaves
            // the listener out.
            for (int i = 0; i < myFrameListenersOperations.Count; ++i) {
                var item = myFrameListenersOperations[i];
                if (item.myIsAdded) {
                    myFrameListeners.Add(item.myFrameListener);
                }
                else {
                    myFrameListeners.Remove(item.myFrameListener);
                }
            }
            myFrameListenersOperations.Clear();
            // The count is taken before the calls; listeners added or removed inside callbacks
            // only queue operations for the next Update.
            int count = myFrameListeners.Count;
            for (int j = 0; j < count; j++) {
                myFrameListeners[j](deltaTime);
            }
            myLastTimeStamp = now;
        }

        public long GetLastTimeStamp() {
            // For example, a stored 1234.5678 ms times 1000 is 1234567.8, which Convert.ToInt64
            // rounds to 1234568, and integer division by 1000 gives 1234.
            return System.Convert.ToInt64(myLastTimeStamp * 1000) / 1000;
        }
    }
}
