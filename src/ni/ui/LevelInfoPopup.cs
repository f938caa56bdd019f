/*
 * Drives the hover information popup for a level entity: a title, a description, a cost row
 * listing the resources and workers a job needs, and a provide row listing what the entity yields.
 * showPopup records the entity and an optional anchor and asks PopupTiming to show the popup after
 * a delay. The show callback schedules a gameplay job and calls updatePopupInfo, which empties the
 * rows through clearPopup, refills them through onUpdateInformation, writes the texts, lays out
 * and places the window above the entity within the camera. Event listeners hide the popup when
 * the tracked entity changes or a window opens, and myIsShowEnabled follows the tutorial variable
 * and the pause state. Subclasses supply icons, the trader name, descriptions, colours and arrow
 * placement.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using ni.ui.controls;
using ni.animation.mesh;
using ni.ui.levelui;
using ni.utils.str;

using ni.game.logic;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic.conditions;
using ni.game.logic.features;
using ni.game.logic.actions.animation;
using ni.game.logic.workqueue;
using ni.events;
using ni.utils.ui;
using ni.utils.calc;
using ni.utils.math;
using ni.game.logic.actions;
using ni.utils;
using ni.algo.graph;
using ni.camera;

using App;
using Core;
using Components;
using Spots;
using Events;
using Entity = Core.Entity;

namespace ni.ui {
    public class LevelInfoPopup : MeshAnimator {
        /// <summary>
        /// Name of the feature checked on the descriptor to find a growth morph, whose target's
        /// return-to-base rewards are listed as "will provide".
        /// </summary>
        static readonly Str str_grow = Str.create("grow");
        protected static readonly NITextAlignmentOptions descriptionTextAlignment = NITextAlignmentOptions.Center;
        /// <summary>
        /// Font style passed to every text item added to the provide row; subclasses may return
        /// another style.
        /// </summary>
        virtual public Str str_ProvideFontStyle {
            get {
                return Str.create("InpopupProvideStyle");
            }
        }

        /// <summary>
        /// Default icon names for the cost and provide row labels, returned by CostIcon and
        /// ProvideIcon unless a subclass overrides them.
        /// </summary>
        static readonly Str myCostIconName = Str.create("wtpopupico2");
        static readonly Str myProvideIcon = Str.create("wtpopupico1");
        /// <summary>
        /// An entity whose mesh animator has this name skips the worker path check in
        /// fillLineRequiredResourcesAndWorkers.
        /// </summary>
        static readonly Str buttonName = Str.create("ButtonIcon");
        /// <summary>
        /// Localization key written into the attention text when no path from the worker base to
        /// the entity exists.
        /// </summary>
        static readonly Str pathBlockedKey = Str.create("%path_blocked%");

        protected MeshAnimator myBack = null;
        protected MeshAnimator myArrow = null;
        protected MeshAnimator myTitleBack = null;

        /// <summary>
        /// Cost row: the line animator, a label container holding the cost icon, and an item
        /// container that receives one control per resource or worker entry.
        /// </summary>
        protected MeshAnimator myCostLine = null;
        protected NIContainer myCostLabelContainer = null;
        protected IconTextContainer myCostItemContainer = null;

        /// <summary>
        /// Provide row, built like the cost row; its items come from return-to-base rewards,
        /// production, or trader features.
        /// </summary>
        protected MeshAnimator myProvideLine = null;
        protected NIContainer myProvideLabelContainer = null;
        protected IconTextContainer myProvideItemContainer = null;

        protected TextObjectTMP myTitle = null;
        /// <summary>
        /// Description chosen by updateDescription during onUpdateInformation and copied into
        /// myDescription right after it; clearPopup resets it to empty.
        /// </summary>
        Str myStrDescription = Str.Empty;
        protected TextObjectTMP myDescription = null;
        protected TextObjectTMP myTimerText = null;
        /// <summary>
        /// Each use in this class checks for null, so the popup works without an attention text;
        /// setPopupColor shows it only when there is a warning.
        /// </summary>
        protected TextObjectTMP myAttentionText = null;
        protected BaseObject myTimerContainer = null;
        protected ProgressBarCompositeAnimator myTimerProgressBar = null;

        /// <summary>
        /// Ids of scheduled jobs, with 0 meaning none: the first lives on jobProcessor (set by
        /// requeueUpdate), the second on gameplayProcessor (set by showPopup).
        /// </summary>
        int myFunctionJobTryUpdate = 0;
        int myUpdateInfoPopupJob = 0;

        /// <summary>
        /// Trader name passed to InfoPopupUtils.addCostItems; the base version logs at debug level
        /// and returns an empty Str.
        /// </summary>
        virtual protected Str Trader {
            get {
                GameContext.GetLogger(LogLevel.debug)?.Log("LevelInfoPopup, Не указано имя торговца");
                return Str.Empty;
            }
        }

        /// <summary>
        /// The entity the popup describes. Event handlers compare against it, and most refresh
        /// methods dereference it after clearPopup has confirmed it is non-null.
        /// </summary>
        protected Core.Entity myLastEntity = null;
        /// <summary>
        /// Explicit anchor for placement. A zero vector means "unset", and getLastEntityPosition
        /// then falls back to the entity transform.
        /// </summary>
        protected Vector3 myLastEntityPosition = new Vector3();

        /// <summary>
        /// Starts false, so nothing shows until the tutorial variable listener or enablePopup sets
        /// it. showPopup and showNow both check it.
        /// </summary>
        bool myIsShowEnabled = false;
        /// <summary>
        /// True only while a level is loaded outside editor mode; most handlers in listenEvents do
        /// nothing while it is false.
        /// </summary>
        bool myListenEvents = false;
        /// <summary>
        /// Set while a show is queued, so reposition calls without force are ignored until the show
        /// callback clears it.
        /// </summary>
        protected bool myRepositionLock = false;
        /// <summary>
        /// Chooses how onUpdateInformation fills the cost row: everything required, or only what is
        /// missing.
        /// </summary>
        protected LevelInfoPopupType myType = LevelInfoPopupType.RequiredResourcesAndWorkers;
        protected PopupTiming myPopupTiming = null;

        /// <summary>
        /// Margins in world units that isEnoughSpace keeps between the anchor and the camera's
        /// right, mirrored-left and top edges.
        /// </summary>
        const float testDeltaY = 1f;
        const float testDeltaX = 0.5f;

        virtual protected void listenEvents() {
            // After a level load, events are handled only when GameContext.EditorMode is false. After an
            // unload, they are always ignored.
            listenEvents<LevelLoadedEvent>((LevelLoadedEvent evt) => {
                cleanUp();
                this.myListenEvents = GameContext.EditorMode == false;
            });

            listenEvents<LevelUnLoadedEvent>((LevelUnLoadedEvent evt) => {
                cleanUp();
                this.myListenEvents = false;
            });

            // A check mark, an unbind, a removal or a show/hide of the tracked entity forces the
            // popup hidden.
            listenEvents<CheckMarkEvent>((CheckMarkEvent evt) => {
                if (this.myListenEvents == true && evt.targetEntity.getEntity().Equals(myLastEntity)) {
                    hidePopup(true);
                }
            });

            // Any window being added hides the popup, whichever entity it tracks.
            listenEvents<WindowAddedEvent>((WindowAddedEvent evt) => {
                if (this.myListenEvents == true) {
                    hidePopup(true);
                }
            });

            listenEvents<EntityBindEvent>((EntityBindEvent evt) => {
                if (this.myListenEvents == true && evt.myIsBind == false && evt.myEntity.getEntity().Equals(myLastEntity)) {
                    hidePopup(true);
                }
            });

            listenEvents<EntityRemovedEvent>((EntityRemovedEvent evt) => {
                if (this.myListenEvents == true && evt.myEntity.Equals(myLastEntity)) {
                    hidePopup(true);
                }
            });

            listenEvents<EntityShowHideEvent>((EntityShowHideEvent evt) => {
                if (this.myListenEvents == true && evt.myEntity.getEntity().Equals(myLastEntity)) {
                    hidePopup(true);
                }
            });

            // Not gated by myListenEvents: pausing turns showing off and hides the popup, and
            // unpausing turns showing back on.
            listenEvents<GameplayPauseEvent>((GameplayPauseEvent evt) => {
                enablePopup(!TimeManager.IsPaused);
                hidePopup(true);
            });

            // A click on a marked entity hides the popup without force and skips the refresh.
            // Otherwise a click on the tracked entity re-evaluates the popup type, and any click
            // queues a refresh.
            listenEvents<EntityClickEvent>((EntityClickEvent evt) => {
                if (CheckMarks.isEntityMarked(evt.myEntity)) {
                    hidePopup();
                    return;
                }

                if (this.myListenEvents == true && evt.myEntity.getEntity().Equals(myLastEntity)) {
                    setPopupType();
                }

                requeueUpdate();
            });

            // The tutorial variable defaults to 0. Its listener enables showing when the new value
            // is 0 or less and disables it above 0, for example 1 → hidden.
            CalcVar tutorialVar = GameContext.logicManager.getVariable(SystemStrings.str_IsTutorialActive, 0f);
            ulong tutorialVarListenerId = tutorialVar.addValueListener((CalcVar calcVar, float oldValue, float newValue) => {
                myIsShowEnabled = TypeConvert.asFloat(newValue) <= 0;
            });

            // On destroy, the listener is detached before cleanUp so a later variable change
            // cannot touch this popup.
            addDestroyHandler(() => {
                tutorialVar.removeValueListener(tutorialVarListenerId);
                cleanUp();
            });
        }

        /// <summary>
        /// Handlers are registered first, and myPopupTiming must exist before any handler runs,
        /// because hidePopup and cleanUp use it without a null check. findControls must run before
        /// any refresh, since clearPopup and updatePopupInfo use the controls it resolves.
        /// </summary>
        public override void onObjectCreated() {
            this.listenEvents();

            myPopupTiming = new PopupTiming(this, ConfigConstants.LevelInfoPopupShowTimeout(), ConfigConstants.LevelInfoPopupHideTimeout(), 0.1f);

            base.onObjectCreated();
            setCalcVars(null);
            findControls();
            clearColliders();
        }

        /// <summary>
        /// Hook for clearing hover colliders at creation; the base version removes all of them.
        /// </summary>
        protected virtual void clearColliders() {
            fullClearHoverColliders();
        }

        /// <summary>
        /// Refills the rows for myLastEntity and sets myStrDescription. Its caller updatePopupInfo
        /// has already emptied the rows and checked that the entity is non-null. It returns early
        /// when the entity has no descriptor component, which leaves both rows empty and the
        /// description unchanged.
        /// </summary>
        protected virtual void onUpdateInformation() {
            GameObjectDescriptorComponent noa_bindComponent = myLastEntity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            if (noa_bindComponent == null) {
                return;
            }

            GameObjectDescriptor gameObjectDescriptor = noa_bindComponent.GetGameObjectDescriptor();

            ActorWorkFeature actorWorkFeature = (ActorWorkFeature)gameObjectDescriptor.getFeature(SystemStrings.str_actorWork);

            // Получаем фичу ReturnedToBase из ActorWorkFeature
            ReturnToBaseFeature returnedToBaseFeature = null;
            if (actorWorkFeature != null) {
                returnedToBaseFeature = (ReturnToBaseFeature)actorWorkFeature.getReturnedToBaseFeature();
            }

            IReadOnlyList<CalcVar> costList = null;
            if (actorWorkFeature != null) {
                costList = actorWorkFeature.getCost();
            }

            // The "not enough" view uses the unfiltered cost list and shows only what is missing.
            // The normal view drops invisible resources first.
            if (myType == LevelInfoPopupType.NotEnoughResourcesAndWorkers) {
                fillLineNotEnoughResourcesAndWorkers(costList, actorWorkFeature);
            } else {
                IReadOnlyList<CalcVar> costListWithoutInvisibleResources = InfoPopupUtils.getFilteredCostList(costList);
                fillLineRequiredResourcesAndWorkers(costListWithoutInvisibleResources, actorWorkFeature);
            }

            BlackboardComponent blackboardComponent = myLastEntity.getComponent<BlackboardComponent>(BlackboardComponent.index);
            updateDescription(blackboardComponent, actorWorkFeature, gameObjectDescriptor);

            // The provide row is filled only in the required view, from several sources appended
            // in this order.
            if (myType == LevelInfoPopupType.RequiredResourcesAndWorkers) {
                addReturnToBaseInfo(returnedToBaseFeature, "%resources_provides%");

                // профайл в информационном попапе
                ProductionFeature productionFeature = gameObjectDescriptor.getFeature(ProductionFeatureName) as ProductionFeature;
                if (productionFeature != null) {
                    fillResourcesProvidesLine(productionFeature);
                }

                if (actorWorkFeature != null) {
                    // When work starts with a mesh morph, the morph target's descriptor is found
                    // through a binding key built from the name, the morph sequence and the object
                    // name. Trader features of the target take precedence over its production.
                    ChangeMeshAnimator morphOnWorkAction = actorWorkFeature.getActionBeforeWorkTargetByType(SystemStrings.str_changeMeshAnimator) as ChangeMeshAnimator;
                    if (morphOnWorkAction != null) {
                        Str key = GameObjectDescriptorManager.createBindingKey(gameObjectDescriptor.getName().String, morphOnWorkAction.getSequence().String, gameObjectDescriptor.getObjName().String);
                        GameObjectDescriptor childDescriptor = GameContext.gameObjectDescriptorManager.getGameObjectDescriptor(key);
                        if (childDescriptor != null) {
                            if (fillWillProvideLineTrader(childDescriptor) == false) {
                                ProductionFeature childProductionFeature = (ProductionFeature)childDescriptor.getFeature(ProductionFeatureName);
                                if (childProductionFeature != null) {
                                    fillResourcesProvidesLine(childProductionFeature);
                                }
                            }
                        }
                    } else {
                        // Without a morph, the provide row uses the return-to-base rewards of the
                        // object that completed work creates.
                        FeatureBase workCompletedFeature = actorWorkFeature.getWorkCompletedFeature();
                        if (workCompletedFeature != null) {
                            CreateObjectAction createObjectAction = (CreateObjectAction)workCompletedFeature.getActionByType(SystemStrings.str_createObject);
                            if (createObjectAction != null) {
                                Str bindingKey = createObjectAction.getEntityBindingKey();
                                GameObjectDescriptor createObjectDescriptor = GameContext.gameObjectDescriptorManager.getGameObjectDescriptor(bindingKey);
                                if (createObjectDescriptor != null) {
                                    ActorWorkFeature feature = (ActorWorkFeature)createObjectDescriptor.getFeature(SystemStrings.str_actorWork);
                                    if (feature != null) {
                                        ReturnToBaseFeature returnToBaseFeature = (ReturnToBaseFeature)feature.getReturnedToBaseFeature();
                                        addReturnToBaseInfo(returnToBaseFeature, "%will_provide%");
                                    }
                                }
                            }
                        }
                    }
                }

                // A growth feature with a morph adds the return-to-base rewards of the grown
                // descriptor, after anything added above.
                FeatureBase growFeature = gameObjectDescriptor.getFeature(str_grow);
                if (growFeature != null) {
                    ChangeMeshAnimator morphOnWorkAction = (ChangeMeshAnimator)growFeature.getActionByType(SystemStrings.str_changeMeshAnimator);
                    if (morphOnWorkAction != null) {
                        Str key = GameObjectDescriptorManager.createBindingKey(gameObjectDescriptor.getName().String, morphOnWorkAction.getSequence().String, gameObjectDescriptor.getObjName().String);
                        GameObjectDescriptor childDescriptor = GameContext.gameObjectDescriptorManager.getGameObjectDescriptor(key);
                        if (childDescriptor != null) {
                            ActorWorkFeature childActorWorkFeature = (ActorWorkFeature)childDescriptor.getFeature(SystemStrings.str_actorWork);
                            if (childActorWorkFeature != null) {
                                ReturnToBaseFeature childReturnToBaseFeature = (ReturnToBaseFeature)childActorWorkFeature.getReturnedToBaseFeature();
                                addReturnToBaseInfo(childReturnToBaseFeature, "%will_provide%");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one provide item per variable of the first change-variables action, unless the
        /// feature is null or hidden in popups. Each value is truncated to an int, so 2.7 shows
        /// "2".
        /// </summary>
        void addReturnToBaseInfo(ReturnToBaseFeature returnedToBaseFeature, string presentationName) {
            if (returnedToBaseFeature != null && returnedToBaseFeature.HideInPopup == false) {
                ActionBase changeVariablesAction = returnedToBaseFeature.getActionByType(SystemStrings.str_changeVariables);
                if (changeVariablesAction != null) {
                    List<CalcVar> variables = ((ChangeVariablesAction)changeVariablesAction).myVariables;
                    if (variables.Count > 0) {
                        for (int i = 0; i < variables.Count; i++) {
                            IconTextControl resourceItem = myProvideItemContainer.addItem();
                            Str res_icon = LogicHelper.getIconName(variables[i].getName());
                            resourceItem.setIcon(res_icon);
                            resourceItem.setText(((int)variables[i].getValue()).ToString(), str_ProvideFontStyle);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes hover colliders before showing. The popup is activated only when showing is
        /// enabled, so a disabled popup stays hidden.
        /// </summary>
        virtual public void showNow() {
            fullClearHoverColliders();
            if (myIsShowEnabled == true) {
                setActive(true);
            }
        }

        virtual public void hideNow() {
            setActive(false);
        }

        /// <summary>
        /// Throws unless a subclass overrides it.
        /// </summary>
        virtual public Str getSpecialResIconName(SpecialResource resourceName) {
            throw new NotImplementedException("Please, override method");
        }

        /// <summary>
        /// Resolves the named child controls and clears their text. Both label containers get the
        /// width of the wider icon so the cost and provide items start at the same x. For example,
        /// widths of 40 and 32 both become 40.
        /// </summary>
        virtual protected void findControls() {
            MeshAnimator content = findChildByNameAndTypeDeep<MeshAnimator>("content");
            findChildByNameAndTypeDeep<MeshAnimator>("titleBack");
            myTitle = findChildByNameAndTypeDeep<TextObjectTMP>("title");
            myTitle.setTextAsIs(string.Empty);

            MeshAnimator description = content.findChildByNameAndTypeDeep<MeshAnimator>("description");
            myDescription = description.findChildByNameAndTypeDeep<TextObjectTMP>("description");
            myDescription.setAlignment(descriptionTextAlignment);
            myDescription.setTextAsIs(string.Empty);

            myCostLine = content.findChildByNameAndTypeDeep<MeshAnimator>("cost");
            myCostLabelContainer = myCostLine.findChildByNameAndTypeDeep<NIContainer>("iconContainer");
            myCostItemContainer = myCostLine.findChildByNameAndTypeDeep<IconTextContainer>("itemsContainer");

            float costIconWidth = UIUtils.createIcon(myCostLabelContainer, CostIcon).getWindowWidth();

            myProvideLine = content.findChildByNameAndTypeDeep<MeshAnimator>("provide");
            myProvideLabelContainer = myProvideLine.findChildByNameAndTypeDeep<NIContainer>("iconContainer");
            myProvideItemContainer = myProvideLine.findChildByNameAndTypeDeep<IconTextContainer>("itemsContainer");

            float provideIconWidth = UIUtils.createIcon(myProvideLabelContainer, ProvideIcon).getWindowWidth();

            if (costIconWidth > provideIconWidth) {
                myCostLabelContainer.setWindowWidth(costIconWidth);
                myProvideLabelContainer.setWindowWidth(costIconWidth);
            } else {
                myCostLabelContainer.setWindowWidth(provideIconWidth);
                myProvideLabelContainer.setWindowWidth(provideIconWidth);
            }
        }

        virtual protected Str CostIcon {
            get {
                return myCostIconName;
            }
        }

        virtual protected Str ProvideIcon {
            get {
                return myProvideIcon;
            }
        }

        virtual protected Str ProductionFeatureName {
            get {
                return SystemStrings.str_productionFeature;
            }
        }

        /// <summary>
        /// Cancels a pending try-update job and schedules a new one with a delay of 100, so a burst
        /// of clicks leads to one refresh. The refresh runs only while the popup is active.
        /// </summary>
        public void requeueUpdate() {
            if (myFunctionJobTryUpdate > 0) {
                GameContext.jobProcessor.Cancel(myFunctionJobTryUpdate);
                myFunctionJobTryUpdate = 0;
            }

            myFunctionJobTryUpdate = GameContext.jobProcessor.Schedule(100, () => {
                if (isActive()) {
                    // When timing locks updates, the callback returns before clearing the id, so
                    // the id stays recorded and the next requeueUpdate cancels it.
                    if (myPopupTiming.LockUpdates) {
                        return;
                    }
                    updatePopupInfo();
                }

                GameContext.jobProcessor.Cancel(myFunctionJobTryUpdate);
                myFunctionJobTryUpdate = 0;
            }, "123", true);
        }

        /// <summary>
        /// Chooses the required view when the current cost and actors can be met, and the "not
        /// enough" view otherwise.
        /// </summary>
        public void setPopupType() {
            // тип попапа
            if (isEnoughResourcesAndWorkersToWorkWithMyLastEntity()) {
                myType = LevelInfoPopupType.RequiredResourcesAndWorkers;
            } else {
                myType = LevelInfoPopupType.NotEnoughResourcesAndWorkers;
            }
        }

        /// <summary>
        /// Hook for styling the cost items; the base version does nothing.
        /// </summary>
        virtual protected void setCostItemView(IconTextContainer container, bool isEnoughRes) {

        }

        /// <summary>
        /// Uses back sequence 0 when the resource is sufficient and 1 when it is not. Does nothing
        /// when the control has no back.
        /// </summary>
        virtual public void setCostBackSequence(IconTextControl iconTextControl, bool isEnoughRes) {
            MeshAnimator back = iconTextControl.getBack();
            if (back != null) {
                back.setSequence(isEnoughRes ? 0 : 1);
            }
        }

        /// <summary>
        /// The base version handles only the warning. The attention text is shown, and counts for
        /// resizing, only when hasWarning is true. The other flags are for overrides.
        /// </summary>
        virtual protected void setPopupColor(bool isEnoughRes, bool isNeedRes = true, bool hasWarning = false) {
            if (myAttentionText != null) {
                myAttentionText.IgnoredChildForResize = !hasWarning;
                myAttentionText.setActive(hasWarning);
            }
        }

        /// <summary>
        /// Drops any queued show or hide, then forces a hide. Used on level load, level unload and
        /// destroy.
        /// </summary>
        void cleanUp() {
            myPopupTiming.destroy();
            hidePopup(true);
        }

        /// <summary>
        /// Only changes the flag; a popup that is already visible stays until it is hidden.
        /// </summary>
        public void enablePopup(bool isEnabled) {
            myIsShowEnabled = isEnabled;
        }

        // Прячет попапа
        protected void _hidePopup() {
            hideNow();
        }

        /// <summary>
        /// Stops the periodic update job, lets PopupTiming hide the popup (at once when forced,
        /// otherwise after hideTimeOut), and removes the selectors that mark objects lacking
        /// resources.
        /// </summary>
        public void hidePopup(bool forcedHide = false, int hideTimeOut = -1) {
            cancelUpdateDataJobs();
            myPopupTiming.queueHidePopup(forcedHide, _hidePopup, hideTimeOut);

            InfoPopupUtils.removeSelectorsFromNotEnoughObjects();
        }

        /// <summary>
        /// Does nothing when no entity is tracked. clearPopup empties the description and rows but
        /// not the title, so an empty title argument leaves the previous title in place. With a
        /// cost profile, the colour follows whether the cost can be paid. Without one, the popup is
        /// shown as needing nothing.
        /// </summary>
        public void setupMapInfoPopup(Str title, Str description, KeyedRegistry<Str, int> costInProfile = null, KeyedRegistry<SpecialResource, int> profitInProfile = null) {
            if (this.clearPopup()) {
                return;
            }

            if (!Str.isNullOrEmpty(title)) {
                myTitle.setText(title.String);
            }
            if (!Str.isNullOrEmpty(description)) {
                myDescription.setText(description.String);
            }

            if (costInProfile != null) {
                InfoPopupUtils.addCostToLine(this, myCostItemContainer, costInProfile, out bool res);
                setPopupColor(res);
            } else {
                setPopupColor(true, false);
            }

            if (profitInProfile != null) {
                InfoPopupUtils.addProfitToLine(this, myProvideItemContainer, profitInProfile, 0.7f, false);
            }

            showContainers();
            layout();
            reposition(true);
        }

        /// <summary>
        /// Unlike showPopup, this ignores myIsShowEnabled, leaves the popup type alone and
        /// activates with setActive rather than showNow. With showImmediately the setup runs
        /// through PopupTiming. Otherwise it runs synchronously right here.
        /// </summary>
        public void showPopupOnMap(Core.Entity entity, Str title, Str description, KeyedRegistry<Str, int> costInProfile = null, KeyedRegistry<SpecialResource, int> profitInProfile = null, bool showImmediately = false) {
            cancelUpdateDataJobs();

            myLastEntity = entity;

            myRepositionLock = true;
            if (showImmediately) {
                myPopupTiming.queueShowPopup(() => {
                    myRepositionLock = false;
                    setupMapInfoPopup(title, description, costInProfile, profitInProfile);
                    setActive(true);
                }, _hidePopup, -1, false);
            } else {
                // A hide still queued by the previous hover's leave would hide this popup again.
                myPopupTiming.destroy();
                myRepositionLock = false;
                setupMapInfoPopup(title, description, costInProfile, profitInProfile);
                setActive(true);
            }
        }

        /// <summary>
        /// Queues a title-and-description popup. The setPopupColor call after setup replaces the
        /// colour chosen there: the disabled state shows as not enough and needed.
        /// </summary>
        public void showPopupWithTitleAndDescription(Core.Entity entity, Str title, Str description, Vector3 position = new Vector3(), bool isDisabledState = false) {
            cancelUpdateDataJobs();

            myLastEntityPosition = position;
            myLastEntity = entity;

            myRepositionLock = true;
            myPopupTiming.queueShowPopup(() => {
                myRepositionLock = false;
                setupMapInfoPopup(title, description);
                setPopupColor(!isDisabledState, isDisabledState);
                setActive(true);
            }, _hidePopup, -1, false);
        }

        // Показывает попап, и выполняет все проверки
        public void showPopup(Core.Entity entity, Vector3 position = new Vector3(), int showTimeOut = -1) {
            // Returns without queuing anything while showing is disabled. The type is reset to the
            // required view, and it changes only when a click calls setPopupType.
            if (myIsShowEnabled == false) {
                return;
            }

            myType = LevelInfoPopupType.RequiredResourcesAndWorkers;
            cancelUpdateDataJobs();

            myLastEntityPosition = position;
            myLastEntity = entity;

            myRepositionLock = true;
            myPopupTiming.queueShowPopup(() => {
                // The show callback starts the periodic refresh before the first fill.
                // updatePopupInfo repositions with force, so the lock still set here does not
                // block it.
                myUpdateInfoPopupJob = GameContext.gameplayProcessor.Schedule((long)ConfigConstants.LevelInfoPopupUpdateTime(), infoPopupUpdater, "UpdateInfoPopupJob", true);
                updatePopupInfo();
                myRepositionLock = false;

                // When the anchor is too close to the camera edges the popup is not shown, but the
                // refresh job stays scheduled until the next hide or show.
                if (isEnoughSpace() == false) {
                    return;
                }

                showNow();
            }, _hidePopup, showTimeOut, false);
        }

        /// <summary>
        /// Named method used as the callback of the job scheduled in showPopup.
        /// </summary>
        void infoPopupUpdater() {
            updatePopupInfo();
        }

        /// <summary>
        /// Cancels only the gameplay refresh job. A job scheduled by requeueUpdate is left alone.
        /// </summary>
        protected void cancelUpdateDataJobs() {
            if (myUpdateInfoPopupJob > 0) {
                GameContext.gameplayProcessor.Cancel(myUpdateInfoPopupJob);
                myUpdateInfoPopupJob = 0;
            }
        }

        /// <summary>
        /// Throws unless overridden. It is called only when addActorItems reports a non-empty
        /// description about missing workers.
        /// </summary>
        virtual protected Str getDescriptionIfNoWorkers(Str role) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Fills the cost row with the filtered resources and the actor roles, tracking whether
        /// each group is sufficient, and picks the popup colour. The attention text is always
        /// rewritten at the end: empty when nothing applies, the missing-worker description, or the
        /// path-blocked key.
        /// </summary>
        void fillLineRequiredResourcesAndWorkers(IReadOnlyList<CalcVar> costListWithoutInvisibleResources, ActorWorkFeature actorWorkFeature) {
            bool costIsEnough = true;
            bool actorsIsEnough = true;
            List<LineItem> costItems = LineItem.getList();
            bool isCostListNotEmpty = costListWithoutInvisibleResources != null && costListWithoutInvisibleResources.Count > 0;
            bool isActorListNotEmpty = actorWorkFeature != null && actorWorkFeature.getActorRoles().Count > 0;
            if (isCostListNotEmpty) {
                InfoPopupUtils.addCostItems(costListWithoutInvisibleResources, costItems, Trader, out costIsEnough);
            }
            string description = string.Empty;
            if (isActorListNotEmpty) {
                InfoPopupUtils.addActorItems(actorWorkFeature, costItems, out actorsIsEnough, out Str strDescription);
                if (Str.isNullOrEmpty(strDescription) == false) {
                    description = getDescriptionIfNoWorkers(strDescription).String;
                }
            }

            // When neither resources nor actors are listed, the popup is shown as needing nothing
            // and the warning is hidden.
            if (isCostListNotEmpty || isActorListNotEmpty) {
                InfoPopupUtils.addToLine(this, myCostItemContainer, costItems);
                // For the named button entity no path check runs and no warning is shown, although
                // a missing-worker description is still written into the hidden attention text.
                if (myLastEntity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator().getName() == buttonName) {
                    setPopupColor(costIsEnough && actorsIsEnough, true);
                } else {
                    // The path check runs only when workers are needed. A blocked path replaces
                    // any missing-worker description with the path-blocked key.
                    if (isActorListNotEmpty && PathFinderServer.isPathExist(WorkerBaseComponent.GetWorkerBaseEntity(SystemStrings.str_worker), myLastEntity, 0, null, true) == false) {
                        description = pathBlockedKey.String;
                    }

                    setPopupColor(costIsEnough && actorsIsEnough, true, !string.IsNullOrEmpty(description));
                } 
                
            } else {
                setPopupColor(true, false);
            }

            if (myAttentionText != null) {
                myAttentionText.setText(description);
            }
        }

        /// <summary>
        /// Lists only the missing resources and missing actors, then styles the items as
        /// insufficient. The colour is not changed here.
        /// </summary>
        void fillLineNotEnoughResourcesAndWorkers(IReadOnlyList<CalcVar> costList, ActorWorkFeature actorWorkFeature) {
            if (costList != null) {
                IReadOnlyList<CalcVar> notEnoughResourcesList = InfoPopupUtils.getNotEnoughResourcesList(costList);
                InfoPopupUtils.addMissingCostInfoToLine(myCostItemContainer, notEnoughResourcesList);
            }
            if (actorWorkFeature != null) {
                InfoPopupUtils.addMissingActorsInfoToLine(myCostItemContainer, actorWorkFeature);
            }
            setCostItemView(myCostItemContainer, false);
        }

        /// <summary>
        /// Priority: a description string on the entity blackboard, then the actor-work description
        /// when there are enough workers, otherwise the not-enough-workers text, then the
        /// descriptor's own description. A non-null blackboard value wins even when it is empty.
        /// </summary>
        void updateDescription(BlackboardComponent bb, ActorWorkFeature actorWorkFeature, GameObjectDescriptor descriptor) {
            Str entityDescription = null;
            if (bb != null) {
                entityDescription = bb.GetStr(SystemStrings.str_descriptionText);
            }

            if (entityDescription != null) {
                myStrDescription = entityDescription;
                return;
            }

            if (actorWorkFeature != null) {
                if (actorWorkFeature.isEnoughWorkers() == true) {
                    myStrDescription = actorWorkFeature.getDescription();
                } else {
                    myStrDescription = SystemStrings.str_notEnoughWorkers;
                }
            } else {
                myStrDescription = descriptor.getDescription();
            }
        }

        /// <summary>
        /// Order matters here. clearPopup empties the rows so onUpdateInformation appends to fresh
        /// containers, the description text is written only after onUpdateInformation has chosen
        /// it, and layout runs before reposition because placement uses the laid-out width and
        /// height.
        /// </summary>
        void updatePopupInfo() {
            if (this.clearPopup()) {
                return;
            }

            // информация которая меняется
            onUpdateInformation();

            fullClearHoverColliders();

            // статическая инфа
            myTitle.setText(EntityUtils.getLocalizedName(myLastEntity));
            myDescription.setText(myStrDescription.String);

            showContainers();
            layout();
            reposition(true);
        }

        /// <summary>
        /// Only rows that received at least one item become active and take part in resizing.
        /// clearPopup has already hidden both rows.
        /// </summary>
        virtual protected void showContainers() {
            if (myCostItemContainer.getChildren().GetCount() > 0) {
                myCostLine.setActive(true);
                myCostLine.IgnoredChildForResize = false;
            }

            if (myProvideItemContainer.getChildren().GetCount() > 0) {
                myProvideLine.setActive(true);
                myProvideLine.IgnoredChildForResize = false;
            }
        }

        /// <summary>
        /// Reacts only to a failed ifWorkerParked condition on the tracked entity. Other entities
        /// and other condition types return at once.
        /// </summary>
        public void updatePopupInfo(Core.Entity entity, ConditionType type) {
            if (!entity.Equals(myLastEntity)) { return; }

            if (type == ConditionType.ifWorkerParked) {
                myStrDescription = SystemStrings.str_cantDestroyBase;
            } else {
                return;
            }

            updatePopupInfo();
            GameContext.GetLogger(LogLevel.debug)?.Log("Не выполнился кондишен:" + type.ToString());
        }

        /// <summary>
        /// Returns false when the anchor is within testDeltaX of the right edge, of the left edge
        /// taken as the mirror of the right, or within testDeltaY of the top. For example, with
        /// right.x 10 and anchor x -9.7: -10 - (-9.7) = -0.3 &gt; -0.5, so there is not enough
        /// space.
        /// </summary>
        bool isEnoughSpace() {
            Vector2 cameraTopRightPoint = CameraUtils.getRightTopPoint();
            Vector3 lastEntityPosition = getLastEntityPosition();
            if (cameraTopRightPoint.x - lastEntityPosition.x < testDeltaX || (-cameraTopRightPoint.x) - lastEntityPosition.x > -testDeltaX
                || cameraTopRightPoint.y - lastEntityPosition.y < testDeltaY) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Places the window above the entity: y is the anchor y plus the top of the hotzone bounds
        /// (scaled by the level's y scale when the object sits directly under the level) plus the
        /// window height. x is centred on the anchor and then clamped. The arrow receives the
        /// clamping offset, for example desired -12 clamped to -10 gives -2.
        /// </summary>
        public void reposition(bool force = false) {
            if (!force && myRepositionLock) {
                return;
            }

            EntityTransform entityTransform = myLastEntity.getComponent<EntityTransform>(EntityTransform.index);
            if (entityTransform != null) {
                Vector3 lastEntityPosition = getLastEntityPosition();

                Bounds entityFrameBounds;
                BaseObject bo = entityTransform.GetBaseObject();
                // Without a hotzone, the object's largest bounds are used and a debug message is
                // logged.
                BaseObject hotzone = bo.getPartByType(PartTypeEnum.hotzone);
                if (hotzone != null) {
                    entityFrameBounds = hotzone.calculateFrameAABB();
                } else {
                    GameContext.GetLogger(LogLevel.debug)?.Log("red", "У объекта:" + bo.getName() + " нету хотзоны");
                    entityFrameBounds = bo.calculateMaxAABB();
                }

                LevelObject level = LevelObject.getLevelObject();

                float yPosition;
                if (level != null && bo.Parent is LevelObject) {
                    yPosition = lastEntityPosition.y + entityFrameBounds.max.y * level.transform.localScale.y + getWindowHeight();
                } else {
                    yPosition = lastEntityPosition.y + entityFrameBounds.max.y + getWindowHeight();
                }

                float desiredXPosition = lastEntityPosition.x - getWindowWidth() / 2;
                float xPosition = clampX(desiredXPosition);
                transform.position = new Vector3(xPosition, clampY(yPosition), transform.position.z);
                // Keeps the transform data component in step with the new local position.
                TransformDataComponent.SetPosition(transform.localPosition);
                setArrowPosition(desiredXPosition - xPosition);
            }
        }

        /// <summary>
        /// Adds a single provide item that combines automatic and item production as "value
        /// (seconds time-word)", joined by " + " when both are on. For example, 5 every 30.7 s plus
        /// 1 every 60 s gives "5 (30 …) + 1 (60 …)". The icon belongs to the last variable used, so
        /// it is the item's when both are on.
        /// </summary>
        protected virtual void fillResourcesProvidesLine(ProductionFeature productionFeature) {
            if (productionFeature.isItemProductionEnabled == false && productionFeature.isAutoProductionEnabled == false) {
                return;
            }

            string timeLine = GameContext.locale.GetString(SystemStrings.str_timeWordLocale);
            CalcVar variable = null;
            StringBuilder line = new StringBuilder();

            if (productionFeature.isAutoProductionEnabled) {
                List<CalcVar> autoVariables = productionFeature.myAutoProductionVariables;
                // Periods come from the entity's current timers, so they reflect this entity
                // rather than the descriptor defaults.
                float autoPeriodInSeconds = productionFeature.getAutoTimerTweenTimeInSeconds(myLastEntity);
                variable = autoVariables[0];
                line.Append(autoVariables[0].getValue().ToString() + " (" + ((int)autoPeriodInSeconds).ToString() + " " + timeLine + ")");
            }

            if (productionFeature.isItemProductionEnabled) {
                List<CalcVar> itemVariables = new List<CalcVar>();
                float itemPeriodInSeconds = productionFeature.getItemTimerTweenTimeInSeconds(myLastEntity);
                InfoPopupUtils.getVariablesForProducedItem(GameContext.gameObjectDescriptorManager.getDescriptor(productionFeature.getItemProductionItemName()), itemVariables);
                variable = itemVariables[0];
                if (productionFeature.isAutoProductionEnabled) {
                    line.Append(" + ");
                }

                line.Append(itemVariables[0].getValue().ToString() + " (" + ((int)itemPeriodInSeconds).ToString() + " " + timeLine + ")");
            }

            if (variable == null) {
                return;
            }

            IconTextControl resourceItem = myProvideItemContainer.addItem();
            resourceItem.setIcon(LogicHelper.getIconName(variable.getName()));
            resourceItem.setText(line.ToString(), str_ProvideFontStyle);
        }

        /// <summary>
        /// Same row as fillResourcesProvidesLine, but built from descriptor data. Periods are read
        /// in milliseconds, divided by 1000, and multiplied by the role's production coefficient
        /// when it is positive. For example, 45000 ms with coefficient 0.5 shows 22. Returns true
        /// when a row was added. The feature is looked up by the fixed name rather than
        /// ProductionFeatureName.
        /// </summary>
        protected bool addWillProvideProduction(int lineIndex, GameObjectDescriptor gameObjectDescriptor) {
            ProductionFeature productionFeature = (ProductionFeature)gameObjectDescriptor.getFeature(SystemStrings.str_productionFeature);
            if (productionFeature == null) {
                return false;
            }

            if (productionFeature.isItemProductionEnabled == false && productionFeature.isAutoProductionEnabled == false) {
                return false;
            }

            float productionCoeff = GameplayCoefficientsManager.getProductionTimeCoefficient(gameObjectDescriptor.getRole());

            string timeLine = GameContext.locale.GetString(SystemStrings.str_timeWordLocale);
            CalcVar variable = null;
            StringBuilder line = new StringBuilder();

            if (productionFeature.isAutoProductionEnabled) {
                List<CalcVar> autoVariables = productionFeature.myAutoProductionVariables;
                float autoPeriodInSeconds = productionFeature.autoProductionPeriod / 1000f;
                if (productionCoeff > 0) {
                    autoPeriodInSeconds = autoPeriodInSeconds * productionCoeff;
                }
                variable = autoVariables[0];
                line.Append(autoVariables[0].getValue().ToString() + " (" + ((int)autoPeriodInSeconds).ToString() + " " + timeLine + ")");
            }

            if (productionFeature.isItemProductionEnabled) {
                List<CalcVar> itemVariables = new List<CalcVar>();
                float itemPeriodInSeconds = productionFeature.itemProductionPeriod / 1000f;
                InfoPopupUtils.getVariablesForProducedItem(GameContext.gameObjectDescriptorManager.getDescriptor(productionFeature.getItemProductionItemName()), itemVariables);
                if (productionCoeff > 0) {
                    itemPeriodInSeconds = itemPeriodInSeconds * productionCoeff;
                }
                variable = itemVariables[0];
                if (productionFeature.isAutoProductionEnabled) {
                    line.Append(" + ");
                }

                line.Append(itemVariables[0].getValue().ToString() + " (" + ((int)itemPeriodInSeconds).ToString() + " " + timeLine + ")");
            }

            IconTextControl resourceItem = myProvideItemContainer.addItem();
            resourceItem.setIcon(LogicHelper.getIconName(variable.getName()));
            resourceItem.setText(line.ToString(), str_ProvideFontStyle);
            return true;
        }

        /// <summary>
        /// Lists each menu feature of the descriptor that is valid for the tracked entity as an
        /// icon-only provide item, after dropping those whose presentation name contains upgrade,
        /// demolish, send or questbuilding. Iterating backwards keeps RemoveAt from skipping
        /// entries. Returns true when any item was added, so the caller skips production.
        /// </summary>
        bool fillWillProvideLineTrader(GameObjectDescriptor gameObjectDescriptor) {
            FeaturesMenuFeature featuresMenu = (FeaturesMenuFeature)gameObjectDescriptor.getFeature(SystemStrings.str_featuresMenu);
            if (featuresMenu != null) {
                List<FeatureBase> features = featuresMenu.getValidFeatures(myLastEntity);

                for (int i = features.Count - 1; i >= 0; i--) {
                    string name = features[i].getPresentationName();
                    if (name.Contains("upgrade") || name.Contains("demolish") || name.Contains("send") || name.Contains("questbuilding")) {
                        features.RemoveAt(i);
                    }
                }

                if (features.Count > 0) {
                    for (int i = 0; i < features.Count; i++) {
                        IconTextControl resourceItem = myProvideItemContainer.addItem();
                        resourceItem.getText().setActive(false);
                        resourceItem.setIcon(InfoPopupUtils.getCustomSmallIconName(features[i].getIconName()));
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only when no entity is tracked, which tells callers to abort. Otherwise it
        /// switches the type to the required view when requirements are now met (it never switches
        /// the other way), hides the timer, and empties and zero-sizes both rows so layout reserves
        /// no space for them.
        /// </summary>
        virtual protected bool clearPopup() {
            if (myLastEntity == null) {
                return true;
            }

            if (isEnoughResourcesAndWorkersToWorkWithMyLastEntity()) {
                myType = LevelInfoPopupType.RequiredResourcesAndWorkers;
            }

            if (myTimerContainer != null) {
                myTimerContainer.setActive(false);
                myTimerContainer.IgnoredChildForResize = true;
            }

            myStrDescription = Str.Empty;
            myDescription.setText("");

            myCostLine.setActive(false);
            myCostLine.IgnoredChildForResize = true;
            myCostItemContainer.clear();
            myCostLine.setWindowWidth(0);
            myCostLine.setWindowHeight(0);

            myProvideLine.setActive(false);
            myProvideLine.IgnoredChildForResize = true;
            myProvideItemContainer.clear();
            myProvideLine.setWindowWidth(0);
            myProvideLine.setWindowHeight(0);

            return false;
        }
        
        /// <summary>
        /// Returns true when the entity has no descriptor component or no actor-work feature. Each
        /// filtered cost is compared with the global variable of the same name, which defaults to
        /// 0: needing 10 with 7 available returns false. The actor-work feature must also allow its
        /// actions.
        /// </summary>
        protected bool isEnoughResourcesAndWorkersToWorkWithMyLastEntity() {
            GameObjectDescriptorComponent bindComponent = myLastEntity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            if (bindComponent != null) {
                ActorWorkFeature actorWork = (ActorWorkFeature)bindComponent.GetGameObjectDescriptor().getFeature(SystemStrings.str_actorWork);
                if (actorWork != null) {
                    IReadOnlyList<CalcVar> costList = InfoPopupUtils.getFilteredCostList(actorWork.getCost());

                    for (int i = 0; i < costList.Count; ++i) {
                        CalcVar calcVar = GameContext.logicManager.getVariable(costList[i].getName(), 0f);
                        if (calcVar.getValue() < costList[i].getValue()) {
                            return false;
                        }
                    }

                    if (actorWork.canDoActions(null) == false) {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The zero vector marks "no explicit anchor", so an anchor exactly at the origin falls
        /// back to the entity transform, and to zero when there is no transform.
        /// </summary>
        Vector3 getLastEntityPosition() {
            if (myLastEntityPosition != new Vector3()) {
                return myLastEntityPosition;
            }

            EntityTransform entityTransform = myLastEntity.getComponent<EntityTransform>(EntityTransform.index);
            if (entityTransform != null) {
                return entityTransform.GetBaseObject().transform.position;
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Sets the anchor that getLastEntityPosition prefers over the entity transform.
        /// </summary>
        public void setPosition(Vector3 position) {
            myLastEntityPosition = position;
        }
        
        /// <summary>
        /// Keeps the window's left edge between the camera's left edge and the right edge minus the
        /// window width. With left -10, right 10 and width 4, x = 8 becomes 6. When the window is
        /// wider than the view, the left edge wins.
        /// </summary>
        float clampX(float x) {
            return Mathf.Max(Mathf.Min(x, CameraUtils.getRightTopPoint().x - getWindowWidth()), CameraUtils.getLeftTopPoint().x);
        }

        /// <summary>
        /// Only caps y at the camera top; there is no lower bound.
        /// </summary>
        float clampY(float y) {
            return Mathf.Min(y, CameraUtils.getRightTopPoint().y);
        }

        /// <summary>
        /// Hook that receives the difference between the centred x and the clamped x; the base
        /// version ignores it.
        /// </summary>
        virtual protected void setArrowPosition(float deltaCenter) {

        }
    }
}
