/*
 * Creates a ButtonControl from a registered JSON template through AnimatorRegistry and attaches a
 * single listener to it before returning it.
 */
using ni.animation.mesh;
using ni.animation;
using ni.game.based;
using ni.game.logic;
using ni.game.units;
using ni.serialization;
using ni.utils.math;
using ni.utils.str;

namespace ni.ui.controls
{
    public abstract class IconAndBackButtonClass : ButtonControl
    {
        public static ButtonControl build()
        {
            ButtonControl ctrl = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("iconandback"));
            ctrl.addListener(c =>
            {
                UnityEngine.Debug.LogError(123);

            });
            return ctrl;
        }
    }
}
