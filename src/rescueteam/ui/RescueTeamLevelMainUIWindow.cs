/*
 * Builds and wires the in-level HUD: on creation it instantiates the status panel, the bottom-left
 * and bottom-right button panels, the task panel, the inventory panel and the task info popup,
 * then connects each bottom-panel button to the window it opens. Two counters on the HUD are kept
 * current by listeners: the worker text follows worker-count events and the busy-workers logic
 * variable, and the task text follows task-count events. Listeners attached to logic variables are
 * removed through destroy handlers. initialize depends on onObjectCreated having created the
 * status panel, and both the status and task panels are laid out again when the screen size
 * changes.
 */
using System;
using System.Collections.Generic;
using App;
using Components;
using Core;
using Events;
using ni.animation;
using ni.events;
using ni.tween;
using ni.ui;
using ni.ui.alignment;
using ni.ui.levelui;
using ni.utils;
using ni.utils.calc;
using ni.utils.str;
using ni.utils.ui;
using ni.ui.windows.inventory;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.game.logic.workqueue;
using ni.ui.controls;
using UnityEngine;
using rescueteam.ui.panel;
using Entity = Core.Entity;

namespace rescueteam.ui{
        
    public class RescueTeamLevelMainUIWindow:LevelUIBase {

        /// <summary>
        /// Resource names passed to AnimatorRegistry.createFromJson or MeshAnimatorClass.build to
        /// instantiate the HUD's panels.
        /// </summary>
        static readonly Str str_LevelStatusPanelResName = Str.create("levelui.panel.statuspanel");
        static readonly Str str_LeftBottomPanelResName = Str.create("levelui.panel.leftbottom");
        static readonly Str str_RightBottomPanelResName = Str.create("levelui.panel.rightbottom");
        static readonly Str str_InventoryPanel = Str.create("inventory.panel");

        /// <summary>
        /// Slash-separated hierarchy paths resolved by findChildByHierarchyPath; each starts with
        /// the name of the bottom panel that holds the button, so the buttons can only be found
        /// after createGeneralPanels has added those panels.
        /// </summary>
        static readonly Str str_buildButtonName = Str.create("levelui.panel.leftbottom/levelui.button.buildwindow");
        static readonly Str str_buyWorkerButtonName = Str.create("levelui.panel.leftbottom/levelui.button.hirecats");
        /// <summary>
        /// Text key handed to the hire button as its disabled-state hover info; the button is
        /// disabled while the warehouse variable is not above zero.
        /// </summary>
        static readonly Str descriptionIfHasntBases = Str.create("%build_warehouse%");

        static readonly Str str_demolishButtonName = Str.create("levelui.panel.leftbottom/levelui.button.demolish");
     
        static readonly Str str_craftButtonName = Str.create("levelui.panel.rightbottom/levelui.button.craftwindow");
        static readonly Str str_mapButtonName = Str.create("levelui.panel.rightbottom/map.button");
        static readonly Str str_tasksButtonName = Str.create("levelui.panel.rightbottom/levelui.button.taskswindow");

        RescueTeamStatusPanel myLevelStatusPanel;
        rescueteam.ui.RescueTeamTaskPanel myRescueTeamTaskPanel;
        rescueteam.ui.panel.RescueTeamTaskInfoPopup myTaskInfoPopup;

        /// <summary>
        /// Vertical offset passed when placing the hire, craft and task windows beside the HUD.
        /// </summary>
        const float yOffsetForWindows = -1.6f;
        /// <summary>
        /// Z offset given to both bottom button panels when they are added. The left-bottom panel
        /// uses both left offsets below; the right-bottom panel reuses only the Y offset and uses
        /// +0.15 for X.
        /// </summary>
        public const float zOffsetButtonForWindows = -105f;
        public const float leftXOffsetForPanel = -0.15f;
        public const float leftYOffsetForPanel = -0.04f;

        /// <summary>
        /// Builds the status panel from its resource and adds it at z -0.05; its layout is attached
        /// later, in initialize.
        /// </summary>
        private void createLevelStatusPanel(){
            myLevelStatusPanel = AnimatorRegistry.createFromJson<RescueTeamStatusPanel>(str_LevelStatusPanelResName);
            this.addChild(myLevelStatusPanel, new Vector3(0f, 0f, -0.05f));
        }

