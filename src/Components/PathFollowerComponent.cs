/*
 * Keeps the path-following state of one entity: the latest path, the checkpoints actually
 * followed, the current checkpoint index, the following flag, the target with its arrival mode,
 * and ground and snap state. A path search is queued through pathFindingJob with myPath passed
 * along, and StartPathTo then copies myPath into myCheckpoints. When a path is rebuilt,
 * StartPathTo resumes at the checkpoint matching the spot that was next. GetNextSpot gives the
 * current checkpoint while following. AdvanceCheckpoint stops following and remembers that
 * checkpoint, and FindResumeSpot later starts again from it. Saving writes the state as JSON, and
 * loading is deferred until navigation links are processed, with the target resolved by GUID later
 * still.
 */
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
    public class PathFollowerComponent : ComponentKey
    {
        /// <summary>
        /// Checkpoint recorded by AdvanceCheckpoint; FindResumeSpot looks up the nearest spot to
        /// it, or to the entity's own position when it is null.
        /// </summary>
        private SpotNode myLastCheckPoint;
        /// <summary>
        /// Changed only through SetIsFollowing, apart from Reset paths that also call it, so each
        /// change can be logged.
        /// </summary>
        private bool myIsFollowing;
        /// <summary>
        /// Index into myCheckpoints; it can reach or pass the count, and GetNextSpot then falls
        /// back to the nearest spot to the entity.
        /// </summary>
        private int myCurrentCheckpoint;
        /// <summary>
        /// Only stored and handed out here; Reset sets it to null.
        /// </summary>
        private PooledList<SpotNode> myFoundPath;
        /// <summary>
        /// Owns the finding-process state and the listener set that the path-finding methods below
        /// delegate to.
        /// </summary>
        private readonly PathFindingJob pathFindingJob = new PathFindingJob();
        /// <summary>
        /// The list that is followed; StartPathTo rebuilds it and ClearTrip empties it.
        /// </summary>
        private readonly PooledList<SpotNode> myCheckpoints = new PooledList<SpotNode>(4, false, "");


        /// <summary>
        /// Latest path, written through ReplacePath or passed to the job by QueuePathFinding; it
        /// survives ClearTrip and is emptied only by ClearPath or Reset.
        /// </summary>
        private readonly PooledList<SpotNode> myPath = new PooledList<SpotNode>(4, false, "");
        /// <summary>
        /// Handed in by callers of QueuePathFinding; ClearTrip keeps it, and only Reset sets it
        /// back to 0.
        /// </summary>
        private int myThresholdIndex;
        /// <summary>
        /// Chooses between the distance test and the exact-place test in IsAtTarget.
        /// </summary>
        private bool myAtPlaceByDistance;
        private Entity myTarget;
        /// <summary>
        /// Read only while myAtPlaceByDistance is true.
        /// </summary>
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
        public void SetCurrentGroundType(TerrainType groundType)
        {
            myCurrentGroundType = groundType;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public TerrainType GetNextGroundType()
        {
            return myNextGroundType;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetNextGroundType(TerrainType groundType)
        {
            myNextGroundType = groundType;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool GetIsSnapped()
        {
            return myIsSnapped;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetIsSnapped(bool isSnapped)
        {
            myIsSnapped = isSnapped;
        }

        /// <summary>
        /// Drops per-trip state: following flag, checkpoints and index, target, distance mode and
        /// place name. The path, threshold index, ground types, snap flag, found path, last
        /// checkpoint and any running search are kept.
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

        /// <summary>
        /// ClearTrip first, then the longer-lived state, including cancelling any search with the
        /// process set to None.
        /// </summary>
        public override void Reset()
        {
            ClearTrip();
            myThresholdIndex = 0;
            SetCurrentGroundType(TerrainType.None);
            SetNextGroundType(TerrainType.None);
            SetIsSnapped(false);
            ClearPath();
            myFoundPath = null;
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
        public void SetTargetPlaceName(Str placeName)
        {
            myTargetPlaceName = placeName;
        }

        public Entity GetTarget()
        {
            return myTarget;
        }

        /// <summary>
        /// Switches arrival back to the exact-place test; myDistance keeps its old value but is no
        /// longer read.
        /// </summary>
        public void SetTarget(Entity target)
        {
            myTarget = target;
            myAtPlaceByDistance = false;
        }

        /// <summary>
        /// Arrival is tested against distance rather than the exact place, until SetTarget is
        /// called again.
        /// </summary>
        public void SetTargetAtDistance(Entity target, float distance)
        {
            myTarget = target;
            myDistance = distance;
            myAtPlaceByDistance = true;
        }

        /// <summary>
        /// Returns false with no target. Otherwise it hands the owner entity, this component and
        /// the target to PathFinderServer, using the distance test or the place test as the last
        /// setter chose.
        /// </summary>
        public bool IsAtTarget()
        {
            if (myTarget == null)
            {
                return false;
            }

            if (myAtPlaceByDistance)
            {
                return PathFinderServer.atDistance(base.GetOwner().getEntity(), this, myTarget, myDistance);
            }

            return PathFinderServer.atPlace(base.GetOwner().getEntity(), this, myTarget);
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
        public void SetFoundPath(PooledList<SpotNode> foundPath)
        {
            myFoundPath = foundPath;
        }

        /// <summary>
        /// Ignores its argument and leaves myPath as it is; ReplacePath is the call that changes
        /// the path.
        /// </summary>
        public void SetPathNoOp(IIndexedCollection<SpotNode> path)
        {

        }

        public void ClearPath()
        {
            myPath.clear();
        }

        /// <summary>
        /// Clears first, so a null path leaves myPath empty rather than unchanged.
        /// </summary>
        public void ReplacePath(IIndexedCollection<SpotNode> path)
        {
            ClearPath();
            if (path != null)
            {
                myPath.addAll(path);
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetCurrentCheckpointIndex()
        {
            return myCurrentCheckpoint;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetCurrentCheckpointIndex(int checkpointIndex)
        {
            myCurrentCheckpoint = checkpointIndex;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool GetIsFollowing()
        {
            return myIsFollowing;
        }

        /// <summary>
        /// Acts only on an actual change, so the debug log gets one line per transition and none
        /// for repeated calls with the same value.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetIsFollowing(bool isFollowing)
        {
            if (myIsFollowing != isFollowing)
            {
                if (GameContext.isClickDebug())
                {
                    GameContext.GetLogger(LogLevel.debug)?.Log(base.GetOwner().getEntity(), "isFollowing: " + isFollowing, Array.Empty<object>());
                }

                myIsFollowing = isFollowing;
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public PathFindingProcess GetFindingProcess()
        {
            return pathFindingJob.FindingProcess;
        }

        /// <summary>
        /// While a search is running, the new value goes through cancelPathFinding instead of plain
        /// assignment. For example, SetFindingProcess(None) during Finding cancels the search with
        /// None.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetFindingProcess(PathFindingProcess findingProcess)
        {
            if (pathFindingJob.FindingProcess == PathFindingProcess.Finding)
            {
                pathFindingJob.cancelPathFinding(findingProcess);
            }
            else
            {
                pathFindingJob.FindingProcess = findingProcess;
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetThresholdIndex()
        {
            return myThresholdIndex;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetThresholdIndex(int thresholdIndex)
        {
            myThresholdIndex = thresholdIndex;
        }

        public void ClearCheckpoints()
        {
            myCheckpoints.clear();
        }

        public void AddCheckpoint(SpotNode checkpoint)
        {
            myCheckpoints.add(checkpoint);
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
        /// Used by GetNextSpot when the entity is not following.
        /// </summary>
        private SpotNode FindResumeSpot()
        {
            if (myLastCheckPoint != null)
            {
                return ni.game.based.SpotManager.findNearestSpot(myLastCheckPoint.Position);
            }

            return ni.game.based.SpotManager.findNearestSpot(base.GetOwner().getComponent<EntityTransform>(EntityTransform.index).GetPosition2D());
        }

        /// <summary>
        /// Does nothing unless following. It clears the flag and records the checkpoint at the
        /// current index, or null when the index is past the end. It then tells the descriptor, if
        /// there is one, to stop following at the place. The index itself is not moved here.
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
        /// Three cases. While following with the index in range, it returns that checkpoint; with 3
        /// checkpoints and index 3, it returns the nearest spot to the entity's position. When not
        /// following, it uses FindResumeSpot.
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

        /// <summary>
        /// Gives every checkpoint that has a spot object the same fixed custom color; checkpoints
        /// without one are skipped.
        /// </summary>
        public void ColorCheckpoints()
        {
            int i = 0;
            while (i < myCheckpoints.GetCount())
            {
                SpotNode spotNode = myCheckpoints.GetItem(i);
                var arenaItemObject = spotNode.getSpot();
                if (arenaItemObject != null)
                {
                    arenaItemObject.setCustomColor("FF000080");
                }

                i++;
            }
        }

        /// <summary>
        /// Index of the first spot whose squared distance to spot is below HalfSquareSpotSize, or -1
        /// if none matches. Both overloads compare squared lengths, so no square root is taken.
        /// </summary>
        private int FindCheckpointIndex(SpotNode spot, IReadOnlyList<SpotNode> spots)
        {
            Vector2 position = spot.Position;
            for (int i = 0; i < spots.Count; i++)
            {
                SpotNode spotNode = spots[i];
                if ((position - spotNode.Position).SqrMagnitude() < ni.game.based.SpotManager.HalfSquareSpotSize)
                {
                    return i;
                }
            }

            return -1;
        }

        private int FindCheckpointIndex(SpotNode spot, PooledList<SpotNode> spots)
        {
            Vector2 position = spot.Position;
            for (int i = 0; i < spots.GetCount(); i++)
            {
                SpotNode spotNode = spots.GetItem(i);
                if ((position - spotNode.Position).SqrMagnitude() < ni.game.based.SpotManager.HalfSquareSpotSize)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Builds myCheckpoints in one of three ways. If the descriptor ignores spots, the result
        /// is a single terminator checkpoint at the target's dot position and layer. If the
        /// blackboard flag is set, myPath is copied and the index starts at 0. Otherwise myPath is
        /// copied and the index resumes from the previously next spot. Only the first way reads
        /// target.
        /// </summary>
        public void StartPathTo(Entity target)
        {
            GameObjectDescriptorComponent descriptor = base.GetOwner().getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            if (descriptor.GetGameObjectDescriptor() != null && descriptor.GetGameObjectDescriptor().isIgnoreSpots())
            {
                ClearTrip();
                Vector2 vector = DotsComponent.GetDotPosition(target, null);
                int layer = target.getComponent<EntityTransform>(EntityTransform.index).GetLayer();
                // Built here rather than found in the spot manager, so it is flagged as a
                // terminator and keeps its layer when serialized.
                myCheckpoints.add(new SpotNode(-1, vector.x, vector.y, 0.1f, layer, null, true));
                return;
            }

            // Read from the owner's blackboard on each call; an exact-path request takes myPath as
            // it stands, with no resume matching.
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
            int checkpointIndex = FindCheckpointIndex(spotNode, myCheckpoints);
            if (checkpointIndex != -1)
            {
                SetCurrentCheckpointIndex(checkpointIndex);
            }
        }

        /// <summary>
        /// Writes x and y for every spot; terminators also write their layer and flag, because on
        /// read only terminators are rebuilt from the data.
        /// </summary>
        private void SerializeSpots(JsonSerializer serializer, PooledList<SpotNode> spots, string key)
        {
            JsonSerializer.Array array = serializer.addArray(key);
            for (int i = 0; i < spots.GetCount(); i++)
            {
                SpotNode spotNode = spots.GetItem(i);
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
        /// Appends to spots without clearing it. Terminators are recreated from x, y and layer, and
        /// every other entry snaps to the nearest spot in the spot manager, with missing
        /// coordinates read as 0.
        /// </summary>
        private void DeserializeSpots(JsonSerializer serializer, PooledList<SpotNode> spots, string key)
        {
            JsonSerializer.Array jsonSerializerArray = serializer.getJsonSerializerArray(key);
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

                spots.add(spotNode);
            }
        }

        /// <summary>
        /// Writes the finding process as its enum name, path entries as positions only, and the
        /// target as its GUID string. myAtPlaceByDistance is written only when true and myDistance
        /// only when non-zero, so absent keys read back as false and 0.
        /// </summary>
        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);
            JsonSerializer jsonSerializer = serializer.addObject("PathFollowerComponent");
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
        /// Defers the whole read, including base.unSerialize, until deferred navigation links run;
        /// until then every field keeps its current value.
        /// </summary>
        public override void unSerialize(JsonSerializer serializer)
        {
            ni.game.based.LevelObject.addDeferredNavigationLink(new ActionHandler(() => DeserializeDeferred(serializer)));
        }

        /// <summary>
        /// Runs the read that unSerialize deferred.
        /// </summary>
        private void DeserializeDeferred(JsonSerializer serializer)
        {
            base.unSerialize(serializer);
            JsonSerializer jsonSerializer = serializer.getObject("PathFollowerComponent");
            // An empty or unknown process name leaves the current finding process untouched.
            string findingProcessName = jsonSerializer.getString("FindingProcess", "");
            PathFindingProcess findingProcess;
            if (!string.IsNullOrEmpty(findingProcessName) && Enum.TryParse<PathFindingProcess>(findingProcessName, out findingProcess))
            {
                SetFindingProcess(findingProcess);
            }

            SetThresholdIndex(jsonSerializer.getInt("ThresholdIndex", 0));
            SetIsFollowing(jsonSerializer.getBool("isFollowing"));
            // Assigned directly, with no check against the number of checkpoints restored below.
            myCurrentCheckpoint = jsonSerializer.getInt("myCurrentCheckpoint", 0);
            // Each saved position is snapped to the nearest spot, and entries are appended to
            // whatever myPath already holds.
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
            // The GUID is resolved in a second deferred link, so myTarget stays as it was until
            // entities can be looked up by GUID.
            string targetGuid = jsonSerializer.getString("myTarget");
            if (!string.IsNullOrEmpty(targetGuid))
            {
                Guid guid;
                Guid.TryParse(targetGuid, out guid);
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

        /// <summary>
        /// Passes this component's myPath along with the request.
        /// </summary>
        public void QueuePathFinding(SpotNode from, SpotNode to, int thresholdIndex, PathFinderServer.PathFindingResult pathFindingResult)
        {
            pathFindingJob.queuePathFinding(from, to, thresholdIndex, pathFindingResult, myPath);
        }

        public void CancelPathFinding()
        {
            pathFindingJob.cancelPathFinding(PathFindingProcess.None);
        }

        /// <summary>
        /// Listeners go on the job's listener set, not on the component.
        /// </summary>
        public void AddListener(ActionHandler listener)
        {
            pathFindingJob.getListeners().AddListener(listener);
        }

        public void RemoveListener(ActionHandler listener)
        {
            pathFindingJob.getListeners().RemoveListener(listener);
        }

#endregion

        /// <summary>
        /// Only stored and returned; neither ClearTrip nor Reset touches it.
        /// </summary>
        public void SetTempTargetSpot(SpotNode spot)
        {
            myTempTargetSpot = spot;
        }

        public SpotNode GetTempTargetSpot()
        {
            return myTempTargetSpot;
        }

        /// <summary>
        /// Both ground types are set back to TerrainType.None by Reset.
        /// </summary>
        private TerrainType myCurrentGroundType;
        private TerrainType myNextGroundType;
        private bool myIsSnapped;
        private SpotNode myTempTargetSpot = null;
    }
}
