/*
 * Runs a one-shot destroy: the first destroy call marks the object dead, runs the base handlers
 * through processHandlers, then the optional destroy handler; later calls do nothing.
 */
namespace Lifecycle;

using Collections;
using ni.events;
using ni.utils;

public class DestroyableHook : Hook, IAliveObject
{
    readonly HookHandler myDestroyHandler;
    bool myIsAlive = true;

    public DestroyableHook(HookHandler destroyHandler = null)
    {
        myDestroyHandler = destroyHandler;
    }

    public bool isAlive()
    {
        return myIsAlive;
    }

    public void destroy()
    {
        if (myIsAlive)
        {
            // Cleared before handlers run, so a handler that checks isAlive or calls destroy again
            // sees the hook as dead.
            myIsAlive = false;
            processHandlers();

            if (myDestroyHandler != null)
            {
                myDestroyHandler.Invoke();
            }
        }
    }
}
