/*
 * Runs a delegate on processorB only after a zero-delay hop through processorA: the job scheduled
 * on A schedules the real call on B.
 */
using Collections;

namespace App.Processing
{
    public static class JobMarshal
    {
        public static void PostVoidJob(AsyncProcessor processorA, JobProcessor processorB, ActionHandler voidDelegate)
        {
            processorA.Schedule(0L, delegate
            {
                processorB.Schedule(0L, delegate
                {
                    voidDelegate();
                }, "marshalB", false, 0, null);
            }, "marshalA", false, 0, null);
        }
    }
}
