/*
 * Builds the lobby main menu. On creation it adds the background, finds the button groups by name,
 * keeps them aligned to the app window edges and wires each button to a boot-manager action. It
 * then loads or rebuilds the user profiles info and selects the current player. Menu buttons start
 * disabled when no current player exists, and the PlayerChangedEvent handler enables them again
 * and refreshes the shown user name. The gameplay modes tooltip is static, so it is built once and
 * shared by every instance of this window. Each instance hides it when created and again when
 * destroyed.
 */
using System;
using System.Collections.Generic;
using ni.events;
using UnityEngine;
using ni.animation.mesh;
using ni.core;
using ni.game;
using ni.game.based.text;
using ni.game.logic;
using ni.ui;
using ni.ui.alignment;
using ni.ui.controls;
using ni.utils;
using ni.utils.str;
using App;
using Events;
using Collections;

namespace rescueteam.ui
{
    public class MainMenuWindow : MeshAnimator
    {
        private readonly List<ValueCallback<IEvent>> myHoverEnterDelegateList = new List<ValueCallback<IEvent>>();
        private readonly List<ButtonControl> myPlayModeButtonList = new List<ButtonControl>();

        private ButtonControl myRestartButton;
        private ButtonControl myExitButton;
        private ButtonControl myOptionsButton;
        private ButtonControl myProfileButton;
        private ButtonControl myAchievesButton;
        private TextObjectTMP myUserName;

        /// <summary>
        /// Static, so one tooltip outlives and is shared by every MainMenuWindow; onObjectCreated
        /// builds it only while it is still null.
        /// </summary>
        private static LobbyInfoPopup myGameplayModesTooltip;

        /// <summary>
        /// Anchors centerButtons to the left top and rightBotButtons to the right bottom of
        /// MainAppWindow. It then adds two rulers that watch the edges of both app windows and move
        /// the groups horizontally. Both rulers are cleared when this window is destroyed.
        /// </summary>
        private void setComponentPositions(MeshAnimator centerButtons, MeshAnimator rightBotButtons)
        {
            centerButtons.addLayout(new LeftTopLayout(centerButtons, GameContext.windowManager.MainAppWindow,
                                            Anchor.LEFT_TOP, 0, -0.5f));
            centerButtons.layout();
            rightBotButtons.addLayout(new RightBottomLayout(rightBotButtons, GameContext.windowManager.MainAppWindow,
                                              Anchor.RIGHT_BOTTOM, 1.5f, 0));
            rightBotButtons.layout();

            MaxRuler maxRuler = new MaxRuler();
            maxRuler.watchLeftX(GameContext.windowManager.MainAppWindow);
            maxRuler.watchLeftX(GameContext.windowManager.MainVisibleAppWindow);
            maxRuler.addDelegate(() =>
                                 {
                                     // Places centerButtons 1 unit right of the ruler result, but
                                     // never left of -7.2. A result of -9 gives -8, which is
                                     // clamped to -7.2; a result of -5 gives -4.
                                     float x = maxRuler.getResult() + 1f;
                                     if (x < -7.2f)
                                     {
                                         x = -7.2f;
                                     }
                                     centerButtons.getAlignmentHolder().setAbsoluteX(x);
                                     centerButtons.applyModifications();
                                 });

            MinRuler minRuler = new MinRuler();
            minRuler.watchRightX(GameContext.windowManager.MainAppWindow);
            minRuler.watchRightX(GameContext.windowManager.MainVisibleAppWindow);
            minRuler.addDelegate(() =>
                                 {
                                     // Subtracts the group's own width so that its right edge
                                     // lands on the ruler result, and never lets the left X exceed
                                     // 1. A result of 6 with a width of 3 gives 3, which is
                                     // clamped to 1; a result of 3 gives 0.
                                     float x = minRuler.getResult() - rightBotButtons.getAlignmentHolder().getWidthCalcVar().getValue();
                                     if (x > 1f)
                                     {
                                         x = 1f;
                                     }
                                     rightBotButtons.getAlignmentHolder().setAbsoluteX(x);
                                     rightBotButtons.applyModifications();
                                 });

            this.addDestroyHandler(() =>
            {
                maxRuler.clear();
                minRuler.clear();
            }, null);

            // The rulers are applied last, after their delegates are added and the destroy handler
            // that clears them is registered.
            maxRuler.applyRuler();
            minRuler.applyRuler();

        }

