/*
 * Maps action names to prototype ActionBase objects and builds fresh actions from them. The static
 * constructor fills the shared map once through addAction, which also stamps each prototype with
 * its name, and registerAction lets other code add entries after that. createAction and
 * loadFromJson both call the prototype's createInstance, so the caller gets a new object and not
 * the shared prototype. loadFromJson also hands the JSON to the new action and tags it with the
 * name it was requested under, which is how one class registered under two names can tell them
 * apart.
 */
using System;
using App;
using Collections;
using ni.game.based;
using ni.game.logic.actions.animation;
using ni.game.logic.actions.movement;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.serialization;
using ni.utils;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace ni.game.logic.actions {
    public static class ActionFabric {

        /// <summary>
        /// Single registry shared by every caller. Keys are the names that appear under the JSON
        /// "action" key, and values are prototypes that createAction and the lookup path of
        /// loadFromJson copy instead of returning.
        /// </summary>
        private static readonly HashMap<Str, ActionBase> myActionsMap =
            new HashMap<Str, ActionBase>(true, "ActionFabric.myActionsMap");

        /// <summary>
        /// Runs once before the class is first used, so the map is complete before any createAction
        /// or loadFromJson lookup. Several names map to one class, such as bind/unbind and
        /// bindFeature/unbindFeature; those two classes tell the names apart from the "action"
        /// value in the JSON they load.
        /// </summary>
        static ActionFabric() {
            addAction(Str.create("trace"), new TraceAction());
            addAction(SystemStrings.str_setTargetPlaceName, new SetTargetPlaceNameAction());
            addAction(SystemStrings.str_changeVariables, new ChangeVariablesAction());
            addAction(Str.create("spendCost"), new SpendCostAction());
            addAction(Str.create("trySpendAndDo"), new TrySpendAndDoAction());
            addAction(SystemStrings.str_createParticleEffect, new CreateParticleEffectAction());
            addAction(SystemStrings.str_changeMeshAnimator, new ChangeMeshAnimator());

            addAction(SystemStrings.str_stopMeshAnimator, new StopMeshAnimator());
            addAction(SystemStrings.str_startMeshAnimator, new StopMeshAnimator());

            addAction(SystemStrings.str_pauseMeshAnimator, new PauseMeshAnimatorAction());
            addAction(SystemStrings.str_unpauseMeshAnimator, new PauseMeshAnimatorAction());

            addAction(SystemStrings.str_changeObjName, new ChangeObjName());
            addAction(SystemStrings.str_changeObjNameLocale, new ChangeObjNameLocale());
            addAction(Str.create("changeDescription"), new ChangeDescriptionAction());
            addAction(Str.create("changeDarknessAlpha"), new ChangeDarknessAlphaAction());
            addAction(SystemStrings.str_bind, new BindAction());
            addAction(SystemStrings.str_unbind, new BindAction());
            addAction(SystemStrings.str_createObject, new CreateObjectAction());
            addAction(Str.create("changeDisplayParameters"), new ChangeParametersAction());
            addAction(SystemStrings.str_destroy, new DestroyAction());
            addAction(SystemStrings.str_moveLevel, new MoveLevelAction());
            // Show and hide share one class but differ by the constructor flag given to each
            // prototype.
            addAction(SystemStrings.str_show, new ShowHideAction(true));
            addAction(SystemStrings.str_hide, new ShowHideAction(false));
            addAction(Str.create("unblockSpot"), new UnblockSpotAction());
            addAction(SystemStrings.str_queueForWork, new QueueForWorkAction());

            addAction(Str.create("sendAllCharacters"), new SendAllCharacters());
            addAction(Str.create("sendCharacter"), new SendCharacter());
            addAction(Str.create("forceMoveToDot"), new ForceMoveToDot());

            addAction(Str.create("bindFeature"), new BindFeatureAction());
            addAction(Str.create("unbindFeature"), new BindFeatureAction());
            addAction(Str.create("writeBlackboard"), new WriteBlackboardAction());
            addAction(Str.create("checkBlackboard"), new CheckBlackboardAction());
            addAction(Str.create("checkLabel"), new CheckLabelAction());
            addAction(Str.create("rotateBlackboardObjectToTargetDot"),
                new RotateBlackboardObjectToTargetDotAction());

            addAction(Str.create("rotateToTarget"), new RotateToTargetAction());
            addAction(Str.create("fireTriggerEvent"), new FireTriggerEventAction());
            addAction(Str.create("fireEvent"), new FireEventAction());
            addAction(Str.create("addLabel"), new AddLabelAction());
            addAction(Str.create("removeLabel"), new RemoveLabelAction());
            addAction(Str.create("playSound"), new PlaySoundAction());
            addAction(Str.create("stopSound"), new PlaySoundAction());
            addAction(Str.create("playIdleAnimation"), new PlayIdleAnimationAction());
            addAction(Str.create("delay"), new DelayAction());
            addAction(Str.create("random"), new RandomAction());
            addAction(Str.create("addTweenEffect"), new AddTweenEffectAction());
            addAction(Str.create("teleport"), new TeleportAction());

            addAction(Str.create("addCheckmark"), new AddCheckmarkAction());
            addAction(Str.create("removeCheckmark"), new RemoveCheckmarkAction());
            addAction(Str.create("pushDestroy"), new PushDestroyObjectAction());
            addAction(Str.create("popCreateObject"), new PopCreateObjectAction());
            addAction(Str.create("addPart"), new AddPartAction());
            addAction(Str.create("removePart"), new RemovePartAction());
            addAction(Str.create("doOnNearest"), new DoOnNearestAction());
            addAction(Str.create("clearFOW"), new ClearFOWAction());
            // The flag passed here is what separates the pause prototype from the play prototype.
            addAction(Str.create("pauseGameplay"), new PauseGameplayAction(true));
            addAction(Str.create("playGameplay"), new PauseGameplayAction(false));

            addAction(SystemStrings.str_insertBrain, new InsertBrain());

            addAction(Str.create("setCustomVar"), new SetCustomVarAction());
            addAction(Str.create("acceptWorkForAssignedWorker"), new AcceptWorkForAssignedWorkerAction());
            addAction(Str.create("calculateSum"), new CalculateSumAction());

            addAction(Str.create("changeBlackboardVariables"), new ChangeBlackboardVariables());
            addAction(Str.create("changeSpeed"), new ChangeSpeedAction());
            addAction(Str.create("freeWorkerPlace"), new FreeWorkerPlaceAction());
            addAction(Str.create("sendIgnoringPath"), new SendIgnoringPath());
            addAction(Str.create("unlockLevelMoving"), new UnlockLevelMovingAction());
            addAction(Str.create("writeBlackboardFromLevelStrings"),
                new WriteBlackboardFromLevelStringsAction());
            addAction(Str.create("moveWorkerBase"), new MoveWorkerBaseAction());
            addAction(Str.create("createTimedData"), new CreateTimedDataAction());
            addAction(Str.create("removeTimedData"), new RemoveTimedDataAction());
            addAction(Str.create("removeWorkerBase"), new RemoveWorkerBaseAction());
            addAction(Str.create("changeProfileVariables"), new ChangeProfileVariablesAction());
            addAction(Str.create("runCreatedObject"), new RunCreatedObjectAction());
            addAction(Str.create("setTerrainSpeedCoefficient"), new SetTerrainSpeedCoefficientAction());
            addAction(Str.create("addActorToBase"), new AddActorToBase());
            addAction(Str.create("changePart"), new ChangePartAction());
            addAction(Str.create("checkCraft"), new CheckCraftAction());
            addAction(Str.create("circlesEffect"), new CirclesEffectAction());
            addAction(Str.create("createBaseOfWorker"), new CreateBaseOfWorker());
            addAction(Str.create("repeater"), new RepeaterAction());
            addAction(Str.create("runAround"), new RunAroundAction());
            addAction(Str.create("tryCancelWork"), new TryCancelWorkAction());
            addAction(Str.create("waitEvent"), new WaitEventAction());
            addAction(Str.create("sendWorker"), new SendWorkerAction());
            addAction(Str.create("saveDotPositions"), new SaveDotPositionsToBlackBoardAction());

            addAction(Str.create("deprecatedOnFinish1"), new DeprecatedOnFinishAction1());
            addAction(Str.create("deprecatedOnFinish2"), new DeprecatedOnFinishAction2());
            addAction(Str.create("birdAtPlace"), new BirdAtPlaceAction());
            addAction(Str.create("simpleDeliveryBoxAtPlace"), new SimpleDeliveryBoxAtPlaceAction());
        }

        /// <summary>
        /// Sets the prototype's ActionName before storing it, so each entry knows the key it was
        /// filed under. registerAction skips this step, so its objects keep whatever ActionName
        /// they already have until loadFromJson sets one on an instance built from them.
        /// </summary>
        private static void addAction(Str actionName, ActionBase action) {
            action.ActionName = actionName;
            myActionsMap.Put(actionName, action);
        }

        /// <summary>
        /// Adds an entry from outside the static table. The passed object serves as a prototype, so
        /// createAction and loadFromJson will call its createInstance rather than hand it out.
        /// </summary>
        public static void registerAction(Str name, ActionBase actionFabric) {
            myActionsMap.Put(name, actionFabric);
        }

        /// <summary>
        /// Returns a new instance from the registered prototype. Unlike loadFromJson, it does not
        /// set ActionName, load JSON or fall back to NoAction for an unknown name.
        /// </summary>
        public static ActionBase createAction(Str name) {
            return myActionsMap[name].createInstance();
        }

        /// <summary>
        /// Builds and configures an action from one JSON object. A caller-supplied action bypasses
        /// the registry and is reloaded in place; otherwise the "action" key picks the prototype.
        /// In both cases the action's own loadFromJson runs before setType, and the same object is
        /// returned.
        /// </summary>
        public static ActionBase loadFromJson(JsonSerializer json, ActionBase action = null) {
            var actionName = json.getStr("action");
            if (action == null) {
                action = myActionsMap[actionName];
                if (action != null) {
                    // The copy leaves the prototype untouched. ActionName is set here because
                    // createInstance implementations such as AddActorToBase's construct a bare
                    // object.
                    action = action.createInstance();
                    action.ActionName = actionName;
                }
                else {
                    // When no prototype is found, the name is logged and a NoAction is used, so an
                    // unknown name still yields an object that goes through loadFromJson and
                    // setType.
                    GameContext.GetWarningLogger(LogLevel.debug)?.Log("red", "ActionFabric: cannot find action = "+ actionName.String);
                    action = new NoAction();
                }
            }
            action.loadFromJson(json);
            // Every path reaches this line, so the type always matches the JSON "action" value,
            // even for a NoAction fallback or a caller-supplied action.
            action.setType(actionName);
            return action;
        }
    }
}
