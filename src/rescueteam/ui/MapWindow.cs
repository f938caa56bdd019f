/*
 * Provides the map window placed at the right side of the level UI. A static accessor builds one
 * map from JSON on first use and parks it hidden. The window gathers the level and auto-mission
 * buttons under itemContainer and refreshes them each time it is shown or its parent window is
 * loaded. When few levels are available it shows a warning popup. An archive button toggles a
 * level archive window; while the archive is open, a collider-backed container over the scroll
 * area is active and the button's arrow points the other way. Hiding the map resets both.
 */
using ni;
using ni.core;
using ni.game.based;
using ni.game.based.text;
using ni.ui.controls;
using rescueteam.ui.components;
using rescueteam.utils;
using ni.ui;
using ni.ui.alignment;
using ni.ui.levelui;
using ni.utils;
using ni.utils.str;
using ni.animation;
using ni.animation.mesh;
using ni.game;
using ni.game.logic;
using ni.utils.colliders;
using ni.ui.windows;
using ni.events;
using UnityEngine;
using App;
using Collections;

namespace rescueteam.ui
{
    public abstract class MapWindowNewClass : MapWindowNew
    {
        /// <summary>
        /// Shared by all callers of getInstance; it is created lazily and never reset here.
        /// </summary>
        private static MapWindowNew myWindowInstance;

        private static readonly Str str_map = Str.create("map");

        public static MapWindowNew getInstance()
        {
            if (myWindowInstance == null)
            {
                // On the first call the window is built from the map JSON, parked at z 395, placed
                // at the right side with offsets 0 and -1.6, and left inactive until shown.
                myWindowInstance = AnimatorRegistry.createFromJson<MapWindowNew>(str_map);
                WindowManager.park(myWindowInstance, new Vector3(0f, 0f, 395f));
                LevelUIBase.placeWindowAtRightSide(myWindowInstance, 0f, -1.6f);
                myWindowInstance.setActive(false);
            }

            return myWindowInstance;
        }
    }

    public class MapWindowNew : LevelUISingularWindow
    {
        /// <summary>
        /// Filled from itemContainer's children in onObjectCreated, then used by initialize and
        /// reinitialize.
        /// </summary>
        private readonly ItemList<RescueTeamLevelButtonControl> myLevelButtons = new ItemList<RescueTeamLevelButtonControl>(8);
        private readonly ItemList<RescueTeamAutoLevelButtonControl> myAutoMissionsButtons = new ItemList<RescueTeamAutoLevelButtonControl>(8);

        private ButtonControl myArchiveButton;
        private LevelArchiveWindow myArchiveWindow;

        private MeshAnimator myWarningPopup;

        private NIContainer myBlockClickContainer;

        private MeshAnimator myArrow;

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            BuyItemUtil.setWindowName(this, "%radarWindow%");
            // The archive starts hidden; the archive button opens it and onHideWindow hides it
            // again.
            myArchiveWindow = findChildByNameAndTypeDeep<LevelArchiveWindow>("archiveWindow");
            myArchiveWindow.setActive(false);

            myWarningPopup = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("infopopup"));
            myWarningPopup.setActive(false);
            setupWarningPopup();
            // The popup starts inactive at (0.5, -1, -1); reinitialize shows it at that same
            // position when the warning applies.
            addChild(myWarningPopup, new Vector3(0.5f, -1f, -1f), false);

            MeshAnimator archiveButtonItem = findChildByNameAndTypeDeep<MeshAnimator>("archiveButtonItem");
            myArrow = archiveButtonItem.findChildByNameAndTypeDeep<MeshAnimator>("arrow");
            var myArrowTDC = myArrow.TransformDataComponent;
            // 180 degrees is the arrow's angle while the archive is closed. The archive listener
            // sets it to 0 when the archive opens, and onHideWindow resets it.
            myArrowTDC.SetXYAngle(180);
            myArrowTDC.ApplyChanges();
            myArchiveButton = archiveButtonItem.findChildByNameAndTypeDeep<ButtonControl>("button");

