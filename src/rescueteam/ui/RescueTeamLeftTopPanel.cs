/*
 * Provides the single left-top level HUD panel, which is built once from a layout on first request
 * and reused afterwards. The panel hides itself when a level unloads. When a level loads outside
 * the main base, it fills in the level name and shows itself. Its pause button opens the pause
 * menu and stays disabled while that menu is open, and LevelManager.InLevel follows the same open
 * or closed state through PauseWindowEvent.
 */
using App;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.ui;
using ni.ui.controls;
using ni.ui.levelui;
using ni.utils.str;
using UnityEngine;

namespace rescueteam.ui
{
    public abstract class RescueTeamLeftTopPanelClass
    {
        private static RescueTeamLeftTopPanel windowInstance;

        /// <summary>
        /// Creates the panel lazily. The first call loads it from the layout, parks it, anchors it
        /// at the left top and leaves it inactive until a level loads; every later call returns
        /// that same object.
        /// </summary>
        public static RescueTeamLeftTopPanel getInstance()
        {
            if (windowInstance == null)
            {
                windowInstance = AnimatorRegistry.createFromJson<RescueTeamLeftTopPanel>(
                   Str.create("levelui.panel.lefttop"),
                    false);
                WindowManager.park(windowInstance, new Vector3(0.0f, 0.0f, 395.0f));

                LevelUIBase.placeWindowAtLeftTop(windowInstance, -0.15f, 0.06f);
                windowInstance.setActive(false);
            }

            return windowInstance;
        }
    }

    public class RescueTeamLeftTopPanel : MeshAnimator
    {
        private TextObjectTMP myLevelName;

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            myLevelName = findChildByNameAndTypeDeep<TextObjectTMP>("levelName");

            initializePauseButton();

            listenEvents<global::ni.game.based.LevelUnLoadedEvent>(
                (evt) =>
                {
                    setActive(false);
                });

            listenEvents<global::ni.game.based.LevelLoadedEvent>(
                (evt) =>
                {
                    // Returning here leaves the panel in its current state, so after an unload it
                    // stays hidden in the main base.
                    if (GameContext.isMainBase())
                        return;

                    initializeLevelName();
                    setActive(true);
                });
        }

        private void initializePauseButton()
        {
            ButtonControl myPauseButton = findChildByNameAndTypeDeep<ButtonControl>("levelui.button.pause");
            // All pause handling, including re-enabling the button on level load and on
            // pause-window events, is wired only when the button exists in the layout.
            if (myPauseButton != null)
            {
                myPauseButton.setListener((btn) =>
                {
                    // The window is closed and the button disabled only when openPauseMenu reports
                    // success; otherwise the click changes nothing.
                    if (GameContext.GetBootManager().openPauseMenu())
                    {
                        LevelUIBase.closeCurrentWindow();
                        myPauseButton.setButtonEnabled(false, true);
                        LevelManager.InLevel = false;
                    }
                });

                listenEvents<global::ni.game.based.LevelLoadedEvent>(
                    (evt) => { myPauseButton.setButtonEnabled(true, true); });

                listenEvents<PauseWindowEvent>(
                    (evt) =>
                    {
                        myPauseButton.setButtonEnabled(!evt.isOpen, true);
                        LevelManager.InLevel = !evt.isOpen;
                    });
            }
        }

        private void initializeLevelName()
        {
            string nameKey;
            // A level object of type TimeManagerLevel gets a key built from its level number; any
            // other level object falls back to the fixed main-base key.
            if (LevelObject.getLevelObject() is TimeManagerLevel)
            {
                nameKey = StringUtils.createLevelKey(LevelObject.getLevelObject().getLevelNum());
            }
            else
            {
                nameKey = "%MainBase%";
            }

            myLevelName.setText(nameKey, "");

            layout();
        }
    }
}
