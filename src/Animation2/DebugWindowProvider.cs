/*
 * Lazily builds one LevelSelectWindow from the "debug.window" description and hands that same
 * cached instance to every later caller.
 */
using ni.animation;
using ni.animation.mesh;
using ni.ui;
using ni.utils.str;

namespace Animation2
{
    public abstract class DebugWindowProvider
    {
        static readonly Str str_guideWindow = Str.create( "debug.window" );
        private static global::App.Coloring.LevelSelectWindow windowInstance;

        public static global::App.Coloring.LevelSelectWindow GetWindow()
        {
            // Setup runs only when the window is first created. It is parked, centred and left
            // inactive, so a caller still has to show it.
            if( windowInstance == null )
            {
                windowInstance = CreateWindow();

                WindowManager.park( windowInstance, default );
                ni.ui.levelui.LevelUIBase.placeWindowAtCenter( windowInstance, 0, 0 );
                windowInstance.setActive( false );
            }
            return windowInstance;
        }

        private static global::App.Coloring.LevelSelectWindow CreateWindow()
        {
            return AnimatorRegistry.createFromJson<global::App.Coloring.LevelSelectWindow>(str_guideWindow);
        }
    }
}