        /// <summary>
        /// Takes the shared task info popup and anchors it to the task panel with a 0.24 vertical
        /// offset, so it must run after createGeneralPanels has assigned myRescueTeamTaskPanel;
        /// before that the layout would receive null.
        /// </summary>
        private void createTaskInfoPopup(){
            myTaskInfoPopup = rescueteam.ui.panel.RescueTeamTaskInfoPopupClass.getInstance();
            this.addChild(myTaskInfoPopup, new Vector3(0f, 0f, -0.05f));
            myTaskInfoPopup.addLayout(new CenterTopLayout(myTaskInfoPopup, myRescueTeamTaskPanel, ni.ui.alignment.Anchor.BOTTOM, 0f, 0.24f));
            myTaskInfoPopup.layout();
        }

        /// <summary>
        /// Adds the two bottom button panels in the left and right bottom corners, the shared task
        /// panel centred on the main app window's bottom edge, and the inventory panel on the right
        /// side. The inventory container inside the inventory panel is initialized right after the
        /// panel is built, before the panel is positioned.
        /// </summary>
        private void createGeneralPanels(){
            MeshAnimator leftBottomPanel = AnimatorRegistry.createFromJson<MeshAnimator>(str_LeftBottomPanelResName);
            this.addChild(leftBottomPanel, new Vector3(0,0,zOffsetButtonForWindows));
            placeWindowAtLeftBot(leftBottomPanel, leftXOffsetForPanel, leftYOffsetForPanel);

            MeshAnimator rightBottomPanel = AnimatorRegistry.createFromJson<MeshAnimator>(str_RightBottomPanelResName);
            this.addChild(rightBottomPanel, new Vector3(0,0,zOffsetButtonForWindows));
            placeWindowAtRightBot(rightBottomPanel, +0.15f, leftYOffsetForPanel);

            myRescueTeamTaskPanel = RescueTeamTaskPanelClass.getInstance();
            myRescueTeamTaskPanel.initialize();
            this.addChild(myRescueTeamTaskPanel, new Vector3(0f, 0f, -0.05f));
            myRescueTeamTaskPanel.addLayout(new CenterBottomLayout(myRescueTeamTaskPanel, GameContext.windowManager.MainAppWindow, Anchor.BOTTOM, 0, 0.3f));
            myRescueTeamTaskPanel.layout();

            MeshAnimator rightPanel = MeshAnimatorClass.build(str_InventoryPanel);
            this.addChild(rightPanel, new Vector3(0,0,-0.05f));
            rightPanel.findChildByNameAndTypeDeep<InventoryPanel>("inventoryContainer").initialize();
            placeWindowAtRight(rightPanel, -0.36f, 0);
        }

        /// <summary>
        /// Registers a destroy handler that calls hideNow on the shared level info popup, so
        /// destroying the HUD also hides the popup at once.
        /// </summary>
        protected void createLevelInfoPopup(){
            this.myLevelInfoPopup = LevelInfoPopupClass<RescueTeamLevelInfoPopup>.getInstance();
            addDestroyHandler(new HookHandler(delegate(){ myLevelInfoPopup.hideNow();}));

        }
        /// <summary>
        /// Order matters: the panels have to exist before the task info popup is anchored to the
        /// task panel, before buttons are looked up inside the bottom panels, and before the worker
        /// and task texts are searched for among the children.
        /// </summary>
        public override void onObjectCreated(){
            base.onObjectCreated();
            createLevelInfoPopup();
            createLevelStatusPanel();
            createGeneralPanels();
            createTaskInfoPopup();
            initializeButtons();
            initializeWorkersText();
            initializeTaskCount();
        }

        TextObjectTMP myWorkersTextObject;
        TextObjectTMP myTaskCount;

