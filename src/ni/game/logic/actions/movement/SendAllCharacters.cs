/*
 * Sends every entity with the character role to follow the first entity with the target role.
 * Sends are staggered through the gameplay processor, one every myDeltaTime. Before each send, the
 * character's speed is set to mySpeed. When following ends, a character that is not in the middle
 * of work gets a path-following main thought and a run sequence. The action completes right after
 * scheduling, without waiting for any character.
 */
using System.Collections.Generic;
using App;
using App.Processing;
using Collections;
using Components;
using Core;
using ni.animation.mesh;
using ni.ee.components;
using ni.game.logic.features;
using ni.game.units;
using ni.serialization;
using ni.utils;
using ni.utils.str;
using Spots;
using Entity = Core.Entity;

namespace ni.game.logic.actions.movement
{
    public class SendAllCharacters : ActionBase
    {
        private Str myCharacterRole;
        private Str myCharacterSequence;
        private Str myTargetRole;

        /// <summary>
        /// The same default is reapplied by loadFromJson when "speed" is absent.
        /// </summary>
        private float mySpeed = 0.045f;
        private Str myTargetDot;
        /// <summary>
        /// Delay step between characters: character i is scheduled at myDeltaTime * i. For example,
        /// 500 gives 0, 500 and 1000 for three characters.
        /// </summary>
        private int myDeltaTime;

        public override ActionBase createInstance()
        {
            return new SendAllCharacters();
        }

        protected override void saveToJson(JsonSerializer actionJson)
        {
            base.saveToJson(actionJson);
            actionJson.addNotEmpty("characterRole", myCharacterRole);
            actionJson.addNotEmpty("characterSequence", myCharacterSequence);
            actionJson.addNotEmpty("targetRole", myTargetRole);
            actionJson.add("speed", mySpeed);
            actionJson.add("deltaTime", myDeltaTime);
            actionJson.addNotEmpty("targetDot", myTargetDot);
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);
            myCharacterRole = actionJson.getStr("characterRole");
            myCharacterSequence = actionJson.getStr("characterSequence");
            myTargetRole = actionJson.getStr("targetRole");
            mySpeed = actionJson.getFloat("speed", 0.045f);
            myDeltaTime = actionJson.getInt("deltaTime");
            myTargetDot = actionJson.getStr("targetDot");
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)
                ?.Log("red",
                    "Process SendAllCharacters action, characterRole=\"" + myCharacterRole.String +
                    "\", characterSequence =\"" + myCharacterSequence.String + "\", targetRole =\"" +
                    myTargetRole.String + "\", speed = " + mySpeed +
                    ", feature:" + feature.getName().String, ArrayExt.emptyObjectArray);

            base.process(feature, entity, complete);

            if (checkAllConditions(entity))
            {
                // Only the first match, targets[0], is used as the follow target.
                List<Entity> targets = GameContext.gameObjectDescriptorManager.getEntitiesWithRole(myTargetRole);

                // A missing target or an empty character list ends the action with nothing
                // scheduled.
                if (targets == null || targets.Count == 0)
                {
                    complete();
                    return true;
                }

                List<Entity> characters =
                    GameContext.gameObjectDescriptorManager.getEntitiesWithRole(myCharacterRole);

                if (characters == null || characters.Count == 0)
                {
                    complete();
                    return true;
                }


                for (int i = 0; i < characters.Count; i++)
                {
                    // A per-iteration copy, so each callback uses its own index rather than the
                    // final value of i.
                    int localC = i;
                    // The characters and targets lists are captured and read only when each job
                    // runs.
                    GameContext.gameplayProcessor.Schedule(myDeltaTime * i,
                        new JobCallback(() => { sendCharacter(characters[localC], targets[0], feature); }),
                        "SendWorker");
                }
            }

            complete();
            return true;
        }

        private void sendCharacter(Entity character, Core.Entity target, FeatureBase feature)
        {
            character.getRequired<PathFollowerComponent>(PathFollowerComponent.index).GetIsFollowing();
            character.getRequired<OrientationComponent>(OrientationComponent.index);
            // Sets the exact speed each time this character is sent.
            character.getRequired<SpeedComponent>(SpeedComponent.index).SetExactSpeed(mySpeed);


            // The callback is passed as the completion handler of sendCharacterToFollowTarget.
            UnitsManager.sendCharacterToFollowTarget(character, target, myTargetDot, null, new ActionHandler(() =>
            {
                UnitWorkComponent unitWork = character.get<UnitWorkComponent>(UnitWorkComponent.index);
                // A character in any working process other than WaitStart or ActionsComplete keeps
                // its current thought and animation. Characters without a UnitWorkComponent always
                // continue.
                if (unitWork != null && unitWork.myWorkingProcess != WorkingProcess.WaitStart
                               && unitWork.myWorkingProcess != WorkingProcess.ActionsComplete)
                {
                    return;
                }

                GameObjectDescriptor god = character.getRequired<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor();
                character.getRequired<ThoughtComponent>(ThoughtComponent.index).SetupMainThought(god.getRole(),
                    SystemStrings.str_pathFollowing);
                MeshAnimator meshAnimatorCharacter = character.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
                // A null or empty configured sequence falls back to str_run0.
                if (Str.isNullOrEmpty(myCharacterSequence))
                {
                    meshAnimatorCharacter.setSequence(SystemStrings.str_run0, SequenceSwitchType.Normal);
                }
                else
                {
                    meshAnimatorCharacter.setSequence(myCharacterSequence, SequenceSwitchType.Normal);
                }
            }));
        }
    }
}
