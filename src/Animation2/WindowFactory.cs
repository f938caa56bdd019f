/*
 * Builds a text property window from the registered "text.property.window" JSON template. It runs
 * the window's creation hook, binds it to an object and its root parent, then lays it out.
 */
using ni.utils.str;

namespace Animation2;

using ni;
using ni.ui.alignment;
using ni.ui.controls;
using ni.animation;
using ni.game.based;
using ni.game.based.text;
using App.Coloring;
using ni.game.based.ui;
using ni.utils.calc;


public abstract class WindowFactory 
{
    public static TextPropertyWindow CreatePropertyWindow(BaseObject baseObject, BaseObject rootParent)
    {
        // The window must be bound before layout() so that the layout is computed for the bound
        // text object.
        var textPropertyWindow = AnimatorRegistry.createFromJson<TextPropertyWindow>(Str.create("text.property.window"));
        textPropertyWindow.onObjectCreated();
        textPropertyWindow.BindTextObject( baseObject,  rootParent);
        textPropertyWindow.layout();
        return textPropertyWindow;
    }
}
