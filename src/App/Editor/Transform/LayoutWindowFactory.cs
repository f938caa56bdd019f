using ni.animation;
using ni.game.based;
using ni.utils.str;
using ni.ui.alignment;
using ni.animation.mesh;
using App.Coloring;

namespace App.Editor.Transform
{
    public abstract class LayoutWindowFactory : LayoutWindow
    {
        /// <summary>
        /// Loads the layout window template, wires its checkboxes, then binds it to target.
        /// </summary>
        public static LayoutWindow Create(BaseObject target, BaseObject scanRoot)
        {
            LayoutWindow window = AnimatorRegistry.createFromJson<LayoutWindow>(Str.create("layout.window"));
            window.onObjectCreated();
	        window.bind(target, scanRoot);
	        window.layout();
	        return window;
        }
    }
}