        public override void onObjectCreated()
        {
            GameContext.GetBootManager().setLoadingPercent(0.9f);
            base.onObjectCreated();
            // Without a current player, every ButtonControl child is disabled here; the
            // PlayerChangedEvent handler registered by listenEvents enables them again.
            if (!GameContext.userProfile.isCurrentPlayerExist())
            {
                setAllButtonsEnabled(false);
            }
            else
            {
                LogicHelper.setTutorialsPermissions();
            }

            // Subscribed before onMainMenuLoaded runs at the end of this method.
            listenEvents();

            MeshAnimator background = MeshAnimatorClass.build(Str.create("lobbyback"));
            addChild(background, Vector3.zero, true);

            // Both groups are required: setComponentPositions and several button lookups use them
            // without a null check.
            MeshAnimator centerButtons = findChildByNameAndTypeDeep<MeshAnimator>("centerButtons");
            MeshAnimator rightBotButtons = findChildByNameAndTypeDeep<MeshAnimator>("rightBotButtons");
            myUserName = findChildByNameAndTypeDeep<TextObjectTMP>("userName");

            setComponentPositions(centerButtons, rightBotButtons);

            ButtonControl button = rightBotButtons.findChildByNameAndTypeDeep<ButtonControl>("ExitButton");
            myExitButton = button;
            // Exit asks for confirmation first, and only accepting it calls BaseBootManager.quit.
            myExitButton.setListener((ButtonBaseControl btn) =>
                                       {
                                           ConfirmationWindowBase confirmationWindow = GameContext.GetBootManager().createConfirmationWindow();
                                           confirmationWindow.setDescription("%EXIT_GAME?%");
                                           confirmationWindow.setAcceptButtonText("%YES_BTN%");
                                           confirmationWindow.setCancelButtonText("%NO_BTN%");
                                           confirmationWindow.setActionDelegate(() => { BaseBootManager.quit(); });
                                       });

            button = findChildByNameAndTypeDeep<ButtonControl>("OptionsButton");
            myOptionsButton = button;
            myOptionsButton.setListener(evt => {GameContext.GetBootManager().openOptionsWindow(); });

            button = centerButtons.findChildByNameAndTypeDeep<ButtonControl>("ProfileButton");
            myProfileButton = button;
            myProfileButton.setListener(evt => {GameContext.GetBootManager().openChangePlayerWindow(true); });

            button = centerButtons.findChildByNameAndTypeDeep<ButtonControl>("RestartButton");
            myRestartButton = button;
            // Restart, Play, Achieves and Extras may be missing from the layout, so each is wired
            // only when found. Exit, Options, Profile and DebugMap are used without a check.
            if (myRestartButton != null)
            {
                myRestartButton.setListener((ButtonBaseControl btn) =>
                                              {
                                                  ConfirmationWindowBase confirmationWindow = ConfirmationWindowClass<RescueTeamConfirmationWindow>
                                                                                     .create();
                                                  confirmationWindow.setDescription("%restart_game?%");
                                                  confirmationWindow.setTitleText("%restart_game_title%");
                                                  confirmationWindow.setCancelButtonText("%no_btn%");
                                                  confirmationWindow.setAcceptButtonText("%yes_btn%");
                                                  // Accepting switches the profile to the last user
                                                  // and then destroys this confirmation window itself.
                                                  confirmationWindow.setActionDelegate(() =>
                                                  {
                                                      GameContext.userProfile.SwitchToLastUser();
                                                      confirmationWindow.destroy();
                                                  });
                                              });
            }

            button = centerButtons.findChildByNameAndTypeDeep<ButtonControl>("PlayButton");
            if (button != null)
            {
                // Clears extra mode and disables every menu button before opening the base level,
                // so no other menu action can start while it loads.
                button.setListener((ButtonBaseControl btn) =>
                                 {
                                     LogicHelper.setExtraMode(false);
                                     setAllButtonsEnabled(false);
                                     RescueTeamBootManager.openBaseLevel();
                                 });
            }

            myAchievesButton = centerButtons.findChildByNameAndTypeDeep<ButtonControl>("AchievesButton");
            if (myAchievesButton != null)
            {
                myAchievesButton.setListener((ButtonBaseControl btn) => GameContext.GetBootManager().openAchievesWindow());
            }

            button = centerButtons.findChildByNameAndTypeDeep<ButtonControl>("ExtrasButton");
            if (button != null)
            {
                button.setListener((ButtonBaseControl btn) => GameContext.GetBootManager().openExtraBoxWindow());
            }

            //  DEBUG
            ButtonControl debugMapButton = rightBotButtons.findChildByNameAndTypeDeep<ButtonControl>("DebugMapButton");
            setButtonText(debugMapButton, "DebugMap");
            debugMapButton.setListener(evt => { BaseBootManager.openDebugMap(); });

            if (!ConfigConstants.DebugMode()) debugMapButton.setActive(false);
            debugMapButton.setActive(false);

            // Built, initialized and parked only on the first creation of any MainMenuWindow;
            // later windows reuse the static instance.
            if (myGameplayModesTooltip == null)
            {
                myGameplayModesTooltip = LobbyInfoPopupClass.build();
                myGameplayModesTooltip.initialize();
                WindowManager.park(myGameplayModesTooltip, Vector3.zero);
            }

            // Hidden on every creation and again on destroy, so a tooltip left open by an earlier
            // menu does not stay visible.
            myGameplayModesTooltip.hidePopup(true, -1);

            addDestroyHandler(() => { myGameplayModesTooltip.hidePopup(true, -1); }, null);

            // Runs last, after the buttons and their listeners exist, because it may open an info
            // window and select a player.
            onMainMenuLoaded();
        }

