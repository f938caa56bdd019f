/*
 * SpotNode is a point of a pathing graph. It is either free-standing with its own position or
 * backed by an entity whose transform holds the position. Entities that affect the point register
 * as cost providers keyed by entity. Each add or remove recomputes two maxima, one over all
 * providers and one over room separators only, and Cost and getCostForRoomSeparators return them.
 * isOnlyBlocker and getRoomSeparatorsCount inspect the separators whose cost reaches a threshold.
 * When the backing spot has debug info enabled, each cost change queues the spot for a delayed
 * text refresh through the job processor.
 */
namespace ni.game.spots
{
	using System;
	using System.Collections.Generic;
    using App;
    using Collections;
    using Components;
    using Events;
    using ni.algo.graph;
    using ni.events;
    using ni.game.based;
    using ni.terrain;
    using ni.utils.str;
    using UnityEngine;

	public class SpotNode : IComparable
    {
        /// <summary>
        /// Pairs an entity with the cost it imposes. Equals and GetHashCode use only the entity, so
        /// a lookup can match with a probe of any cost, and addCostProvider keeps one provider per
        /// entity.
        /// </summary>
        public class CostProvider
        {
            public CostProvider(Core.Entity entity, float cost, bool isRoomSeparator)
            {
                myEntity = entity;
                myCost = cost;
                myRoomSeparator = isRoomSeparator;
            }

            public Core.Entity myEntity;
            public float myCost;
            public readonly bool myRoomSeparator;

            public override bool Equals(object obj)
            {
                Core.Entity other = ((CostProvider) obj).myEntity;
                return myEntity.Equals(other);
            }

            public override int GetHashCode()
            {
                return myEntity.GetHashCode();
            }
        }
        
        /// <summary>
        /// A reused probe for lookups by entity. Its entity is overwritten before each Find, Remove
        /// or contains check, so lookups allocate nothing, but each lookup must finish before the
        /// next one sets the key.
        /// </summary>
        private readonly CostProvider mySearchKey = new CostProvider(null, 0f, false);

        public Core.Entity myEntity;
        /// <summary>
        /// Used only while no entity backs the node. With an entity, Position and
        /// getPositionAsVector3 go to the entity transform instead, while createEntity still reads
        /// this field.
        /// </summary>
        private Vector3 myPosition;
        
        public readonly int myType;
        public readonly int myLayer;
        public TerrainType myTerrainType;
        public readonly float myRadius;

        public bool Enabled { get; set; } = true;
        public float SpeedCoefficient { get; set; } = 1f;

        public SpotNode myConnectedNode;
        public Node<SpotNode> myGraphNode;

        /// <summary>
        /// Set only in the constructor, from an entity passed there. A node whose entity is created
        /// later by createEntity keeps a null spot here and in getSpot.
        /// </summary>
        private readonly Spot mySpot;
        private readonly bool myPathTerminator;
        
        public Str SpecialMovingGroundObject { get; set; }
        public Str SpecialMovingGroundSequence { get; set; }
        public int SpecialMovingGroundCameraIndex { get; set; }

        private static int debugUpdateJob;
        
        /// <summary>
        /// Maximum cost over all providers. updateCost resets it to FREE_COST before scanning.
        /// </summary>
        private float myCost = SpotManager.FREE_COST;
        /// <summary>
        /// Same maximum, but counting only providers flagged as room separators.
        /// </summary>
        private float myCostForSeparators = SpotManager.FREE_COST;
        public float myPathCost;
        
        private readonly SearchableList<CostProvider> myCostProviders = new SearchableList<CostProvider>(4);
        
        
        /// <summary>
        /// z is derived from the layer and y through EntityTransform.CalculateZ. When an entity is
        /// given, it must carry a SpotTypeComponent, whose spot is linked back to this node.
        /// </summary>
        public SpotNode(int type, float x, float y, float radius, int layer, Core.Entity entity = null, bool isPathTerminator = false)
		{
            myRadius = radius;
            myType = type;
            myLayer = layer;

            myPathTerminator = isPathTerminator;
            
            myEntity = entity;
            if (myEntity != null)
            {
                mySpot = myEntity.GetComponent<SpotTypeComponent>(SpotTypeComponent.index).mySpot;
                mySpot.mySpotData = this;
            }
            
            myPosition.x = x;
            myPosition.y = y;
            myPosition.z = EntityTransform.CalculateZ(layer, y);
        }