        /// <summary>
        /// Keeps the worker text current from two sources: WorkersAmountAtBaseChangedEvent for the
        /// worker role only, and value changes of the busy-workers logic variable. The variable
        /// listener's handle is released by a destroy handler, so the variable stops calling into
        /// this window after it is gone. The final call fills the text once without waiting for a
        /// change.
        /// </summary>
        private void initializeWorkersText(){
            myWorkersTextObject = this.findChildByNameAndTypeDeep<TextObjectTMP>("workerstext");

            listenEvents<WorkersAmountAtBaseChangedEvent>(delegate(WorkersAmountAtBaseChangedEvent evt){
                if(evt.ROLE == SystemStrings.str_worker){
                    updateWorkersCount();
                }
            });

            CalcVar workerValue = GameContext.logicManager.getVariable(SystemStrings.str_busyWorkers);

            ulong myWorkersFreeListenerHolder = GameContext.logicManager.getVariable(SystemStrings.str_busyWorkers).addValueListener(workerValueListener);

            addDestroyHandler(new HookHandler(delegate(){
                workerValue.removeValueListener(myWorkersFreeListenerHolder);
            }));

            updateWorkersCount();
        }

        /// <summary>
        /// Fills the task counter immediately and then refreshes it on each UpdateTasksCountEvent.
        /// </summary>
        private void initializeTaskCount(){
            myTaskCount = this.findChildByNameAndTypeDeep<TextObjectTMP>("taskCount");
            updateTaskCount();
            listenEvents<ni.ui.window.tasks.UpdateTasksCountEvent>(delegate(ni.ui.window.tasks.UpdateTasksCountEvent evt){
                updateTaskCount();
            });
        }

        protected void workerValueListener(CalcVar calcVar, float oldValue, float newValue){
            updateWorkersCount();
        }

        /// <summary>
        /// Counts the tasks of the current level that report isComplete and shows them against the
        /// total, e.g. 3 of 7 tasks complete gives formatFraction(3, 7). If the data model returns
        /// no task list for this level the text is left unchanged.
        /// </summary>
        protected void updateTaskCount(){
            List<ni.ui.window.tasks.Task> levelTasks = GameContext.GetBootManager().getGameDataModel().getLevelTasks(LevelObject.getLevelObject().getLevelNum());
            if(null != levelTasks){
                int size = levelTasks.Count;
                int activeTaskCount = 0;
                for(int i = 0; i < size; i++){
                    if(levelTasks[i].isComplete()){
                        activeTaskCount++;
                    }
                }

                myTaskCount.setTextAsIs(formatFraction(activeTaskCount, size));
            }
        }



        /// <summary>
        /// Shows CountAvailableWorkers over CountAllWorkers for the worker role; both are
        /// recomputed on every call rather than taken from the event or variable that triggered it.
        /// </summary>
        protected void updateWorkersCount(){
            int coloniesTechnicsCount = UnitWorkComponent.CountAllWorkers(SystemStrings.str_worker);
            int busyWorkersCount = UnitWorkComponent.CountAvailableWorkers(SystemStrings.str_worker);

            myWorkersTextObject.setTextAsIs(formatFraction(busyWorkersCount,coloniesTechnicsCount));
        }

        /// <summary>
        /// Both values are clamped to 0..99 before formatting and joined with a bar, so 150 of 200
        /// is shown as formatInt(99) + "|" + formatInt(99), and a negative value shows as 0.
        /// </summary>
        private String formatFraction(int numerator, int denominator){
            return StringUtils.formatInt(Mathf.Clamp(numerator,0,99)) + "|" + StringUtils.formatInt(Mathf.Clamp(denominator,0,99));
        }



        /// <summary>
        /// Each initializer looks up its button by hierarchy path and does nothing when the button
        /// is absent.
        /// </summary>
        private void initializeButtons(){
            initializeBuildButton();
            initializeBuyWorkerButton();
            initializeCraftButton();
            initializeTaskButton();
            initializeMapButton();
            initializeDemolishButton();
        }



        /// <summary>
        /// The window is fetched once and captured by the click handler, which fires a
        /// WindowSoundEvent before opening it. Unlike the hire, craft and task windows, this window
        /// is not added as a child or positioned here.
        /// </summary>
        private void initializeBuildButton(){
            ButtonControl buildButton = (ButtonControl) findChildByHierarchyPath(str_buildButtonName.String);
            if(null != buildButton){
                RescueTeamCreateBuildingWindow buildingWindow = RescueTeamCreateBuildingWindowClass.getInstance();
                buildButton.setListener(delegate(ButtonBaseControl btn){
                    GameContext.eventRouter.fireEvent(new WindowSoundEvent());
                    buildingWindow.openWindow();
                });

                UIUtils.addShowInfoPopupForButtons(buildButton, buildingWindow, Str.create("%levelBuildWindow%"),  Str.create("%levelBuildWindow_desc%"));
            }
        }

