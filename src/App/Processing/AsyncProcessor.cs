/*
 * Runs scheduled callbacks on one dedicated background thread, with time in milliseconds from
 * DateTime.Now. Callers on any thread append schedule or cancel operations to a linked list under
 * the operations lock, then pulse the jobs-queue lock. The loop thread applies that list to a tree
 * of pending jobs ordered by due time, pops and runs the jobs that are due, and then sleeps on the
 * jobs-queue lock until the earliest due time or the next pulse. Job objects come from a
 * JobsManager pool and go back to it, and operation nodes are recycled through a stack. Nothing
 * runs until Start is called.
 */
using System;
using System.Threading;
using Collections;

namespace App.Processing
{
    public class AsyncProcessor
    {
        /// <summary>
        /// Marked as background, so it does not keep the process alive.
        /// </summary>
        private readonly Thread myProcessorThread;

        /// <summary>
        /// Head of the pending operations list, guarded by myQueueOperationsLock; the tail below
        /// makes each append constant time and is only meaningful while the head is non-null.
        /// </summary>
        private JobQueueNode<Job> myQueueOperations;
        private JobQueueNode<Job> myQueueOperationsTail;
        private ErrorHandler myExceptionHandler;
        /// <summary>
        /// Pending jobs ordered by Job.CompareTo (due time, then Id), guarded by myJobsQueueLock,
        /// which is also the monitor the loop waits on.
        /// </summary>
        private readonly ObjectRedBlackTree myJobsQueue = new ObjectRedBlackTree();
        private readonly JobsManager myJobsManager = new JobsManager();
        private readonly SyncLock myJobsQueueLock = new SyncLock();
        /// <summary>
        /// Spare operation nodes; they are pushed and popped only while myQueueOperationsLock is
        /// held.
        /// </summary>
        private readonly System.Collections.Generic.Stack<JobQueueNode<Job>> myOperationsCache = new System.Collections.Generic.Stack<JobQueueNode<Job>>(100);
        private readonly SyncLock myQueueOperationsLock = new SyncLock();

        /// <summary>
        /// Volatile so the loop thread sees a Stop made from another thread; it is read only at the
        /// top of each loop pass.
        /// </summary>
        private volatile bool myIsStopped;

        /// <summary>
        /// Set by PopDueJob for a job that will not run again. Only the loop thread uses it.
        /// </summary>
        private Job myJobToRelease;

        public AsyncProcessor(ErrorHandler exceptionHandler = null) {
            myProcessorThread = new Thread(Loop);
            myProcessorThread.IsBackground = true;
            GameContext.GetLogger(LogLevel.core)?.Log("blue", "AsyncProcessor is up");
            if (exceptionHandler != null) {
                myExceptionHandler = exceptionHandler;
            } else {
                // Without a handler, exceptions are logged as message, stack trace and type
                // through GameContext's logger.
                myExceptionHandler = (System.Exception error) => {
                    GameContext.GetLogger(null)?.Log("red", "Exception = " + error.Message + "\n");
                    GameContext.GetLogger(null)?.Log("red", "stackTrace = " + error.StackTrace + "\n");
                    GameContext.GetLogger(null)?.Log("red", "type = " + error.GetType().ToString() + "\n");
                };
            }
        }

        public void Start() {
            // Operations queued before this call stay in the list and are applied on the loop's
            // first pass.
            myProcessorThread.Start();
        }

        public void Stop() {
            // The loop exits at its next check, and if it is blocked in the untimed Wait with an
            // empty queue, that check comes only after the next pulse from QueueOperation.
            myIsStopped = true;
        }

        /// <summary>
        /// inTime is a delay in milliseconds, counted from when the loop applies the operation, not
        /// from this call. The callback receives the id after the job is queued, so it may cancel
        /// it at once.
        /// </summary>
        public int Schedule(long inTime, JobCallback job, string jobName, bool repeat = false, int repeatCount = 0, ValueCallback<int> callback = null) {
            if (string.IsNullOrEmpty(jobName)) {
                throw new System.ArgumentNullException("jobName", "Please, specify job name");
            }

            // With repeat set, the first delay also becomes the repeat interval, and an interval
            // of 0 marks a one-shot job, so repeat with inTime 0 runs once.
            Job newJob = myJobsManager.Create(inTime, job, jobName, repeat, repeatCount);
            int id = Enqueue(inTime, newJob);
            if (callback != null) {
                callback.Invoke(id);
            }
            return id;
        }