        /// <summary>
        /// An existing provider for the entity gets the new cost but keeps its original
        /// room-separator flag; otherwise a new provider is appended. In both cases the maxima are
        /// recomputed.
        /// </summary>
        public void addCostProvider(Core.Entity entity, float cost, bool isRoomSeparator)
        {
            mySearchKey.myEntity = entity;
            CostProvider returnedInstance = myCostProviders.Find(mySearchKey);

            if (returnedInstance != null)
            {
                returnedInstance.myCost = cost;
            }
            else
            {
                myCostProviders.Add(new CostProvider(entity, cost, isRoomSeparator));
            }
            
            updateCost();
        }

        /// <summary>
        /// Returns 0 for an entity with no provider, which cannot be told apart from a provider
        /// whose cost is 0; hasCostForEntity makes that distinction.
        /// </summary>
        public float getCostForEntity(Core.Entity entity)
        {
            mySearchKey.myEntity = entity;
            CostProvider returnedInstance = myCostProviders.Find(mySearchKey);

            if (returnedInstance != null)
            {
                return returnedInstance.myCost;
            }

            return 0f;
        }

        public void removeCostProvider(Core.Entity entity)
        {
            mySearchKey.myEntity = entity;

            // An entity with no provider leaves the list unchanged, so the recompute is skipped.
            if (!myCostProviders.Remove(mySearchKey))
            {
                return;
            }

            updateCost();
        }

        public IIndexedCollection<CostProvider> getCostProviders()
        {
            return myCostProviders;
        }