            MeshAnimator scrollMask = findChildByNameAndTypeDeep<MeshAnimator>("ScrollMask");
            // Sized like ScrollMask and anchored to its left top, with its z taken from the
            // archive window's z relative to defaultChildPosition. Its collider is registered as a
            // hover collider, and the container is active only while the archive is open.
            myBlockClickContainer = NIContainerClass.build("blockClickContainer", scrollMask.getWindowWidth(),
                                                           scrollMask.getWindowHeight());
            addChild(myBlockClickContainer, new Vector3(0f, 0f, myArchiveWindow.transform.localPosition.z - defaultChildPosition.z), true);
            addTailLayout(new LeftTopLayout(myBlockClickContainer, scrollMask, Anchor.LEFT_TOP, 0, 0));
            myBlockClickContainer.addCollider();
            BaseCollider collider = myBlockClickContainer.getCollider();
            registerHoverCollider(collider, myBlockClickContainer);
            myBlockClickContainer.applyModifications();
            myBlockClickContainer.setActive(false);

            MeshAnimator container = findChildByNameAndTypeDeep<MeshAnimator>("itemContainer");

            myArchiveButton.setListener((click) =>
                                        {
                                            // Read before openWindow runs. If the archive was
                                            // closed, the block container is turned on and the
                                            // arrow set to 0; if it was open, the container is
                                            // turned off and the arrow returns to 180.
                                            var windowStatus = myArchiveWindow.isActive();

                                            myBlockClickContainer.setActive(!windowStatus);
                                            myArrowTDC.SetXYAngle(windowStatus ? 180 : 0);
                                            myArrowTDC.ApplyChanges();

                                            StartLevelButtonControl.hideAllWindows();
                                            myArchiveWindow.openWindow();
                                        });

            // Both lists are cleared before being filled, so they hold only the current
            // itemContainer children.
            myLevelButtons.Clear();
            container.forEachChildren<RescueTeamLevelButtonControl>(button =>
                                        {
                                            myLevelButtons.Add(button);
                                            return true;
                                        }, false);

            myAutoMissionsButtons.Clear();
            container.forEachChildren<RescueTeamAutoLevelButtonControl>(button =>
                                                                        {
                                                                            myAutoMissionsButtons.Add(button);
                                                                            return true;
                                                                        }, false);

            // The mask built from ScrollMask is applied to the container, so the buttons render
            // under that stencil mask.
            int mask = RendererHolder.initializeMask(container, scrollMask);
            BaseObject.setStencilMask(container, mask, true);

            layout();

