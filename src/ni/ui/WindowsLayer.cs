/*
 * Keeps one ordered stack of windows for the window manager, with the first added at the bottom
 * and the last at the top. Adding or removing a window recomputes every window's z from the
 * layer's base offset, so later windows are stepped away from earlier ones. A layer can be modal,
 * and then it blocks events for objects outside it while any of its windows is active. A layer can
 * also be stoppable, so it can pause and resume its windows as a group. Removals also notify the
 * manager's internal functions and its afterRemoveWindow hook, in that order.
 */
using UnityEngine;
using App;
using Events;
using ni.game.based;

namespace ni.ui
{
    public class WindowsLayer
    {
        /// <summary>
        /// Index order is stacking order; the last item counts as the top.
        /// </summary>
        private readonly PooledList<BaseObject> myWindows = new PooledList<BaseObject>(4, false, "");
        private readonly WindowManager.InternalFunctions myWindowInternalManager;
        private readonly WindowManager myWindowManager;
        private readonly float myZOffset;
        private readonly bool myIsModal;
        private readonly bool myStoppable;

        public WindowsLayer(WindowManager.InternalFunctions internalWindowManager, float zOffset, bool isModal = false, bool stoppable = false)
        {
            myWindowInternalManager = internalWindowManager;
            myWindowManager = internalWindowManager.getWindowManager();
            myStoppable = stoppable;
            myZOffset = zOffset;
            myIsModal = isModal;
        }

        public bool isModal()
        {
            return myIsModal;
        }

        public void addWindow(BaseObject window)
        {
            // Duplicates are refused with a warning, so each window appears at most once in the
            // list.
            if (myWindows.Contains(window))
            {
                GameContext.GetWarningLogger(LogLevel.window)?.Log("red", "Window already in WindowManager: " + window.name);
                return;
            }

            GameContext.GetLogger(LogLevel.window)?.Log("blue", "addWindow: " + window.name);
            myWindows.Add(window);
            // Gives the window a reference back to this layer before z values are recomputed.
            window._setWindowLayer(this);
            updateZOffsets();
        }

        public void removeWindow(BaseObject window)
        {
            if (myWindows.Remove(window))
            {
                GameContext.GetLogger(LogLevel.window)?.Log("blue", "removeWindow: " + window.name);
                updateZOffsets();
                // Runs only when the window was present; the manager is told after the list and z
                // values are updated.
                myWindowInternalManager.removeWindow(window);
                myWindowManager.afterRemoveWindow();
            }
        }

        public BaseObject getWindowOnTop()
        {
            // Scans from the top and returns the first window that is active in the hierarchy;
            // null entries and inactive ones are skipped.
            for (int i = myWindows.GetCount() - 1; i >= 0; --i)
            {
                BaseObject window = myWindows.GetItem(i);
                if (window != null && window.isActiveDeeply())
                {
                    return window;
                }
            }

            return null;
        }

        public void updateZOffsets()
        {
            for (int i = 0; i < myWindows.GetCount(); ++i)
            {
                BaseObject window = myWindows.GetItem(i);
                if (window != null)
                {
                    // Each later window's z is 2 lower: with an offset of -10, three windows get
                    // -10, -12 and -14. The data component is synced to the same value.
                    window.transform.setTransformZ(myZOffset - i * 2);
                    window.TransformDataComponent.SetZ(window.transform.localPosition.z);
                }
            }
        }

        public bool isWindowAccessibleForEvents(BaseObject obj, out bool bFound)
        {
            bFound = false;
            int count = 0;
            // Counts the active windows above obj until obj is found; when obj is found it is
            // accessible regardless of that count.
            for (int i = myWindows.GetCount() - 1; i >= 0; --i)
            {
                BaseObject window = myWindows.GetItem(i);
                if (window == obj)
                {
                    bFound = true;
                    return true;
                }
                else if (window != null && window.isActiveDeeply())
                {
                    count++;
                }
            }

            // obj is not in this layer: a non-modal layer never blocks it, and a modal one blocks
            // it while any of its windows is active.
            return !myIsModal || count == 0;
        }

        public void removeAllWindows()
        {
            while (myWindows.GetCount() > 0)
            {
                int i = myWindows.GetCount() - 1;
                BaseObject windowToRemove = myWindows.GetItem(i);
                // Removed from the end before it is destroyed, so a destroy that throws cannot
                // make the loop repeat.
                myWindows.RemoveAt(i);
                if (!WindowManager.isParked(windowToRemove))
                {
                    try
                    {
                        // Parked windows are only taken off the list, not destroyed; errors are
                        // registered and the loop goes on.
                        windowToRemove.destroy();
                    } catch(System.Exception e)
                    {
                        GameContext.errorManager.registerException(e);
                    }
                }
            }

            myWindows.Clear();
        }

        public void removeWindowsByName(string name)
        {
            // Iterates backward so removals do not shift entries that have yet to be visited;
            // every window with the matching name is destroyed.
            for (var i = myWindows.GetCount() - 1; i >= 0; --i)
            {
                var window = myWindows.GetItem(i);
                if (window != null && window.name == name)
                {
                    myWindows.Remove(window);
                    try
                    {
                        window.destroy();
                    }
                    catch (System.Exception e)
                    {
                        GameContext.errorManager.registerException(e);
                    }
                }
            }
        }

        public void stopUpdatingWindows()
        {
            // Non-stoppable layers ignore both stop and start.
            if (!myStoppable)
            {
                return;
            }
            for (int i = myWindows.GetCount() - 1; i >= 0; --i)
            {
                BaseObject window = myWindows.GetItem(i);
                if (window != null)
                {
                    window.setActive(false);
                }
            }
        }

        public void startUpdatingWindows()
        {
            if (!myStoppable)
            {
                return;
            }
            for (int i = myWindows.GetCount() - 1; i >= 0; --i)
            {
                BaseObject window = myWindows.GetItem(i);
                if (window != null)
                {
                    window.setActive(true);
                }
            }
        }

        /// <summary>
        /// Activates only the topmost window that is not null and returns true; returns false when
        /// there is none.
        /// </summary>
        public bool resetUpdatingWindowsAfterSystemRemoved()
        {
            for (int i = myWindows.GetCount() - 1; i >= 0; --i)
            {
                BaseObject window = myWindows.GetItem(i);
                if (window != null)
                {
                    window.setActive(true);
                    return true;
                }
            }
            return false;
        }

        public IIndexedCollection<BaseObject> getWindows()
        {
            return myWindows;
        }
    }
}
