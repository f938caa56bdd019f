using System;
using System.Collections.Generic;
using App;
using App.Processing;
using Core;
using Events;
using ni.algo.graph;
using ni.game.spots;
using ni.serialization;
using ni.terrain;
using ni.utils.str;
using Spots;
using UnityEngine;
using Entity = Core.Entity;
using ComponentKey = Core.ComponentKey;

namespace Components
{
    /// <summary>
    /// Follows a path of spots through a list of checkpoints. Finding a path and following it are
    /// tracked apart: the job's process state on one side, the checkpoint list and following flag
    /// on the other.
    /// </summary>
    public class PathFollowerComponent : ComponentKey
    {
        private SpotNode myLastCheckPoint;
        private bool myIsFollowing;
        private int myCurrentCheckpoint;
        private PooledList<SpotNode> myFoundPath;
        private readonly PathFindingJob pathFindingJob = new PathFindingJob();
        private readonly PooledList<SpotNode> myCheckpoints = new PooledList<SpotNode>(4, false, "");


        private readonly PooledList<SpotNode> myPath = new PooledList<SpotNode>(4, false, "");
        private int myThresholdIndex;
        private bool myAtPlaceByDistance;
        private Entity myTarget;
        private float myDistance;
        private Str myTargetPlaceName;

        /// <summary>
        /// Slot number this component type gets in the registry. Lookups such as
        /// GetOwner().getComponent&lt;T&gt;(index) use it.
        /// </summary>
        public static readonly int index = Animation2.TypeRegistry.getInfo(typeof(PathFollowerComponent)).getIndex();

#region init and alloc