        /// <summary>
        /// The hire window is added as a child and placed at the left side with yOffsetForWindows
        /// before the click handler is attached.
        /// </summary>
        private void initializeBuyWorkerButton(){
            ButtonControl buyWorkerButton = (ButtonControl) findChildByHierarchyPath(str_buyWorkerButtonName.String);
            if(null != buyWorkerButton ){
                    BuyWorkerWindow buyWorkerWindow = BuyWorkerWindowClass.getInstance();
                    addChild(buyWorkerWindow, BaseObject.defaultChildPosition);
                    placeWindowAtLeftSide(buyWorkerWindow, 0, yOffsetForWindows);
                    
                    buyWorkerButton.setListener(delegate(ButtonBaseControl btn){
                        GameContext.eventRouter.fireEvent(new WindowSoundEvent());
                        buyWorkerWindow.openWindow();
                    });

                    setupBuyWorkerButtonListeners(buyWorkerButton);

                    UIUtils.addShowInfoPopupForButtons(buyWorkerButton, buyWorkerWindow, Str.create("%workerWindow%"),  Str.create("%workerWindow_desc%"));
            }
        }



        /// <summary>
        /// Ties the hire button's enabled state to the warehouse logic variable: enabled only while
        /// its value is above zero, so 0 disables it and 1 enables it. The value listener follows
        /// later changes and is removed when the button is destroyed; the LevelLoadedEvent handler
        /// re-reads the current value after a level load, but only when GameContext reports that
        /// loading has finished.
        /// </summary>
        private void setupBuyWorkerButtonListeners(ButtonControl buyWorkerButton){
            CalcVar warehouseVar = GameContext.logicManager.getVariable(RescueTeamStrings.str_warehouseBaseVar);
            buyWorkerButton.setDisabledInfoOnHover(SystemStrings.str_default, descriptionIfHasntBases);
            ulong buildBaseListener = warehouseVar.addValueListener(delegate(CalcVar calcVar, float oldValue, float newValue){
                buyWorkerButton.setButtonEnabled(newValue > 0);
            });

            buyWorkerButton.addDestroyHandler(new HookHandler(delegate(){
                warehouseVar.removeValueListener(buildBaseListener);
            }));

            listenEvents<LevelLoadedEvent>(delegate(LevelLoadedEvent evt){
                if(!GameContext.IsLoading()){
                    buyWorkerButton.setButtonEnabled(warehouseVar.getValue() > 0);
                }
            });
        }

        /// <summary>
        /// Clicking toggles demolish mode on the current level object, which is cast to
        /// EELevelObject. The highlight follows the mode events rather than the click:
        /// StartDemolishModeEvent adds a pulsing-brightness tween to the button's entity under the
        /// str_demolishHighlight key, and StopDemolishModeEvent removes it by the same key. No
        /// window is passed to the info popup.
        /// </summary>
        private void initializeDemolishButton(){
            ButtonControl demolishButton = (ButtonControl) findChildByHierarchyPath(str_demolishButtonName.String);
            if(null != demolishButton){
                    demolishButton.setListener(delegate(ButtonBaseControl btn){
                        EELevelObject levelObject = (EELevelObject) LevelObject.getLevelObject();
                        if(levelObject.isDemolishMode){
                            levelObject.stopDemolishMode();
                        } else {
                            levelObject.startDemolishMode();
                        }
                    });
                    UIUtils.addShowInfoPopupForButtons(demolishButton, null, Str.create("%demolitionWindow%"),  Str.create("%demolitionWindow_desc%"));

                    listenEvents<StartDemolishModeEvent>(delegate(StartDemolishModeEvent evt){
                        Entity cComp = demolishButton.getEntity();
                        ITween tween = TweenEffects.pulseBrightnessForSelectedMAEffect(cComp.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator(), false, 0.5f);
                        EntityUtils.addTweenToTweenComponent(cComp, SystemStrings.str_demolishHighlight, tween, false);
                        // Rewound before it is handed to TweenEngine so the pulse starts from its
                        // beginning.
                        tween.rewind();
                        TweenEngine.addTween(tween);
                    });

                    listenEvents<StopDemolishModeEvent>(delegate(StopDemolishModeEvent evt){
                        EntityUtils.removeTweenFromTweenComponent(demolishButton.getEntity(), SystemStrings.str_demolishHighlight, true);
                    });
            }
        }

