/*
 * Singly linked node for a job queue, holding the job, a cancel flag and the next node.
 */
namespace App.Processing
{
    internal class JobQueueNode<T>
    {
        public T myJob;
        public bool myIsCancel;
        public JobQueueNode<T> myNext;

        public JobQueueNode(T myJob, bool myIsCancel, JobQueueNode<T> myNext)
        {
            this.myJob = myJob;
            this.myIsCancel = myIsCancel;
            this.myNext = myNext;
        }
    }
}