        [System.Runtime.CompilerServices.SpecialName]
        public TerrainType GetCurrentGroundType()
        {
            return myCurrentGroundType;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetCurrentGroundType(TerrainType n)
        {
            myCurrentGroundType = n;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public TerrainType GetNextGroundType()
        {
            return myNextGroundType;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetNextGroundType(TerrainType n)
        {
            myNextGroundType = n;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool GetIsSnapped()
        {
            return myIsSnapped;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetIsSnapped(bool n)
        {
            myIsSnapped = n;
        }

        /// <summary>
        /// Clears the per-trip state (target, checkpoints, distance mode, following flag). The
        /// found path, ground types and the pending job survive; Reset clears those too.
        /// </summary>
        public override void ClearTrip()
        {
            myAtPlaceByDistance = false;
            SetIsFollowing(false);
            myCurrentCheckpoint = 0;
            ClearCheckpoints();
            myTarget = null;
            myDistance = 0.0f;
            myTargetPlaceName = null;
        }

        public override void Reset()
        {
            ClearTrip();
            myThresholdIndex = 0;
            SetCurrentGroundType(TerrainType.None);
            SetNextGroundType(TerrainType.None);
            SetIsSnapped(false);
            ClearPath();
            myFoundPath = null;
            // Cancels any running job so a late result cannot write into myPath after the reset.
            pathFindingJob.cancelPathFinding(PathFindingProcess.None);
            myLastCheckPoint = null;
        }

#endregion

        public ListenerSet CreateEmptyPath()
        {
            return new ListenerSet();
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Str GetTargetPlaceName()
        {
            return myTargetPlaceName;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetTargetPlaceName(Str n)
        {
            myTargetPlaceName = n;
        }

        public Entity GetTarget()
        {
            return myTarget;
        }

        /// <summary>
        /// A plain target means arrival at the place, so the distance mode is switched off.
        /// </summary>
        public void SetTarget(Entity n)
        {
            myTarget = n;
            myAtPlaceByDistance = false;
        }

        /// <summary>
        /// Arrival is tested against the distance o rather than the exact place, until SetTarget is
        /// called again.
        /// </summary>
        public void SetTargetAtDistance(Entity n, float o)
        {
            myTarget = n;
            myDistance = o;
            myAtPlaceByDistance = true;
        }

        /// <summary>
        /// With no target this returns false, never true.
        /// </summary>
        public bool IsAtTarget()
        {
            if (myTarget == null)
            {
                return false;
            }

            if (myAtPlaceByDistance)
            {
                return PathFinderServer.atDistance((Entity) base.GetOwner().getEntity(), this, myTarget, myDistance);
            }

            return PathFinderServer.atPlace((Entity) base.GetOwner().getEntity(), this, myTarget);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public IIndexedCollection<SpotNode> GetPath()
        {
            return myPath;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public PooledList<SpotNode> GetFoundPath()
        {
            return myFoundPath;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetFoundPath(PooledList<SpotNode> n)
        {
            myFoundPath = n;
        }

        /// <summary>
        /// Takes the argument and does nothing with it; myPath stays as it was.
        /// </summary>
        public void SetPathNoOp(IIndexedCollection<SpotNode> n)
        {

        }

        public void ClearPath()
        {
            myPath.clear();
        }

        /// <summary>
        /// A null argument leaves the path empty rather than unchanged.
        /// </summary>
        public void ReplacePath(IIndexedCollection<SpotNode> n)
        {
            ClearPath();
            if (n != null)
            {
                myPath.addAll(n);
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetCurrentCheckpointIndex()
        {
            return myCurrentCheckpoint;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetCurrentCheckpointIndex(int n)
        {
            myCurrentCheckpoint = n;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool GetIsFollowing()
        {
            return myIsFollowing;
        }

        /// <summary>
        /// Logs only on a real change, so setting the same value twice writes no log line.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetIsFollowing(bool n)
        {
            if (myIsFollowing != n)
            {
                if (GameContext.isClickDebug())
                {
                    GameContext.GetLogger(LogLevel.debug)?.Log((Entity) base.GetOwner().getEntity(), "isFollowing: " + n, Array.Empty<object>());
                }

                myIsFollowing = n;
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public PathFindingProcess GetFindingProcess()
        {
            return pathFindingJob.FindingProcess;
        }

        /// <summary>
        /// While a search is running, the new state goes through cancelPathFinding instead of being
        /// written straight in. Otherwise the search would keep going under a state that says it
        /// stopped.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetFindingProcess(PathFindingProcess n)
        {
            if (pathFindingJob.FindingProcess == PathFindingProcess.Finding)
            {
                pathFindingJob.cancelPathFinding(n);
            }
            else
            {
                pathFindingJob.FindingProcess = n;
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetThresholdIndex()
        {
            return myThresholdIndex;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetThresholdIndex(int n)
        {
            myThresholdIndex = n;
        }

        public void ClearCheckpoints()
        {
            myCheckpoints.clear();
        }

        public void AddCheckpoint(SpotNode n)
        {
            myCheckpoints.add(n);
        }

        public int GetCheckpointCount()
        {
            return myCheckpoints.GetCount();
        }

        public IIndexedCollection<SpotNode> GetCheckpoints()
        {
            return myCheckpoints;
        }

        /// <summary>
        /// Resumes from the spot nearest the last passed checkpoint. Without one, it uses the spot
        /// nearest the entity's current position.
        /// </summary>
        private SpotNode FindResumeSpot()
        {
            if (myLastCheckPoint != null)
            {
                SpotNode result = ni.game.based.SpotManager.findNearestSpot(myLastCheckPoint.Position);
                return result;
            }

            SpotNode result2 = ni.game.based.SpotManager.findNearestSpot(base.GetOwner().getComponent<EntityTransform>(EntityTransform.index).GetPosition2D());
            return result2;
        }

        /// <summary>
        /// Does nothing unless the entity is following. It stops following and remembers the
        /// checkpoint at the current index, or null if the index is past the end.
        /// </summary>
        public void AdvanceCheckpoint()
        {
            if (!GetIsFollowing())
            {
                return;
            }

            SetIsFollowing(false);
            if (myCheckpoints.GetCount() > myCurrentCheckpoint)
            {
                myLastCheckPoint = myCheckpoints.GetItem(myCurrentCheckpoint);
            }
            else
            {
                myLastCheckPoint = null;
            }

            GameObjectDescriptorComponent descriptor = base.GetOwner().getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            if (descriptor != null)
            {
                descriptor.StopFollowingAtPlace();
            }
        }

        /// <summary>
        /// While following, returns the current checkpoint, or the spot nearest the entity once the
        /// index runs past the list. When not following, returns the resume spot.
        /// </summary>
        public SpotNode GetNextSpot()
        {
            if (GetIsFollowing())
            {
                if (myCheckpoints.GetCount() > myCurrentCheckpoint)
                {
                    return myCheckpoints.GetItem(myCurrentCheckpoint);
                }

                return ni.game.based.SpotManager.findNearestSpot((Vector3)base.GetOwner().getComponent<EntityTransform>(EntityTransform.index).GetPosition2D());
            }

            return FindResumeSpot();
        }

        public void ColorCheckpoints()
        {
            int num = 0;
            while (num < myCheckpoints.GetCount())
            {
                SpotNode spotNode = myCheckpoints.GetItem(num);
                var arenaItemObject = spotNode.getSpot();
                if (arenaItemObject != null)
                {
                    arenaItemObject.setCustomColor("FF000080");
                }

                num++;
            }
        }

        /// <summary>
        /// Index of the first spot whose squared distance to n is below HalfSquareSpotSize, or -1
        /// if none matches. Both overloads compare squared lengths, so no square root is taken.
        /// </summary>
        private int FindCheckpointIndex(SpotNode n, IReadOnlyList<SpotNode> o)
        {
            Vector2 position = n.Position;
            for (int i = 0; i < o.Count; i++)
            {
                SpotNode spotNode = o[i];
                if ((position - spotNode.Position).SqrMagnitude() < ni.game.based.SpotManager.HalfSquareSpotSize)
                {
                    return i;
                }
            }

            return -1;
        }

        private int FindCheckpointIndex(SpotNode n, PooledList<SpotNode> o)
        {
            Vector2 position = n.Position;
            for (int i = 0; i < o.GetCount(); i++)
            {
                SpotNode spotNode = o.GetItem(i);
                if ((position - spotNode.Position).SqrMagnitude() < ni.game.based.SpotManager.HalfSquareSpotSize)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Rebuilds the checkpoints from myPath in one of three ways.
        /// </summary>
        public void StartPathTo(Entity n)
        {
            GameObjectDescriptorComponent descriptor = base.GetOwner().getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            // Entities that ignore spots get one terminator checkpoint at the target's dot
            // position, on the target's layer.
            if (descriptor.GetGameObjectDescriptor() != null && descriptor.GetGameObjectDescriptor().isIgnoreSpots())
            {
                ClearTrip();
                Vector2 vector = DotsComponent.GetDotPosition((Core.Entity) n, (Str) null);
                int num = n.getComponent<EntityTransform>(EntityTransform.index).GetLayer();
                myCheckpoints.add(new SpotNode(-1, vector.x, vector.y, 0.1f, num, null, true));
                return;
            }

            // With exact paths the whole path is copied and the index stays at 0.
            if (base.GetOwner().getComponent<BlackboardComponent>(BlackboardComponent.index).GetBool(Str.create("pathFinding.useExactPath")))
            {
                ClearTrip();
                for (int i = 0; i < myPath.GetCount(); i++)
                {
                    myCheckpoints.add(myPath.GetItem(i));
                }

                return;
            }

            // The next spot must be read before ClearTrip() clears the checkpoints and the following flag,
            // or GetNextSpot would see the emptied state.
            SpotNode spotNode = GetNextSpot();
            ClearTrip();
            for (int j = 0; j < myPath.GetCount(); j++)
            {
                myCheckpoints.add(myPath.GetItem(j));
            }

            // Continues from the matching spot in the new path. When nothing matches, the index
            // stays at the 0 set by ClearTrip().
            int num2 = FindCheckpointIndex(spotNode, myCheckpoints);
            if (num2 != -1)
            {
                SetCurrentCheckpointIndex(num2);
            }
        }

        /// <summary>
        /// Terminator spots are not in the spot graph, so their layer and flag are written out as
        /// well. Ordinary spots store only a position.
        /// </summary>
        private void SerializeSpots(JsonSerializer n, PooledList<SpotNode> o, string p)
        {
            JsonSerializer.Array array = n.addArray(p);
            for (int i = 0; i < o.GetCount(); i++)
            {
                SpotNode spotNode = o.GetItem(i);
                JsonSerializer jsonSerializer = array.addItem();
                Vector2 position = spotNode.Position;
                jsonSerializer.add("x", position.x);
                jsonSerializer.add("y", position.y);
                if (spotNode.isTerminator())
                {
                    jsonSerializer.add("layer", spotNode.myLayer);
                    jsonSerializer.add("isTerminator", spotNode.isTerminator());
                }
            }
        }

        /// <summary>
        /// Terminators are rebuilt as new nodes. Other entries are looked up again as the spot
        /// nearest the stored position.
        /// </summary>
        private void DeserializeSpots(JsonSerializer n, PooledList<SpotNode> o, string p)
        {
            JsonSerializer.Array jsonSerializerArray = n.getJsonSerializerArray(p);
            for (int i = 0; i < jsonSerializerArray.size(); i++)
            {
                JsonSerializer item = jsonSerializerArray.getItem(i);
                SpotNode spotNode;
                if (item.getBool("isTerminator", false))
                {
                    int @int = item.getInt("layer", 0);
                    spotNode = new SpotNode(-1, item.getFloat("x", 0.0f), item.getFloat("y", 0.0f),
                        0.1f, @int, null, true);
                }
                else
                {
                    spotNode = ni.game.based.SpotManager.findNearestSpot(new Vector3(
                        item.getFloat("x", 0.0f),
                        item.getFloat("y", 0.0f)));
                }

                o.add(spotNode);
            }
        }

        public override void serialize(JsonSerializer n)
        {
            base.serialize(n);
            JsonSerializer jsonSerializer = n.addObject("PathFollowerComponent");
            jsonSerializer.add("FindingProcess", GetFindingProcess().ToString());
            jsonSerializer.add("ThresholdIndex", GetThresholdIndex());
            jsonSerializer.add("isFollowing", GetIsFollowing());
            JsonSerializer.Array array = jsonSerializer.addArray("path");
            for (int i = 0; i < myPath.GetCount(); i++)
            {
                SpotNode spotNode = myPath.GetItem(i);
                JsonSerializer jsonSerializer2 = array.addItem();
                Vector2 position = spotNode.Position;
                jsonSerializer2.add("x", position.x);
                jsonSerializer2.add("y", position.y);
            }

            jsonSerializer.add("myCurrentCheckpoint", myCurrentCheckpoint);
            SerializeSpots(jsonSerializer, myCheckpoints, "myCheckpoints");
            jsonSerializer.addIfTrue("myAtPlaceByDistance", myAtPlaceByDistance);
            if (myTarget != null)
            {
                jsonSerializer.addNotEmpty("myTarget", myTarget.getGuid().ToString());
            }

            jsonSerializer.addNotZero("myDistance", myDistance);
        }

        /// <summary>
        /// Loading waits until navigation links are set up, because findNearestSpot needs the spot
        /// graph.
        /// </summary>
        public override void unSerialize(JsonSerializer n)
        {
            ni.game.based.LevelObject.addDeferredNavigationLink(new ActionHandler(() => DeserializeDeferred(n)));
        }

        private void DeserializeDeferred(JsonSerializer n)
        {
            base.unSerialize(n);
            JsonSerializer jsonSerializer = n.getObject("PathFollowerComponent");
            string @string = jsonSerializer.getString("FindingProcess", "");
            PathFindingProcess on;
            if (!string.IsNullOrEmpty(@string) && Enum.TryParse<PathFindingProcess>(@string, out on))
            {
                SetFindingProcess(on);
            }

            SetThresholdIndex(jsonSerializer.getInt("ThresholdIndex", 0));
            // Setting this before the lists are filled only changes the flag and its log line; no
            // list is read here.
            SetIsFollowing(jsonSerializer.getBool("isFollowing"));
            myCurrentCheckpoint = jsonSerializer.getInt("myCurrentCheckpoint", 0);
            JsonSerializer.Array jsonSerializerArray = jsonSerializer.getJsonSerializerArray("path");
            for (int i = 0; i < jsonSerializerArray.size(); i++)
            {
                JsonSerializer item = jsonSerializerArray.getItem(i);
                SpotNode spotNode = ni.game.based.SpotManager.findNearestSpot(
                    new Vector3(item.getFloat("x"), item.getFloat("y")));
                myPath.add(spotNode);
            }

            DeserializeSpots(jsonSerializer, myCheckpoints, "myCheckpoints");
            myAtPlaceByDistance = jsonSerializer.getBool("myAtPlaceByDistance");
            string string2 = jsonSerializer.getString("myTarget");
            if (!string.IsNullOrEmpty(string2))
            {
                Guid guid;
                // If parsing fails, guid stays empty and the target lookup runs with that value.
                Guid.TryParse(string2, out guid);
                // The target is found only after all entities are loaded.
                ni.game.based.LevelObject.addDeferredLink(new ActionHandler(() =>
                {
                    myTarget = Entity.getEntityByGuid(guid);
                }));
            }

            myDistance = jsonSerializer.getFloat("myDistance");
        }

#region path finding

        public override void EnableAutostart()
        {
        }

        public void QueuePathFinding(SpotNode n, SpotNode o, int p, PathFinderServer.PathFindingResult u)
        {
            pathFindingJob.queuePathFinding(n, o, p, u, myPath);
        }

        public void CancelPathFinding()
        {
            pathFindingJob.cancelPathFinding(PathFindingProcess.None);
        }

        public void AddListener(ActionHandler n)
        {
            pathFindingJob.getListeners().AddListener(n);
        }

#endregion

        public void SetTempTargetSpot(SpotNode n)
        {
            _temp_targetSpot = n;
        }

        public SpotNode GetTempTargetSpot()
        {
            return _temp_targetSpot;
        }

        private TerrainType myCurrentGroundType;
        private TerrainType myNextGroundType;
        private bool myIsSnapped;
        private SpotNode _temp_targetSpot = null;
    }
}
