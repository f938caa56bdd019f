/*
 * Builds the base level's main on-screen layer and wires its corner buttons to the windows they
 * open. On creation it loads a status panel and two bottom corner panels from resources, then
 * looks up each button by a "panel/button" path. Each button found is registered with
 * NotificationManager under its UIButtonType. It also gets a listener that fires a
 * WindowSoundEvent and then opens its window, plus an info popup with localized title and
 * description keys. The status panel is kept in a field so it can be laid out again when the
 * screen size changes, and hiding the UI also hides the level info popup.
 */
using App;
using Events;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.ui.controls;
using ni.ui.windows;
using ni.ui.windows.notification;
using ni.ui;
using ni.ui.alignment;
using ni.ui.levelui;
using ni.utils.str;
using ni.utils.ui;
using UnityEngine;
using ni.game.based;

namespace rescueteam.ui {
    public class RescueTeamBaseLevelMainUIWindow : LevelUIBase {
        /// <summary>
        /// Resource names for the panels that createGeneralPanels and createLevelStatusPanel load
        /// from JSON.
        /// </summary>
        private static readonly Str str_LeftBottomPanelResName = Str.create("mainbase.panel.leftbottom");
        private static readonly Str str_RightBottomPanelResName = Str.create("mainbase.panel.rightbottom");
        private static readonly Str str_LevelStatusPanelResName = Str.create("levelui.panel.statuspanel");

        /// <summary>
        /// Each path starts with a bottom panel's resource name, so the button is found only after
        /// that panel has been added as a child. The prefix must match the panel resource name
        /// above.
        /// </summary>
        private static readonly Str str_buildButtonName = Str.create("mainbase.panel.leftbottom/levelui.button.buildwindow");
        private static readonly Str str_buyWorkerButtonName = Str.create("mainbase.panel.leftbottom/levelui.button.hirecats");
        private static readonly Str str_scienceButtonName = Str.create("mainbase.panel.leftbottom/mainbase.button.sciencebutton");
        private static readonly Str str_researchButtonName = Str.create("mainbase.panel.rightbottom/researchButton");
        private static readonly Str str_technickButtonName = Str.create("mainbase.panel.rightbottom/mainbase.button.technickwindow");
        private static readonly Str str_mapButtonName = Str.create("mainbase.panel.rightbottom/map.button");

        /// <summary>
        /// Set in createLevelStatusPanel; onChangeScreenSize uses it to lay the panel out again.
        /// </summary>
        private RescueTeamBaseLevelStatusPanel myLevelStatusPanel;

        /// <summary>
        /// The panels have to be created before initializeButtons, because every button lookup
        /// walks through a panel's hierarchy.
        /// </summary>
        public override void onObjectCreated () {
            base.onObjectCreated();
            createLevelStatusPanel();
            createGeneralPanels();
            initializeButtons();

            WindowManager.park(this);
        }

        /// <summary>
        /// The status panel is added as a child before initialize() runs, so it is already in this
        /// window's hierarchy when it sets itself up.
        /// </summary>
        private void createLevelStatusPanel() {
            myLevelStatusPanel = AnimatorRegistry.createFromJson<RescueTeamBaseLevelStatusPanel>(str_LevelStatusPanelResName);
            addChild(myLevelStatusPanel, new Vector3(0, 0, -0.05f));
            myLevelStatusPanel.initialize();
            // The layout positions the panel against the main app window, so it goes stale when
            // the screen size changes. The layout() call below applies it at once.
            myLevelStatusPanel.addLayout(new CenterTopLayout(myLevelStatusPanel, GameContext.windowManager.MainAppWindow, Anchor.TOP, 0.64f));

            myLevelStatusPanel.layout();
        }

        private void createGeneralPanels () {
            MeshAnimator leftBotPanel = AnimatorRegistry.createFromJson<MeshAnimator>(str_LeftBottomPanelResName);

            // Both corner panels sit at the same z offset of -105 and are placed with mirrored
            // horizontal offsets of -0.15 and 0.15.
            addChild(leftBotPanel, new Vector3(0, 0, -105));
            placeWindowAtLeftBot(leftBotPanel, -0.15f, -0.04f);

            MeshAnimator rightPanel = AnimatorRegistry.createFromJson<MeshAnimator>(str_RightBottomPanelResName);

            addChild(rightPanel, new Vector3(0, 0, -105));
            placeWindowAtRightBot(rightPanel, 0.15f, -0.04f);
        }

        /// <summary>
        /// The six buttons are wired independently. A button that is missing from the loaded panels
        /// is skipped, with no notification registration, listener or popup.
        /// </summary>
        private void initializeButtons () {
            initializeBuildButton();
            initializeBuyWorkerButton();
            initializeScienceButton();
            initializeTechnicButton();
            initializeResearchButton();
            initializeMapButton();
        }

        private void initializeBuildButton() {
            // A null result skips all wiring below. A child that exists but is not a ButtonControl
            // makes the explicit cast throw.
            ButtonControl buildButton = (ButtonControl)findChildByHierarchyPath(str_buildButtonName.String);
            
            if (buildButton != null) {
                NotificationManager.setUIButton(UIButtonType.CreateBuildingButton, buildButton);
                // getInstance builds the building window on its first call, so this line creates
                // that window while the UI is being set up. The listener then reuses the same
                // instance.
                RescueTeamMainBaseBuildingWindow buildingWindow = RescueTeamMainBaseBuildingWindowClass.getInstance();

                buildButton.setListener(
                    (ButtonBaseControl btn) => {
                        // The sound fires on every click, including clicks that close an already
                        // open window, since openWindow toggles.
                        GameContext.eventRouter.fireEvent(new WindowSoundEvent());
                        buildingWindow.openWindow();
                    }
                );

                UIUtils.addShowInfoPopupForButtons(buildButton, buildingWindow, Str.create("%buildWindow%"), Str.create("%buildWindow_desc%"));
            }
        }

