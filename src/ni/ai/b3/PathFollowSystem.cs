using System.Collections.Generic;
using Components;
using Core;
using TimeManager = App.TimeManager;
using ni.game.based;
using UnityEngine;

namespace ni.ai.b3
{
    /// <summary>
    /// Moves the entities that follow a path: each frame, every entity whose PathFollowerComponent
    /// is following walks at its SpeedComponent's speed toward its current checkpoint, takes the
    /// next one when it gets there, and stops following at the last one (IfAtPlaceNode then sees
    /// it at its place). The trees only set the checkpoints and the following flag
    /// (GetWorkNode, SetFollowFlagNode, AddCheckPoint); their common "atomPathFollowing" is a
    /// no-op. Nothing moves while the gameplay is paused.
    /// </summary>
    public class PathFollowSystem : EntitySystem
    {
        private readonly List<Entity> myFollowers = new List<Entity>();
        private EntityFamily myFamily;

        public override void addedToEngine(EntityEngine engine)
        {
            base.addedToEngine(engine);
            myFamily = myEngine.allOf(typeof(PathFollowerComponent)).build();
        }

        public override void update(float deltaTime)
        {
            if (TimeManager.IsPaused)
            {
                return;
            }
            myFollowers.Clear();
            for (int i = 0; i < myFamily.GetCount(); i++)
            {
                myFollowers.Add(myFamily.GetItem(i));
            }
            for (int i = 0; i < myFollowers.Count; i++)
            {
                Entity entity = myFollowers[i];
                PathFollowerComponent follower = entity.getComponent<PathFollowerComponent>(PathFollowerComponent.index);
                if (entity.isAlive() && follower != null && follower.GetIsFollowing())
                {
                    move(entity, follower, TimeManager.GameplayDeltaTime);
                }
            }
        }

        private static void move(Entity entity, PathFollowerComponent follower, float deltaTime)
        {
            EntityTransform transform = entity.getComponent<EntityTransform>(EntityTransform.index);
            SpeedComponent speed = entity.getComponent<SpeedComponent>(SpeedComponent.index);
            float step = (speed == null ? 0f : speed.GetSpeed()) * deltaTime;
            Vector2 position = transform.GetPosition2D();
            while (true)
            {
                int index = follower.GetCurrentCheckpointIndex();
                if (index >= follower.GetCheckpointCount())
                {
                    follower.AdvanceCheckpoint();
                    break;
                }
                Vector2 target = follower.GetCheckpoints().GetItem(index).Position;
                float distance = (target - position).magnitude;
                if (distance > step)
                {
                    position += (target - position) / distance * step;
                    break;
                }
                position = target;
                step -= distance;
                follower.SetCurrentCheckpointIndex(index + 1);
            }
            transform.SetX(position.x);
            transform.SetY(position.y);
            transform.ApplyChanges();
        }
    }
}
