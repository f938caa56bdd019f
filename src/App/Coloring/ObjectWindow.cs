/*
 * Builds a draggable window for one object that shows a tree window and three property windows
 * side by side. onObjectCreated finds the content container, and SetObject must run after it,
 * because it fills that container. SetObject sets the title text and routes the title bar's
 * collider and window events to this window. It then calls createObjectPropertyWindow, which
 * creates the child windows, registers each property window with the tree window, and attaches
 * layouts that place them relative to one another. layout() keeps the window where it was on
 * screen.
 */
namespace App.Coloring;

using Animation2;
using App.Editor.Transform;
using Core;
using ni;
using ni.ui;
using ni.ui.alignment;
using ni.game.based;
using ni.game.based.text;
using ni.animation.mesh;

public class ObjectWindow : MeshAnimator
{
    /// <summary>
    /// Holds the inner content of the "content" container; every child window is added here, so
    /// SetObject fails if onObjectCreated has not run first.
    /// </summary>
    BaseObject myWindowsContainer;

    public override void onObjectCreated()
    {
        base.onObjectCreated();
        name = "ObjectWindow";
        var content = findChildByNameAndTypeDeep<LayoutContainer>("content");
        myWindowsContainer = content.getContent();
    }

    public void SetObject(BaseObject obj)
    {
        var backMeshAnimator =
            findChildByNameAndTypeDeep<MeshAnimator>("backandtext");
        backMeshAnimator.findChildByNameAndTypeDeep<TextObjectTMP>("text")
            .setText($"Объект: {obj.getName()}");
        backMeshAnimator.addCollider(this);
        backMeshAnimator.setWindowEventsHandler(this);
        createObjectPropertyWindow(obj);
    }

    public override void layout()
    {
        // base.layout() can move this window, so the position is saved and then restored and
        // applied to keep it where the user left it.
        var temp = TransformDataComponent.GetPosition();
        base.layout();
        TransformDataComponent.SetPosition(temp);
        TransformDataComponent.ApplyChanges();
    }

    void createObjectPropertyWindow(BaseObject obj)
    {
        // The root value of the tree becomes the common root parent of all three property windows,
        // so their edits and relayouts apply to the whole tree.
        var window = TreeWindowFactoryBase.SetParentWindow(obj);
        var parent = window.GetTreeControl().GetRootValue();
        var objPropertyWindow = ObjectPropertyWindowFactory.Create(obj, parent);
        var extraObjectPropertyWindow = LayoutWindowFactory.Create(obj, parent);
        var textObjectPropertyWindow = WindowFactory.CreatePropertyWindow(obj, parent);


        // Each property window is registered with the tree window separately; all three are passed
        // through the same IPropertyWindow entry point.
        window.OnItemSelected((IPropertyWindow)objPropertyWindow);
        window.OnItemSelected((IPropertyWindow)extraObjectPropertyWindow);
        window.OnItemSelected((IPropertyWindow)textObjectPropertyWindow);


        ((TreeWindowBase<BaseObject>)window).SetParentWindow(this);
        myWindowsContainer.addChild(window);
        myWindowsContainer.addChild(objPropertyWindow);
        myWindowsContainer.addChild(extraObjectPropertyWindow);
        myWindowsContainer.addChild(textObjectPropertyWindow);
        // The layouts chain the windows: the object property window sits at the container's
        // left-top, the tree window to its right, the extra window below it, and the text window
        // to the right of the tree window with a 0.2 horizontal offset.
        myWindowsContainer.addLayout(new LeftTopLayout(objPropertyWindow, myWindowsContainer, Anchor.LEFT_TOP, 0f, 0f));
        myWindowsContainer.addLayout(new RightTopLayout(window, objPropertyWindow, Anchor.LEFT_TOP, 0f, 0f));
        myWindowsContainer.addLayout(new LeftBottomLayout(extraObjectPropertyWindow, objPropertyWindow, Anchor.LEFT_TOP, 0f, 0f));
        myWindowsContainer.addLayout(new RightTopLayout(textObjectPropertyWindow, window, Anchor.LEFT_TOP, 0.2f, 0f));
    }
}