        private void initializeScienceButton() {
            ButtonControl scienceButton = (ButtonControl)findChildByHierarchyPath(str_scienceButtonName.String);
            
            if (scienceButton != null) {
                NotificationManager.setUIButton(UIButtonType.ScienceButton, scienceButton);
                // The science window is fetched once here and captured by the listener below.
                RescueTeamScienceWindow scienceWindow = RescueTeamScienceWindowClass.getInstance();

                scienceButton.setListener(
                    (ButtonBaseControl btn) => {
                        GameContext.eventRouter.fireEvent(new WindowSoundEvent());
                        scienceWindow.openWindow();
                    }
                );

                UIUtils.addShowInfoPopupForButtons(scienceButton, scienceWindow, Str.create("%scienceWindow%"), Str.create("%scienceWindow_desc%"));
            }
        }

        private void initializeBuyWorkerButton() {
            ButtonControl buyWorkerButton = (ButtonControl)findChildByHierarchyPath(str_buyWorkerButtonName.String);
            
            if (buyWorkerButton != null) {
                NotificationManager.setUIButton(UIButtonType.BuyWorkerButton, buyWorkerButton);
                // The recruit window comes from the same kind of lazy singleton holder and is
                // captured for the listener.
                RescueTeamRecruitWindow recruitWindow = RescueTeamRecruitWindowClass.getInstance();

                buyWorkerButton.setListener(
                    (ButtonBaseControl btn) => {
                        GameContext.eventRouter.fireEvent(new WindowSoundEvent());
                        recruitWindow.openWindow();
                    }
                );

                UIUtils.addShowInfoPopupForButtons(buyWorkerButton, recruitWindow, Str.create("%recruitWindow%"), Str.create("%recruitWindow_desc%"));
            }
        }

        private void initializeResearchButton() {
            ButtonControl researchButton = (ButtonControl)findChildByHierarchyPath(str_researchButtonName.String);
            
            if (researchButton != null) {
                NotificationManager.setUIButton(UIButtonType.ResearchButton, researchButton);

                researchButton.setListener(
                    (ButtonBaseControl btn) => {
                        GameContext.eventRouter.fireEvent(new WindowSoundEvent());
                        // Unlike the other buttons, the research window is fetched from its holder
                        // on every click rather than captured once.
                        ResearchWindowClass.getInstance().openWindow();
                    }
                );

                UIUtils.addShowInfoPopupForButtons(researchButton, ResearchWindowClass.getInstance(), Str.create("%researchWindow%"), Str.create("%researchWindow_desc%"));
            }
        }

        private void initializeTechnicButton() {
            ButtonControl technicButton = (ButtonControl)findChildByHierarchyPath(str_technickButtonName.String);

            if (technicButton != null) {
                NotificationManager.setUIButton(UIButtonType.BuyTechnicButton, technicButton);
                // The first call creates the technic window, initializes it and parks it hidden at
                // the right side.
                RescueTeamBuyTechnicWindow technicWindow = RescueTeamBuyTechnicWindowClass.getInstance();

                technicButton.setListener(
                    (ButtonBaseControl btn) => {
                        GameContext.eventRouter.fireEvent(new WindowSoundEvent());
                        technicWindow.openWindow();
                    }
                );

                UIUtils.addShowInfoPopupForButtons(technicButton, technicWindow, Str.create("%technicWindow%"), Str.create("%technicWindow_desc%"));
            }
        }

        private void initializeMapButton() {
            ButtonControl mapButton = (ButtonControl)findChildByHierarchyPath(str_mapButtonName.String);

            if (mapButton != null) {
                NotificationManager.setUIButton(UIButtonType.MapButton, mapButton);

                // The map button's info popup uses the radar title and description keys.
                MapWindowNew mapWindowNew = MapWindowNewClass.getInstance();

                mapButton.setListener(
                    (ButtonBaseControl btn) => {
                        GameContext.eventRouter.fireEvent(new WindowSoundEvent());
                        mapWindowNew.openWindow();
                    }
                );

                UIUtils.addShowInfoPopupForButtons(mapButton, mapWindowNew, Str.create("%radarWindow%"), Str.create("%radarWindow_desc%"));
            }
        }

        public override void showUI(bool isShow) {
            base.showUI(isShow);

            if (!isShow) {
                // Only hiding triggers this. Showing the UI leaves the level info popup as it is.
                LevelInfoPopupClass<RescueTeamLevelInfoPopup>.getInstance().hidePopup(true, -1);
            }
        }

        protected override void onChangeScreenSize (SerializerEventOne evt) {
            // When this window is not alive or not deeply active, the whole handler is skipped,
            // including the base class's handling.
            if (isAlive() && isActiveDeeply()) {
                base.onChangeScreenSize(evt);

                // This guard covers the case where the status panel was never created.
                if (myLevelStatusPanel != null) {
                    myLevelStatusPanel.layout();
                }
            }
        }
    }
}