        /// <summary>
        /// Requires onObjectCreated to have run first, since myUserName is only assigned there.
        /// </summary>
        public void setUserName(string name)
        {
            myUserName.setText(name);
        }

        private void setButtonText(ButtonControl button, string text)
        {
            button.setText("name", text);
        }

        private void listenEvents()
        {
            // Runs on each player change. It shows the new name, re-enables the buttons that
            // onObjectCreated or the Play button disabled, and reapplies tutorial permissions.
            listenEvents<PlayerChangedEvent>((PlayerChangedEvent evt) =>
                                               {
                                                   string playerName =
                                                       GameContext.userProfile.GetCurrentUserName();
                                                   setUserName(playerName);
                                                   setAllButtonsEnabled(true);
                                                   LogicHelper.setTutorialsPermissions();
                                               });

            listenEvents<SerializerEventOne>((SerializerEventOne evt) =>
                                                   {
                                                   });
        }

        /// <summary>
        /// Covers every ButtonControl that forEachChildren visits under this window, whatever its
        /// name, including those inside centerButtons and rightBotButtons.
        /// </summary>
        private void setAllButtonsEnabled(bool isEnabled)
        {
            forEachChildren<ButtonControl>(child =>
                                           {
                                               child.setButtonEnabled(isEnabled);
                                               return true;
                                           }, true);
        }

        private void showGameplayModesTooltip(string text, float z)
        {
            myGameplayModesTooltip.hidePopup(true, -1);
            myGameplayModesTooltip.showPopup(new Vector3(4.5f, 1.43f, z), 100);
        }

        private void lockAllPlayModeButtons()
        {
            for (int i = 0; i < myPlayModeButtonList.Count; i++)
            {
                myPlayModeButtonList[i].removeBubbleListener(EventDispatcher._hoverEnterEvent, myHoverEnterDelegateList[i]);
                myPlayModeButtonList[i].setButtonEnabled(false);
            }
        }

        /// <summary>
        /// Starts the lobby music and fading, then makes sure a player is selected. With an
        /// existing current player it just re-selects that player's index; otherwise it loads the
        /// profiles info and selects the stored current index.
        /// </summary>
        private void onMainMenuLoaded()
        {
            GameContext.audioManager.PlayMusic(Str.create("Lobby"), true);
            GameContext.levelManager.fadingOn();

            if (GameContext.userProfile.isCurrentPlayerExist())
            {
                BaseBootManager.tryToChangePlayer(GameContext.userProfile.GetCurrentUserIndex());
            }
            else
            {
                // If loading the profiles info throws, fresh info is created and an info window is
                // shown. The player is selected only after that window's action, through a job
                // scheduled with a delay of 0.
                try
                {
                    GameContext.userProfile.LoadUserProfilesInfo();
                    BaseBootManager.tryToChangePlayer(GameContext.userProfile.GetCurrentUserIndex());
                }
                catch (Exception)
                {
                    GameContext.userProfile.CreateUserProfilesInfo();
                    ConfirmationWindowBase infoWindow = GameContext.GetBootManager().createInfoWindow();
                    infoWindow.setDescription("%USER_PROFILES_INFO_FILE_ERROR%");
                    infoWindow.setActionDelegate(() =>
                                                 {
                                                     GameContext.jobProcessor.Schedule(0L,
                                                                             delegate
                                                                             {
                                                                                 BaseBootManager
                                                                                  .tryToChangePlayer(GameContext.userProfile.
                                                                                                       GetCurrentUserIndex());
                                                                                 setUserName(GameContext.userProfile.
                                                                                              GetCurrentUserName());
                                                                             }, "SetOrCreatePlayerJob");
                                                 });
                    // This path returns early, so the camera filter, the fast run and the user
                    // name below are skipped; the scheduled job sets the name instead.
                    return;
                }
            }

            // The camera filter reads the current user's saved saturation, so it runs once the profiles are loaded.
            BaseBootManager.loadCameraFilterIfNecessary();
            // The developer's fast run (DebugMode, FastRunLevelNumber) starts once the menu has loaded.
            GameContext.GetBootManager().tryFastRunLevel();
            // Empty when no current player exists, and an empty name leaves the current text
            // unchanged.
            string playerName = GameContext.userProfile.isCurrentPlayerExist() ? GameContext.userProfile.GetCurrentUserName() : string.Empty;
            if (!string.IsNullOrEmpty(playerName))
            {
                setUserName(playerName);
            }
        }
    }
}
