/*
 * Shows a scrolling grid with one entry per test, regular and extra level. While visible, it
 * registers itself with the window manager as a system-modal window. Each slot is filled by
 * ProvideLevelView, which gives the item its 1-based level number and hideWindow as a callback, so
 * starting a level closes the list.
 */
using ni.ui.controls.scroll;
using ni.ui.controls;
using ni.animation.mesh;
using ni.utils.str;

namespace App.Coloring
{
    public class LevelSelectWindow : MeshAnimator
    {
        private SliderControl mySlider;

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            this.addShortcutDelegate( ni.ui.WindowManager.str_window_close, hideWindow );

            // Children are found by name once, at creation. onShowWindow depends on mySlider
            // having been found here.
            this.findChildByNameAndTypeDeep<ButtonControl>( "closeButton" ).setListener( this.OnCloseClicked );

            this.mySlider = this.findChildByNameAndTypeDeep<SliderControl>( "sliderControl" );
        }

        protected override void onShowWindow()
        {
            this.mySlider.resetContent();
            var v = this.mySlider.getContentContainer();
            // The grid uses four columns and is rebuilt on every show. For example, 2 test, 30
            // regular and 5 extra levels give 37 slots.
            v.setParameters( 4, 0, 0.04f, 0.02f, default );
            var count = global::App.ConfigConstants.TestLevelsNumber() + global::App.ConfigConstants.LevelsNumber() + global::App.ConfigConstants.ExtraLevelsNumber();
            v.setup((uint)count, ProvideLevelView);
            this.mySlider.setWheelEnabled( true );

            // Registration happens on show and removal on hide, so the modal entry lasts only
            // while the window is visible.
            global::App.GameContext.windowManager.addWindow( this, ni.ui.WindowType.SystemModal );

            this.setActive( true );
        }

        protected override void onHideWindow()
        {
            global::App.GameContext.windowManager.removeWindow( this );

            this.setActive( false );
        }

        private void OnCloseClicked( ButtonBaseControl k )
        {
            this.hideWindow();
        }

        private void ProvideLevelView( int k, ni.ui.IWindowControl s )
        {
            // The slot index k is 0-based, so slot 0 becomes level 1.
            var item = s as global::App.Editor.Transform.LevelItem;
            item.SetLevel( k + 1, hideWindow );
        }
    }
}