            listenEvents<LevelInitializedEvent>((LevelInitializedEvent evt) =>
                                                {
                                                    // On the main base the level and auto-mission
                                                    // buttons are left as they are.
                                                    if (!GameContext.isMainBase())
                                                    {
                                                        initialize();
                                                    }
                                                    // The archive lists the won levels, so it is
                                                    // refreshed on the base too.
                                                    myArchiveWindow.initialize();
                                                });
            listenEvents<LevelUnLoadedEvent>((LevelUnLoadedEvent evt) => { LevelUIBase.closeCurrentWindow(); });
            // A map loaded as a window (Data/Windows/map, BaseBootManager.returnToMap) shows with that
            // load: it takes the base map's place (getInstance), and its buttons are set up then, as
            // onShowWindow sets them up.
            listenEvents<UIWindowLoadedEvent>((UIWindowLoadedEvent evt) =>
                                              {
                                                  // Loads of other windows are ignored.
                                                  if (evt.windowObject == Parent)
                                                  {
                                                      LevelUIBase.placeWindowAtRightSide(this, 0f, -1.6f);
                                                      reinitialize();
                                                  }
                                              });
        }

        /// <summary>
        /// Turns the generic info popup into a single-item warning. The item's title and
        /// description get fixed texts. costAndProduce and pathBlockedText are hidden, sized 0 by 0
        /// and marked IgnoredChildForResize before layout, so the popup is laid out without them.
        /// </summary>
        private void setupWarningPopup()
        {
            MeshAnimatorContainer allContent = myWarningPopup.findChildByNameAndTypeDeep<MeshAnimatorContainer>("allContent");
            allContent.clear();
            MeshAnimator popupItem = allContent.addItem();

            MeshAnimator titleBackContainer = popupItem.findChildByNameAndTypeDeep<MeshAnimator>("titleBackContainer");
            TextObjectTMP titleText = titleBackContainer.findChildByNameAndTypeDeep<TextObjectTMP>("title");
            titleText.setText("%attention_window%");

            MeshAnimator content = popupItem.findChildByNameAndTypeDeep<MeshAnimator>("content");
            MeshAnimator description = content.findChildByNameAndTypeDeep<MeshAnimator>("description");
            var descriptionTMP = description.findChildByNameAndTypeDeep<TextObjectTMP>("description");
            descriptionTMP.setText("%hireMoreDispatcher%");

            MeshAnimator costAndProduce = content.findChildByNameAndTypeDeep<MeshAnimator>("costAndProduce");
            costAndProduce.setActive(false);
            costAndProduce.IgnoredChildForResize = true;
            costAndProduce.setWindowWidth(0);
            costAndProduce.setWindowHeight(0);

            TextObjectTMP pathBlockedText =
                content.findChildByNameAndTypeDeep<TextObjectTMP>("pathBlockedText");
            pathBlockedText.setActive(false);
            pathBlockedText.IgnoredChildForResize = true;
            pathBlockedText.setWindowWidth(0);
            pathBlockedText.setWindowHeight(0);

            MeshAnimator arrow = myWarningPopup.findChildByNameAndTypeDeep<MeshAnimator>("arrow");
            arrow.setActive(false);
            myWarningPopup.layout();
            myWarningPopup.IgnoredChildForResize = true;
        }

        /// <summary>
        /// Initializes every level and auto-mission button with true before the base
        /// initialization; reinitialize uses false for the refresh on show.
        /// </summary>
        public override void initialize()
        {
            for (int i = 0; i < myLevelButtons.Count(); i++)
            {
                myLevelButtons.Get(i).initializeButton(true);
            }
            for (int i = 0; i < myAutoMissionsButtons.Count(); i++)
            {
                myAutoMissionsButtons.Get(i).initializeButton(true);
            }
            base.initialize();
        }

        private void reinitialize()
        {
            // Counts the level buttons whose initializeButton(false) returns true. With one such
            // button and a first not-passed level of 4, the warning popup is shown. With two or
            // more buttons, or any other level, it is hidden.
            int numberOfAvailableLevel = 0;
            for (int i = 0; i < myLevelButtons.Count(); i++)
            {
                if (myLevelButtons.Get(i).initializeButton(false))
                {
                    numberOfAvailableLevel++;
                }
            }
            
            if (numberOfAvailableLevel <= 1 && LogicHelper.getFirstNotPassedLevel() == 4)
            {
                myWarningPopup.setActive(true);
                myWarningPopup.transform.localPosition = new Vector3(0.5f, -1, -1);
            }
            else
            {
                myWarningPopup.setActive(false);
            }
            
            for (int i = 0; i < myAutoMissionsButtons.Count(); i++)
            {
                myAutoMissionsButtons.Get(i).initializeButton(false);
            }
        }

        protected override void onShowWindow()
        {
            reinitialize();
            base.onShowWindow();
        }

        protected override void onHideWindow()
        {
            // Pending flying-resource tweens and jobs are completed before the window closes. The
            // archive is then reset to its closed state: archive hidden, block container off and
            // arrow back at 180.
            GameContext.GetBootManager().myFlyingResourcesManager.completeJobProcessorTweensAndJobs();
            StartLevelButtonControl.hideAllWindows();
            myArchiveWindow.hideWindow();
            myBlockClickContainer.setActive(false);
            myArrow.TransformDataComponent.SetXYAngle(180);
            myArrow.TransformDataComponent.ApplyChanges();
            base.onHideWindow();
        }
    }
}