        /// <summary>
        /// Only room separators whose cost reaches the threshold count as blockers. The result is
        /// true only when the given entity is one of them and no other entity is. For example, with
        /// threshold 3, separator A at 5 and separator B at 2, asking about A gives true; raising B
        /// to 4 makes it false. With no qualifying separators the result is false.
        /// </summary>
        public bool isOnlyBlocker(Core.Entity entity, float threshold)
        {
            bool isBlocker = false;
            
            for (int i = myCostProviders.GetCount() - 1; i >= 0; --i)
            {
                CostProvider costProvider = myCostProviders.GetItem(i);
                if (costProvider.myRoomSeparator && threshold <= costProvider.myCost)
                {
                    if (costProvider.myEntity.Equals(entity))
                    {
                        isBlocker = true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return isBlocker;
        }

        public int getRoomSeparatorsCount(float threshold)
        {
            int count = 0;
            
            for (int i = 0; i < myCostProviders.GetCount(); ++i)
            {
                CostProvider costProvider = myCostProviders.GetItem(i);
                
                if (costProvider.myRoomSeparator && threshold <= costProvider.myCost)
                {
                    ++count;
                }
            }

            return count;
        }

        /// <summary>
        /// Both maxima start at FREE_COST, so providers below it never lower them. For example, a
        /// separator at 3 and a non-separator at 7, both above FREE_COST, give Cost 7 and a
        /// separator cost of 3.
        /// </summary>
        private void updateCost()
        {
            myCost = SpotManager.FREE_COST;
            myCostForSeparators = SpotManager.FREE_COST;
            
            for (int i = 0; i < myCostProviders.GetCount(); ++i)
            {
                var costProvider = myCostProviders.GetItem(i);
                var cost = costProvider.myCost;
                
                if (myCost < cost)
                {
                    myCost = cost;
                }
                
                if (costProvider.myRoomSeparator && myCostForSeparators < cost)
                {
                    myCostForSeparators = cost;
                }
            }

            _debug_updateTextInfo();
        }

        public float Cost
        {
            get { return myCost; }
        }

        public float getCostForRoomSeparators()
        {
            return myCostForSeparators;
        }
        
        
        /// <summary>
        /// debugUpdateJob stays nonzero until the scheduled job runs, so at most one refresh is
        /// pending. Further requests only add spots to updateList.
        /// </summary>
        void processInfo()
        {
            if (debugUpdateJob == 0)
            {
                debugUpdateJob = GameContext.jobProcessor.Schedule(1000L, new JobCallback(_debug_showTextInfo), "_debug_showTextInfo", false, 0, null);
            }
        }

        /// <summary>
        /// Static and shared by every node, so one scheduled job refreshes every spot queued since
        /// the last run.
        /// </summary>
        private static readonly PooledList<Spot> updateList = new PooledList<Spot>(4, true, "SpotNode.updateList");

        /// <summary>
        /// Refreshes each queued spot's text, then resets the job id so the next cost change can
        /// schedule again, and empties the list.
        /// </summary>
        private void _debug_showTextInfo()
        {
            
            for (int i = 0; i < updateList.GetCount(); ++i)
            {
                updateList.GetItem(i)._debug_showTextInfo(true);
            }

            debugUpdateJob = 0;
            
            updateList.Clear();
            
            if (updateList.GetCount() > 0)
            {
                processInfo();
            }
        }

        /// <summary>
        /// Queues only when the node has a spot with debug info enabled, so nodes without a spot
        /// never schedule jobs.
        /// </summary>
        public void _debug_updateTextInfo()
        {
            if (mySpot != null && mySpot._debug_isDebugInfoEnabled())
            {
                updateList.Add(mySpot);
                processInfo();
            }
        }

        public Spot getSpot()
        {
            return mySpot;
        }

        /// <summary>
        /// Assigning the Vector2 to the local Vector3 sets z to 0, which replaces the layer-based z
        /// from the constructor. The entity path passes the value to the transform instead.
        /// </summary>
        public Vector2 Position
        {
            get
            {
                if (myEntity != null)
                {
                    return myEntity.GetComponent<EntityTransform>(EntityTransform.index).GetPosition();
                }

                return myPosition;
            }
            set
            {
                if (myEntity != null)
                {
                    myEntity.GetComponent<EntityTransform>(EntityTransform.index).SetPosition(value);
                }
                else
                {
                    myPosition = value;
                }
            }
        }

        /// <summary>
        /// Unlike Position, this keeps z, either from the entity transform or from the local field.
        /// </summary>
        public Vector3 getPositionAsVector3()
        {
            if (myEntity != null)
            {
                return myEntity.GetComponent<EntityTransform>(EntityTransform.index).GetPosition();
            }
            
            return myPosition;
        }

        public bool isTerminator()
        {
            return myPathTerminator;
        }

        /// <summary>
        /// Creates the entity from the stored type, position, layer and radius. Visibility switches
        /// the renderer and transform auto-update, and ApplyChanges runs once so the transform is
        /// current even when the entity starts hidden.
        /// </summary>
        public void createEntity(bool isVisible)
        {
            myEntity = SpotManager._sys_createEntityForSpot(myType, myPosition.x, myPosition.y, myLayer, myRadius);

            var sc = myEntity.GetComponent<SpotTypeComponent>(SpotTypeComponent.index);
            sc.mySpot.rendererHolder.Enabled = isVisible;
            sc.mySpot.TransformDataComponent.SetAutoUpdate(isVisible);
            sc.mySpot.TransformDataComponent.ApplyChanges();
        }

        /// <summary>
        /// The first call creates the entity. Later calls only toggle the renderer and auto-update,
        /// without calling ApplyChanges.
        /// </summary>
        public void showSpot(bool isVisible)
        {
            if (myEntity == null)
            {
                createEntity(isVisible);
                return;
            }
            
            var sc = myEntity.GetComponent<SpotTypeComponent>(SpotTypeComponent.index);
            sc.mySpot.rendererHolder.Enabled = isVisible;
            sc.mySpot.TransformDataComponent.SetAutoUpdate(isVisible);
        }

        public bool hasCostForEntity(Core.Entity entity)
        {
            mySearchKey.myEntity = entity;
            return myCostProviders.Find(mySearchKey) != null;
        }

        /// <summary>
        /// Orders nodes by the difference of hash codes. SpotNode does not override GetHashCode, so
        /// the order follows object identity rather than position or cost.
        /// </summary>
        public int CompareTo(object obj)
        {
            SpotNode node = (SpotNode) obj;
            return GetHashCode() - node.GetHashCode();
        }

        /// <summary>
        /// Each Room takes the next value of the static RoomIndex counter, so indices stay unique
        /// unless the public counter is reset. Equality and hashing use only that index.
        /// </summary>
        public class Room
        {
            public readonly int myIndex;

            public bool Blocked { get; set; }

            public Room(bool blocked)
            {
                myIndex = RoomIndex++;
                this.Blocked = blocked;
            }

            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                return myIndex == ((Room) obj).myIndex;
            }

            public override int GetHashCode()
            {
                return myIndex.GetHashCode();
            }

            public static int RoomIndex = 0;
        }
    }

    public class AllSpotsUnblockedEvent : AbstractEvent
    {
	}
}
