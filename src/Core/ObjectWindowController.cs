/*
 * Opens and tracks one ObjectWindow per object from a context menu entry that is offered for
 * MeshAnimator objects in Window mode. A static map keyed by the object prevents a second window
 * for the same object. Each object's destroy handler closes its window and removes the map entry.
 * Hide closes every tracked window. Dismiss flips the active state of what the map enumerates.
 */
using ni.ui.controls;

namespace Core;

using App;
using App.Coloring;
using Collections;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.ui;
using ni.utils.str;
using UnityEngine;

public class ObjectWindowController : IContextMenuHost
{
    /// <summary>
    /// Static, so all controller instances share the same set of open windows.
    /// </summary>
    static readonly HashMap<BaseObject, ObjectWindow> map = new HashMap<BaseObject, ObjectWindow>(false, "");

    /// <summary>
    /// Keeps the object's z, takes x and y from the mouse in world space, and subtracts the
    /// parent's position to get a local position. Example: mouse at world (5,3) and parent at (1,1)
    /// gives local (4,2).
    /// </summary>
    private static void placeWindowByMousePosition(BaseObject obj, BaseObject parent)
    {
        var objectPosition = obj.transform.position;
        var mouseWorldPos = GameContext.MainCamera.ScreenToWorldPoint(WindowManager.getMousePoint());
        Vector3 newPosition = new Vector3(mouseWorldPos.x,mouseWorldPos.y, objectPosition.z);
        obj.TransformDataComponent.SetPosition(newPosition - parent.transform.position);
        obj.TransformDataComponent.ApplyChanges();
    }

    private static void createObjectWindow(BaseObject obj)
    {
        // Returns without creating anything if the object already has a window in the map.
        obj.TransformDataComponent.ApplyChanges();
        var objectWindow = map[obj];

        if (objectWindow == null)
        {
            objectWindow = AnimatorRegistry.createFromJson<ObjectWindow>(Str.create("object.window"));
            // Order matters: onObjectCreated finds the content container that SetObject fills, and
            // layout must run before placement because ObjectWindow.layout restores the earlier
            // position.
            objectWindow.onObjectCreated();
            objectWindow.SetObject(obj);
            objectWindow.enableDD(true);
            var window = GameContext.windowManager.MainMinimalAppWindow;
            objectWindow.setCalcVars(window);
            window.addChild(objectWindow);
            GameContext.windowManager.addWindow(objectWindow, WindowType.Form);
            objectWindow.layout();
            placeWindowByMousePosition(objectWindow, window);
            map.Put(obj, objectWindow);
            // When the object is destroyed, its window is closed and its entry dropped, so a new
            // window can later be opened for another object.
            obj.addDestroyHandler(() =>
            {
                objectWindow.destroy();
                map.Remove(obj);
            }, null);
        }
    }

    public void Hide()
    {
        foreach (ObjectWindow window in map)
        {
            window.destroy();
        }
        map.Clear();
    }

    public bool CanOpenFor(BaseObject obj)
    {
        return obj is MeshAnimator meshAnimator && meshAnimator.getMode() == MeshAnimator.Mode.Window;
    }

    public void Dismiss()
    {
        foreach (BaseObject object_ in map)
        {
            object_.setActive(!object_.isActive());
        }
    }
    public void update()
    {
    }

    public void Show(BaseObject baseObject, ContextMenuControl contextMenuControl)
    {
       
        // Clicking the item opens the window and then destroys the menu.
        contextMenuControl.addButtonItem("WindowMode", 4, 0.28f, _ =>
        {
            createObjectWindow(baseObject);
            contextMenuControl.destroy();
        } );
    }
}