        public void Cancel(int jobId) {
            Job job = myJobsManager.GetById(jobId);
            if (job == null) {
                return;
            }
            // The cancel becomes the job's latest operation, so an earlier schedule for it that is
            // still in the list is skipped when the loop applies the list.
            QueueOperation(job, true);
        }

        public void SetExceptionHandler(ErrorHandler exceptionHandler) {
            if (exceptionHandler != null) {
                myExceptionHandler = exceptionHandler;
            }
        }

        /// <summary>
        /// Pending operations are dropped, not recycled, and the two locks are taken one after the
        /// other, never nested; a job already running on the loop thread keeps running.
        /// </summary>
        public void Clear() {
            try {
                myQueueOperationsLock.Enter();
                myQueueOperations = null;
                myQueueOperationsTail = null;
            } finally {
                myQueueOperationsLock.Exit();
            }

            try {
                myJobsQueueLock.Enter();
                myJobsQueue.Clear();
                myJobsManager.Clear();
            } finally {
                myJobsQueueLock.Exit();
            }
        }

        /// <summary>
        /// Counts only jobs already in the tree; operations the loop has not yet applied are not
        /// included.
        /// </summary>
        public int GetPendingCount() {
            try {
                myJobsQueueLock.Enter();
                return myJobsQueue.Count;
            } finally {
                myJobsQueueLock.Exit();
            }
        }

        private int Enqueue(long inTime, Job job) {
            // The delay is stored on the job and becomes an absolute due time only when the loop
            // applies the operation.
            job.myInTime = inTime;
            QueueOperation(job, false);
            return job.Id;
        }

        /// <summary>
        /// Appending and pulsing use separate, unnested lock holds; PulseAll needs the jobs-queue
        /// lock held, as Monitor requires, and it wakes the loop from either Wait or WaitFor.
        /// </summary>
        private void QueueOperation(Job job, bool cancel) {
            try {
                myQueueOperationsLock.Enter();
                AppendOperation(job, cancel);
            } finally {
                myQueueOperationsLock.Exit();
            }

            try {
                myJobsQueueLock.Enter();
                myJobsQueueLock.PulseAll();
            } finally {
                myJobsQueueLock.Exit();
            }
        }

        private JobQueueNode<Job> CreateOperation(Job job, bool cancel, JobQueueNode<Job> next) {
            // Callers hold the operations lock, which also guards this cache.
            if (myOperationsCache.Count == 0) {
                return new JobQueueNode<Job>(job, cancel, next);
            }
            JobQueueNode<Job> queueOperation = myOperationsCache.Pop();
            queueOperation.myJob = job;
            queueOperation.myIsCancel = cancel;
            queueOperation.myNext = next;
            return queueOperation;
        }

        /// <summary>
        /// The apply loop still reads the node's myNext after this push, and no one can pop the
        /// node before then because popping also needs the operations lock.
        /// </summary>
        private void RecycleOperation(JobQueueNode<Job> queueOperation) {
            myOperationsCache.Push(queueOperation);
        }

        public Thread GetThread() {
            return myProcessorThread;
        }

        /// <summary>
        /// Looks at the job MaxNode returns, which the code treats as the first due, and removes
        /// and returns it only if its due time is at or before currentTime; otherwise returns null,
        /// and the loop stops popping for this pass.
        /// </summary>
        private Job PopDueJob(long currentTime) {
            try {
                myJobsQueueLock.Enter();
                TreeNode node = myJobsQueue.MaxNode();
                if (node != null) {
                    var job = (Job)node.Key;
                    if (job.myExecutionTime <= currentTime) {
                        bool canRemove = true;
                        myJobsQueue.RemoveNode(node);
                        // A myRepeatCount of 0 repeats forever; otherwise it counts runs left:
                        // with 3, the first two runs leave 2 and 1 and are requeued, the third
                        // leaves 0 and is released, so the job runs three times.
                        if (job.myRepeatIn != 0) {
                            if (job.myRepeatCount == 0) {
                                RequeueUnlessCancelled(job);
                                canRemove = false;
                            } else {
                                job.myRepeatCount--;
                                if (job.myRepeatCount > 0) {
                                    RequeueUnlessCancelled(job);
                                    canRemove = false;
                                }
                            }
                        }
                        if (canRemove) {
                            // Released by the loop after Execute returns, so the Job is not reset
                            // and reused by a new Schedule while it is still running.
                            myJobToRelease = job;
                        }
                        return job;
                    }
                }
            } finally {
                myJobsQueueLock.Exit();
            }
            return null;
        }

