/*
 * Builds a standalone modal options window with two tabs: the shared settings panel and the
 * authors panel. Only one tab is enabled at a time, and the window tracks which one that is. When
 * created, the window registers itself with the window manager as SystemModal, shows itself and
 * puts a hide screen behind it. Both the back button and the close shortcut end by disabling that
 * hide screen and destroying the window, so the window is rebuilt each time it is opened.
 */
using App;
using UnityEngine;
using ni.animation.mesh;
using ni.events;
using ni.ui;
using ni.ui.controls;
using ni.ui.levelui;
using rescueteam.utils;

namespace rescueteam.ui
{
    public class RescueTeamOptionsWindow : MeshAnimator
    {
        public override void onObjectCreated()
        {
            base.onObjectCreated();

            BuyItemUtil.setWindowName(this, "%optionsTab%");
            MeshAnimator optionsContent = findChildByNameAndTypeDeep<RescueTeamOptionsContent>("settingsContent");
            RescueTeamAuthorsWindow authorsContent =
                findChildByNameAndTypeDeep<RescueTeamAuthorsWindow>("authorsWindow");
            
            // The authors panel starts hidden; selectTab switches the panels when a tab is
            // clicked.
            authorsContent.setActive(false);
            
            MeshAnimator twoTabs = findChildByNameAndTypeDeep<MeshAnimator>("twoTabs");
            TabButtonControl optionsTab = twoTabs.findChildByNameAndTypeDeep<TabButtonControl>("tab1");
            optionsTab.Text.setText("%optionsTab%");
            optionsTab.setContainer(optionsContent);
            optionsTab.setTabButtonListener(delegate { selectTab(optionsTab); });
            optionsTab.layout();

            // The options tab is selected before the authors tab is configured, so myCurrentTab is
            // set to the options tab from the start.
            selectTab(optionsTab);
            
            TabButtonControl authorsTab = twoTabs.findChildByNameAndTypeDeep<TabButtonControl>("tab2");
            authorsTab.Text.setText("%authors_title%");
            authorsTab.setContainer(authorsContent);
            authorsTab.setTabButtonListener(delegate { selectTab(authorsTab); });
            authorsTab.layout();

            ButtonControl backButton = findChildByNameAndTypeDeep<MeshAnimator>("backButtonItem")
                .findChildByNameAndTypeDeep<ButtonControl>("button");
            backButton.setText("text", "%back_btn%");
            backButton.setListener(delegate
            {
                GameContext.eventRouter.fireEvent(new WindowSoundEvent());
                // The hide screen is disabled before destroy() so the backdrop does not outlive
                // the window.
                WindowManager.disableHideScreen(this);
                destroy();
            });

            addShortcutDelegate(WindowManager.str_window_close, hideWindow);

            WindowManager.park(this);
            LevelUIBase.placeWindowAtCenter(this);
            
            GameContext.windowManager.addWindow(this, WindowType.SystemModal);
            setActive(true);
            
            GameContext.windowManager.createHideScreen(this);
            layout();
        }

        /// <summary>
        /// Disables the previously selected tab before enabling the new one. On the first call
        /// there is no previous tab, hence the null check.
        /// </summary>
        private void selectTab(TabButtonControl tab)
        {
            if (myCurrentTab != null) myCurrentTab.disableTab();
            tab.enableTab();
            myCurrentTab = tab;
        }

        protected override void onShowWindow()
        {
        }

        /// <summary>
        /// The close shortcut arrives here through hideWindow. It ends the window the same way as
        /// the back button, but without the sound event, and it also closes the level info popup.
        /// </summary>
        protected override void onHideWindow()
        {
            GameContext.GetBootManager().getLevelInfoPopup().hideNow();
            WindowManager.disableHideScreen(this);
            destroy();
        }

        private TabButtonControl myCurrentTab;
    }
}
