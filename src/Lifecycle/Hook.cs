using System.Collections.Generic;
using ni.events;
using ni.utils.str;

namespace Lifecycle;

/// <summary>
/// A list of handlers to run together later (on destroy, for DestroyableHook), in the order they
/// were added. A handler can be given a key, to be taken back out by that key.
/// </summary>
public class Hook
{
    private readonly List<HookHandler> myHandlers = new List<HookHandler>();
    private readonly List<Str> myKeys = new List<Str>();

    public void addHandler(HookHandler handler, Str key = null)
    {
        myHandlers.Add(handler);
        myKeys.Add(key);
    }

    /// <summary>
    /// Removes the first registration of the handler; one not registered is ignored.
    /// </summary>
    public void removeHandler(HookHandler handler)
    {
        int index = myHandlers.IndexOf(handler);
        if (index >= 0)
        {
            myHandlers.RemoveAt(index);
            myKeys.RemoveAt(index);
        }
    }

    /// <summary>
    /// Takes out the handler added with the key and returns it, or null when there is none.
    /// </summary>
    public HookHandler getHandlerAndRemove(Str key)
    {
        int index = myKeys.IndexOf(key);
        if (index < 0)
        {
            return null;
        }
        HookHandler handler = myHandlers[index];
        myHandlers.RemoveAt(index);
        myKeys.RemoveAt(index);
        return handler;
    }

    /// <summary>
    /// Runs every handler once, in the order they were added, and empties the list. A handler
    /// added while they run is not run in this pass.
    /// </summary>
    protected void processHandlers()
    {
        HookHandler[] handlers = myHandlers.ToArray();
        myHandlers.Clear();
        myKeys.Clear();
        for (int i = 0; i < handlers.Length; i++)
        {
            handlers[i]();
        }
    }
}