        /// <summary>
        /// The craft window is initialized, added as a child and placed on the right side before
        /// the button is wired; its info popup uses the shop text keys.
        /// </summary>
        private void initializeCraftButton(){
            ButtonControl craftButton = (ButtonControl) findChildByHierarchyPath(str_craftButtonName.String);
            if(null != craftButton ){
                    CraftWindow craftWindow = CraftWindowClass.getInstance();
                    craftWindow.initialize();
                    addChild(craftWindow, BaseObject.defaultChildPosition);
                    placeWindowAtRightSide(craftWindow, 0, yOffsetForWindows);
                    
                    craftButton.setListener(delegate(ButtonBaseControl btn){
                        GameContext.eventRouter.fireEvent(new WindowSoundEvent());
                        craftWindow.openWindow();
                    });

                    UIUtils.addShowInfoPopupForButtons(craftButton, craftWindow, Str.create("%shopWindow%"),  Str.create("%shopWindow_desc%"));
            }
        }



        /// <summary>
        /// The map window is only fetched and opened here; it is not added as a child or positioned
        /// by this class.
        /// </summary>
        private void initializeMapButton(){
            ButtonControl mapButton = (ButtonControl) findChildByHierarchyPath(str_mapButtonName.String);
            if(null != mapButton){
                MapWindowNew mapWindowNew = MapWindowNewClass.getInstance();
                mapButton.setListener(delegate(ButtonBaseControl btn){
                                      GameContext.eventRouter.fireEvent(new WindowSoundEvent());
                                      mapWindowNew.openWindow();});
                
                UIUtils.addShowInfoPopupForButtons(mapButton, mapWindowNew, Str.create("%radarWindow%"),  Str.create("%levelRadarWindow_desc%"));
            }
        }

        /// <summary>
        /// The task window shares the right-side placement and vertical offset with the craft
        /// window.
        /// </summary>
        private void initializeTaskButton(){
            ButtonControl taskButton = (ButtonControl) findChildByHierarchyPath(str_tasksButtonName.String);
            if(null != taskButton ){
                RescueTeamTaskWindow taskWindow = RescueTeamTaskWindowClass.getInstance();
                addChild(taskWindow, BaseObject.defaultChildPosition);
                placeWindowAtRightSide(taskWindow, 0, yOffsetForWindows);

                taskButton.setListener(delegate(ButtonBaseControl btn){
                    GameContext.eventRouter.fireEvent(new WindowSoundEvent());
                    taskWindow.openWindow();
                });
                UIUtils.addShowInfoPopupForButtons(taskButton, taskWindow, Str.create("%taskWindow%"),  Str.create("%taskWindow_desc%"));
            }
        }



        /// <summary>
        /// Relies on onObjectCreated having created myLevelStatusPanel; the panel is centred on the
        /// main app window's top edge with a 0.64 offset argument.
        /// </summary>
        public override void initialize(){
            base.initialize();
            myLevelStatusPanel.initialize();
            myLevelStatusPanel.addLayout(new CenterTopLayout(myLevelStatusPanel, GameContext.windowManager.MainAppWindow, Anchor.TOP, 0.64f, 0.0f));
            myLevelStatusPanel.layout();
        }

        /// <summary>
        /// Hiding the UI also hides the level info popup, passing true; showing the UI does not
        /// reopen the popup.
        /// </summary>
        public override void showUI(bool isShow){
            base.showUI(isShow);
            myLevelStatusPanel.setActive(isShow);

            if (!isShow && null != myLevelInfoPopup){
                myLevelInfoPopup.hidePopup(true);
            }
        }

        /// <summary>
        /// Ignores resize events while the window is dead or not active through its hierarchy.
        /// Otherwise it re-runs the base resize handling and lays out again the two panels
        /// positioned relative to the main app window.
        /// </summary>
        protected override void onChangeScreenSize(SerializerEventOne evt){
            if (isAlive() && isActiveDeeply()){
                base.onChangeScreenSize(evt);
                myLevelStatusPanel.layout();
                myRescueTeamTaskPanel.layout();
            }
        }
    }
}
