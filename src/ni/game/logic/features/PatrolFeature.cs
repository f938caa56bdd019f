/*
 * Sets up patrolling for an entity by writing everything its "patrol" AI brain reads into the
 * entity's blackboard. loadFromJson parses the speed, run and idle sequences, per-idle camera
 * numbers, wait time and two dot names. bind turns the dot names into world positions and stores
 * them with the rest of the settings. A patrol-binded flag on the blackboard makes bind a no-op
 * until unbind clears it. unbind also clears the path follower's trip.
 */
using Collections;
using Components;
using Core;
using Events;
using ni.ai.b3;
using ni.events;
using ni.game.based;
using ni.game.logic.workqueue;
using ni.game.spots;
using ni.game.units;
using ni.serialization;
using ni.utils.math;
using ni.utils.str;
using Spots;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic.features
{
    public class PatrolFeature : FeatureBase
    {
        /// <summary>
        /// Blackboard keys shared with the AI side, which reads the wait time and the optional
        /// speed override under these names.
        /// </summary>
        public static readonly Str str_patrolWaitTime = Str.create("patrol-waitTime");
        public static readonly Str str_patrolCharacterSpeed = Str.create("patrol-character-speed");
        private static readonly Str str_patrolBinded = Str.create("patrol-binded");

        private readonly ItemList<Str> myDots = new ItemList<Str>(8);
        private bool isRandomIdle = true;
        private bool isSpeedChanged;

        private float mySpeed;
        private Str mySequenceRun;
        private string[] myIdleSequences;
        private int[] myIdleCamera;
        private int myWaitTime;

        private Str myDotNameA;
        private Str myDotNameB;
        
        public PatrolFeature(Str bindingKey, int index, FeatureBindKeyChain chain) : base(bindingKey, index, chain)
        {
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
            
            // isSpeedChanged takes the flag that _getFloat returns, and bind writes a speed
            // override only when that flag is set.
            isSpeedChanged = json._getFloat("speed", out mySpeed, 0f);
            this.isRandomIdle = json.getBool("randomIdle", true);

            this.mySequenceRun = json.getStr("sequenceRun");

            // Entries are separated by ';' and each may carry a camera number after '/'. For
            // example, "idle1/2;idle2" gives sequences idle1 and idle2 with cameras 2 and -1. An
            // empty setting gives one empty sequence name with camera -1, because splitting ""
            // yields a single empty string.
            this.myIdleSequences = json.getString("sequenceIdle", "").Split(';');
            this.myIdleCamera = new int[this.myIdleSequences.Length];
            
            for (var i = 0; i < this.myIdleSequences.Length; i++)
            {
                string[] split = this.myIdleSequences[i].Split('/');
                this.myIdleSequences[i] = split[0];
                // -1 stays as the camera value unless the entry splits into exactly two parts
                // around '/'.
                this.myIdleCamera[i] = -1;
                if (split.Length == 2)
                {
                    NIMathUtils.TryParse(split[1], out this.myIdleCamera[i]);
                }
            }

            this.myWaitTime = json.getInt("waitTime", 0);

            // A combined "a;b" dots value takes precedence. Without it, the separate dotA and dotB
            // keys are read.
            var str = json.getString("dots", "");
            if (!string.IsNullOrEmpty(str))
            {
                var s = str.Split(';');
                this.myDotNameA = Str.create(s[0]);
                this.myDotNameB = Str.create(s[1]);
            }
            else
            {
                this.myDotNameA = json.getStr("dotA");
                this.myDotNameB = json.getStr("dotB");
            }

            // Dot A is always added before dot B, and bind keeps that order for the patrol
            // positions.
            this.myDots.add(myDotNameA);
            this.myDots.add(myDotNameB);
        }

        public override void bind(Entity entity)
        {
            BlackboardComponent aiStorage = entity.get<BlackboardComponent>(BlackboardComponent.index);
            // Once the entity has been bound, a repeated bind leaves its brain, thoughts and
            // patrol data untouched until unbind removes the flag.
            if (aiStorage.GetBool(str_patrolBinded))
            {
                return;
            }
            
            base.bind(entity);
            
            GameObjectDescriptorComponent gameObjectDescriptorComponent = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            UnitsManager.insertBrain(entity, Str.create("patrol"), gameObjectDescriptorComponent.GetGameObjectDescriptor().getRole());
            entity.get<ThoughtComponent>(ThoughtComponent.index).SetupThought(ThoughtComponent.SECOND_THOUGHT, gameObjectDescriptorComponent.GetGameObjectDescriptor().getRole(), Str.create("stopPatrol"));
            
            // Removing the value first means a speed from an earlier binding does not survive when
            // this configuration sets none.
            aiStorage.RemoveValue(str_patrolCharacterSpeed);
            if(isSpeedChanged)
                aiStorage.SetFloat(str_patrolCharacterSpeed, mySpeed);

            DotsComponent entityDots = entity.get<DotsComponent>(DotsComponent.index);
            EntityTransform transformationDataComponent = entity.get<EntityTransform>(EntityTransform.index);

            var dots = new BlackboardValue();
            // Each dot position is the entity position plus the dot's offset. Names with no
            // matching dot are skipped, so the list can hold fewer than two points.
            for (var i = 0; i < myDots.count(); i++)
            {
                Vector3 dotPosition = transformationDataComponent.GetPosition();
                Dot dot = entityDots.FindDotByData(myDots.get(i));
                if (dot != null)
                {
                    dotPosition += dot.myPosition;
                    dots.Add(dotPosition);
                }
            }

            // Starts the patrol at the first stored point.
            aiStorage.SetInt(AILibrary.str_patrolDotsIndex, 0);
            
            aiStorage.SetBlackboardValue(AILibrary.str_patrolDots, dots);
                    
            aiStorage.SetBool(str_patrolBinded, true);
            aiStorage.SetInt(str_patrolWaitTime, myWaitTime);

            // With no run sequence configured, run0 is used.
            if (Str.isNullOrEmpty(mySequenceRun))
            {
                aiStorage.SetStr(AILibrary.str_patrolRunSequence, SystemStrings.str_run0);
            }
            else
            {
                aiStorage.SetStr(AILibrary.str_patrolRunSequence, mySequenceRun);
            }

            // Two parallel arrays are built: entry i of the cameras array belongs to entry i of
            // the sequences array, with -1 meaning no camera number.
            var idleSequences = new BlackboardValue();
            var idleCameras = new BlackboardValue();
            for (var i = 0; i < myIdleSequences.Length; i++)
            {
                idleSequences.Add(Str.create(myIdleSequences[i]));
                idleCameras.Add(myIdleCamera[i]);
            }
            aiStorage.SetBlackboardValue(AILibrary.str_arrayIdleSequences, idleSequences);
            aiStorage.SetBlackboardValue(AILibrary.str_arrayIdleCameras, idleCameras);
        }

        public override void unbind(Entity entity)
        {
            base.unbind(entity);

            // Clearing the flag lets the next bind apply the patrol setup again.
            entity.get<BlackboardComponent>(BlackboardComponent.index).RemoveValue(str_patrolBinded);
            entity.get<PathFollowerComponent>(PathFollowerComponent.index).ClearTrip();
        }
    }
}