        /// <summary>
        /// Queues the next run of a repeating job unless a cancel is already its latest operation.
        /// Checks and appends under one hold of the operations lock. Called on the loop thread,
        /// which applies the list itself, so no pulse is needed.
        /// </summary>
        private void RequeueUnlessCancelled(Job job) {
            try {
                myQueueOperationsLock.Enter();
                JobQueueNode<Job> latest = job.myQueueOP;
                // The myJob check matters because myQueueOP can still point at a node that was
                // recycled and reused for another job.
                if (latest != null && latest.myIsCancel && latest.myJob == job) {
                    return;
                }
                // The next run is timed from the clock reading of the pass that applies this
                // operation, which is the current pass, since operations are applied after due
                // jobs run.
                job.myInTime = job.myRepeatIn;
                AppendOperation(job, false);
            } finally {
                myQueueOperationsLock.Exit();
            }
        }

        /// <summary>
        /// The append itself, for callers that hold the operations lock.
        /// </summary>
        private void AppendOperation(Job job, bool cancel) {
            // Recording the node as the job's latest operation is what lets the apply loop ignore
            // older nodes for the same job.
            JobQueueNode<Job> queueOperation = CreateOperation(job, cancel, null);
            if (myQueueOperations == null) {
                myQueueOperations = queueOperation;
            }
            else {
                myQueueOperationsTail.myNext = queueOperation;
            }
            myQueueOperationsTail = queueOperation;
            job.myQueueOP = myQueueOperationsTail;
        }

#region ProcessingJobs
        private void Loop() {
            while (myProcessorThread.IsAlive && !myIsStopped) {
                // Ticks are 100 ns units, so dividing by 10000 gives milliseconds; each pass reads
                // the clock once and uses it for popping, applying and waiting.
                long currentTime = System.DateTime.Now.Ticks / 10000L;
                while (true) {
                    Job job = PopDueJob(currentTime);
                    if (job == null) {
                        break;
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
                    if (job == myJobToRelease) {
                        myJobToRelease = null;
                        myJobsManager.Release(job);
                    }
                }
                try {
                    myQueueOperationsLock.Enter();
                    if (myQueueOperations != null) {
                        JobQueueNode<Job> begin = myQueueOperations;
                        while(begin != null) {
                            Job job = begin.myJob;
                            // Only the job's latest operation takes effect; for example, a
                            // Schedule followed by a Cancel before this point leaves two nodes,
                            // the schedule node is no longer myQueueOP and is skipped, and the
                            // cancel removes the job (not yet in the tree) and releases it.
                            if (begin == job.myQueueOP) {
                                if (begin.myIsCancel) {
                                    try {
                                        myJobsQueueLock.Enter();
                                        myJobsQueue.Remove(job);
                                    } finally {
                                        myJobsQueueLock.Exit();
                                    }

                                    myJobsManager.Release(job);
                                }
                                else {
                                    job.myStartTime = currentTime;
                                    // For example, currentTime 5000 and myInTime 250 give a due
                                    // time of 5250.
                                    job.myExecutionTime = currentTime + job.myInTime;
                                    try {
                                        myJobsQueueLock.Enter();
                                        myJobsQueue.Insert(job);
                                    } finally {
                                        myJobsQueueLock.Exit();
                                    }
                                }
                            }
                            // myNext is read after the node is pushed to the cache, and no one can
                            // pop it in between because popping needs the lock this loop holds.
                            RecycleOperation(begin);
                            begin = begin.myNext;
                        }
                        // Only the head is cleared; AppendOperation starts a fresh list from the
                        // head when it is null, so the stale tail is never followed.
                        myQueueOperations = null;
                    }
                } finally {
                    myQueueOperationsLock.Exit();
                }

                try {
                    myJobsQueueLock.Enter();
                    if (myJobsQueue.Count == 0) {
                        // Waits with no timeout until QueueOperation pulses, unless an operation is
                        // already pending. The continue then re-reads the clock.
                        if (myQueueOperations == null) {
                            myJobsQueueLock.Wait();
                        }
                        continue;
                    }
                    // Wait time is the earliest due time minus this pass's clock reading: 5250
                    // minus 5000 gives a 250 ms WaitFor, which a pulse can cut short; 0 or less
                    // skips the wait and the next pass starts at once.
                    int currentWaitStep = (int)(((Job)myJobsQueue.MaxNode().Key).myExecutionTime - currentTime);
                    if (currentWaitStep > 0) {
                        myJobsQueueLock.WaitFor(currentWaitStep);
                    }
                } finally {
                    myJobsQueueLock.Exit();
                }
            }
        }
#endregion ProcessingJobs
    }
}
