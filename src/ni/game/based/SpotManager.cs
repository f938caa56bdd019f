    /*
     * Keeps every navigation spot of the level, links the spots into a graph through a voxel grid,
     * and splits that graph into rooms for each unit size class so that reachability can be
     * checked room to room instead of spot to spot. Unit animators are registered first: each gets
     * a cost threshold from its bounds footprint, and close thresholds share one index that keys
     * the room maps, the room lists and the ignored base names. Once spots exist, buildGraph must
     * run before findNearestSpot, findNearestSpotIndex and the cost setters, which return early
     * until then; rooms are cut by the spots' cost providers present when createNavigationMaps
     * runs. Path queries end in _areRoomsConnected, a Dijkstra search over the room graph that
     * uses the static FROM_ROOMS, TO_ROOMS and ROOMS sets, which callers guard with a lock on
     * myRoomsGraph. clear resets spots, rooms and graph state but keeps the registered thresholds
     * and unit names.
     */
    using System.Collections.Generic;
    using UnityEngine;
    using ni.game.spots;
    using ni.algo.cache;
    using ni.algo.graph;
    using ni.game.logic;
    using ni.animation.mesh;
    using ni.ui;
    using ni.ui.controls;
    using ni.utils;
    using ni.utils.str;
    using ni.utils.debug;
    using App;
    using Events;
    using Spots;
    using Collections;
    using Components;
    using Core;
    using Entity = Core.Entity;
    using ComponentKey = Core.ComponentKey;
    
    namespace ni.game.based
    {
        /// <summary>
        /// All state is static and shared by every caller, so there is one set of spots, rooms and
        /// thresholds at a time; clear is the only reset.
        /// </summary>
        public static class SpotManager
        {
            public const float SPOT_SIZE_COEFF = 2f;

            /// <summary>
            /// Once unblockAllSpots sets this, _areRoomsConnected answers true for any pair of
            /// rooms. Only clear sets it back to false.
            /// </summary>
            public static bool isAllUnblocked { get; private set; }

            /// <summary>
            /// Name written to each spot entity's blackboard; the same value then selects which
            /// dots DotsComponent clones for that entity.
            /// </summary>
            private static readonly Str str_Spot = Str.create("Spot");

            /// <summary>
            /// Holds every SpotNode made by createSpot or createEntityForSpot. buildGraph hands it
            /// to the voxel manager, and the show and frame loops walk it from MaxNode through
            /// Next.
            /// </summary>
            private static readonly ObjectRedBlackTree mySpots = new ObjectRedBlackTree();
            public static readonly float MINIMAL_COST = 99f;
            public static readonly float FREE_COST = 1f;

            //map graphs
            private static readonly Graph<SpotNode.Room> myRoomsGraph = new Graph<SpotNode.Room>();
            /// <summary>
            /// For each threshold index, the room nodes made by _createNavigationMap in creation
            /// order. An entry stays null until that index gets its first room.
            /// </summary>
            public static readonly ItemList<List<Node<SpotNode.Room>>> myRooms = new ItemList<List<Node<SpotNode.Room>>>(8);

            /// <summary>
            /// Set by _buildGraph and reset by clear. The voxel lookups and cost setters check it
            /// because mySpotVoxelManager only exists after a build.
            /// </summary>
            private static bool isGraphBuilt = false;
            /// <summary>
            /// Grid that buckets spots by position. It is made by _buildGraph, so it is null until
            /// the first build.
            /// </summary>
            private static SpotVoxelManager mySpotVoxelManager;

            /// <summary>
            /// Work stack for the flood fill in fillRoom; shared so no stack is allocated per room,
            /// and empty whenever fillRoom returns.
            /// </summary>
            private static readonly Stack<Node<SpotNode>> myStackForRoomProcessing = new Stack<Node<SpotNode>>();
            /// <summary>
            /// For each threshold index, maps each flooded spot to its room. Entries are appended
            /// together with myThresholds and myUnitBases, so the three lists share indices.
            /// </summary>
            private static readonly ItemList<Dictionary<SpotNode, Node<SpotNode.Room>>> myThresholdsMap = new ItemList<Dictionary<SpotNode, Node<SpotNode.Room>>>(8);

            /// <summary>
            /// Cost thresholds, one per size class. A spot whose cost for an entity reaches the
            /// class threshold counts as blocked for units of that class.
            /// </summary>
            private static readonly ItemList<float> myThresholds = new ItemList<float>(8);
            /// <summary>
            /// Base cost from which each unit threshold is derived: 100 minus half the smaller side
            /// of the unit's footprint.
            /// </summary>
            public const float BUSY_SPOT_COST = 100f;
            public const float BELOW_BUSY_SPOT_COST = 99.9999f;
            /// <summary>
            /// Cost given to spots under a production object's bounds. The spot filters also
            /// compare spot types against this value.
            /// </summary>
            public const float BLOCKED_BUSY_SPOT_COST = 100000;
            /// <summary>
            /// Lowest threshold registered so far. It starts at BUSY_SPOT_COST, the value a unit
            /// with no bounds polygon gets.
            /// </summary>
            private static float myMinimalThreshold = BUSY_SPOT_COST;

            /// <summary>
            /// Default spot radius. In _buildGraph two spots are linked when the sum of their radii
            /// exceeds their distance, so two default spots link when closer than 0.24.
            /// </summary>
            public const float SpotSize = 0.12f;
            /// <summary>
            /// 0.12 squared, that is 0.0144.
            /// </summary>
            public static readonly float SquareSpotSize = SpotSize * SpotSize;
            /// <summary>
            /// Half of SquareSpotSize, that is 0.0072.
            /// </summary>
            public static readonly float HalfSquareSpotSize = SquareSpotSize / 2f;

            /// <summary>
            /// Spots claimed by characters. _sys_isPathExist will not return a spot found here as a
            /// free target.
            /// </summary>
            private static readonly PooledList<SpotNode> busySpotsByCharacters = new PooledList<SpotNode>(4, true, "SpotManager.busySpotsByCharacters");

            /// <summary>
            /// Marks the spot as taken by a character until unlockSpotByCharacter is called with
            /// the same node.
            /// </summary>
            public static void lockSpotByCharacter(SpotNode spotNode)
            {
                busySpotsByCharacters.Add(spotNode);
            }

            public static void unlockSpotByCharacter(SpotNode spotNode)
            {
                // Releases a spot marked by lockSpotByCharacter.
                busySpotsByCharacters.Remove(spotNode);
            }

            public static bool checkSpotByCharacter(SpotNode spotNode)
            {
                // True while the spot is held by a character. _sys_isPathExist uses this to skip
                // taken target spots.
                return busySpotsByCharacters.Contains(spotNode);
            }

            public static float getThresholdByIndex(int index)
            {
                // Returns the threshold value for an index from getUnitThreshold, not the index
                // itself.
                return myThresholds.Get(index);
            }

            /// <summary>
            /// Maps a unit animator name to its threshold index. Several names can share one index.
            /// </summary>
            private static readonly KeyedRegistry<Str, int> myUnitThresholds = new KeyedRegistry<Str, int>(true, "SpotManager.myUnitThresholds");
            /// <summary>
            /// For each threshold index, the base animator names whose blockers units of that class
            /// ignore when rooms are built.
            /// </summary>
            private static readonly ItemList<List<Str>> myUnitBases = new ItemList<List<Str>>(8);

            /// <summary>
            /// Derives a threshold for the named unit from the extents of its bounds polygon and
            /// registers it. A name that is already registered is left unchanged.
            /// </summary>
            public static void registerUnitThreshold(Str unitAnimatorName)
            {
                if (myUnitThresholds.ContainsKey(unitAnimatorName))
                {
                    return;
                }

                // A temporary animator is built only to read its bounds part. It is destroyed once
                // the extents are known.
                MeshAnimator animator = MeshAnimatorClass.build(unitAnimatorName);

                MeshPolygon bounds = animator.getPart(PartTypeEnum.bounds) as MeshPolygon;

                // Start the extents at the opposite limits so the first point read sets all four.
                float minX = float.MaxValue;
                float minZ = float.MaxValue;
                float maxX = float.MinValue;
                float maxZ = float.MinValue;
                if (bounds != null)
                {
                    // Points 0 through count minus 2 are read, so the last point is not taken into
                    // the extents.
                    int count = bounds.getPointsCount();
                    for (int i = 0; i < count - 1; i++)
                    {
                        // The polygon's y coordinate is treated as the ground z axis for the
                        // footprint.
                        Vector2 point = bounds.getPoint(i).Position;

                        if (minX > point.x)
                        {
                            minX = point.x;
                        }
                        if (maxX < point.x)
                        {
                            maxX = point.x;
                        }

                        if (minZ > point.y)
                        {
                            minZ = point.y;
                        }
                        if (maxZ < point.y)
                        {
                            maxZ = point.y;
                        }
                    }
                }
                else
                {
                    // Without a bounds polygon the footprint is zero and the threshold stays at
                    // 100.
                    minX = 0;
                    minZ = 0;
                    maxX = 0;
                    maxZ = 0;
                }

                // Worked example: width 0.4 and height 0.2 give 100 minus 0.2 / 2, so the
                // threshold is 99.9. The smaller side decides, so larger units get lower
                // thresholds.
                float width = maxX - minX;
                float height = maxZ - minZ;
                float threshold = SpotManager.BUSY_SPOT_COST;

                if (width > height)
                {
                    threshold -= height / 2f;
                }
                else
                {
                    threshold -= width / 2f;
                }

                // Destroy the temporary animator before registering, because only the computed
                // number is kept.
                animator.destroy();
                
                _sys_registerNewUnitThreshold(unitAnimatorName, threshold);
            }

            /// <summary>
            /// Files the threshold under an existing index when it falls in some value's band
            /// [value, 1.5 * value); otherwise it opens a new index.
            /// </summary>
            public static void _sys_registerNewUnitThreshold(Str unitAnimatorName, float threshold)
            {
                bool isNew = true;
                // Defaults to the next free slot, which is the index a new threshold will take.
                int index = myThresholds.Count();
                for (int i = 0; i < myThresholds.Count(); i++)
                {
                    float value = myThresholds.Get(i);
                    // Worked example: with 99.8 stored, a new 99.9 satisfies 99.8 <= 99.9 < 149.7
                    // and reuses that index. A new 99.7 is below 99.8, so it gets its own index.
                    float valueUp = value * 1.5f;

                    if (value <= threshold && valueUp > threshold)
                    {
                        index = i;
                        isNew = false;
                        break;
                    }
                }

                // The minimum is tracked with the exact value even when the threshold joins an
                // existing index.
                if(myMinimalThreshold > threshold)
                {
                    myMinimalThreshold = threshold;
                }

                // A new index appends one entry to each of the three parallel lists. The code
                // relies on the single-argument Set placing them at position index, the former
                // Count.
                if (isNew)
                {
                    myThresholds.Set(threshold);
                    myThresholdsMap.Set(new Dictionary<SpotNode, Node<SpotNode.Room>>());
                    List<Str> list = new List<Str>();
                    myUnitBases.Set(list);
                }

                // Calling this directly with a registered name overwrites that name's index.
                myUnitThresholds.Set(unitAnimatorName, index);
            }

            /// <summary>
            /// The lowest exact threshold ever registered, not the value stored at any particular
            /// index.
            /// </summary>
            public static float getMinimalThreshold()
            {
                return myMinimalThreshold;
            }

            /// <summary>
            /// Returns the threshold index, which getThresholdByIndex, getUnitBases, getRoom and
            /// the path queries expect.
            /// </summary>
            public static int getUnitThreshold(Str unitAnimatorName)
            {
                return myUnitThresholds.GetValueByKey(unitAnimatorName);
            }

            /// <summary>
            /// Records a base name for the threshold index of unitRole. It does nothing when
            /// unitRole has no threshold registered, so units must be registered first, and a name
            /// already in the list is not added twice.
            /// </summary>
            public static void registerUnitBaseName(Str baseAnimatorName, Str unitRole)
            {
                if (myUnitThresholds.ContainsKey(unitRole))
                {
                    List<Str> list = myUnitBases.Get(getUnitThreshold(unitRole));
                    if (!list.Contains(baseAnimatorName))
                    {
                        list.Add(baseAnimatorName);
                    }
                }
            }

            public static IIndexedMap<Str, int> getUnitThresholds()
            {
                // Exposes the live registry, so callers see later registrations.
                return myUnitThresholds;
            }

            public static List<Str> getUnitBases(int thresholdIndex)
            {
                // Returns the list for that index; registerUnitBaseName adds to this same list.
                return myUnitBases.Get(thresholdIndex);
            }

            /// <summary>
            /// Returns the position of the closest spot inside the candidate list of the voxel
            /// holding the position. It returns -1 before buildGraph or when that voxel is empty.
            /// The index is only meaningful against that same voxel's list.
            /// </summary>
            public static int findNearestSpotIndex(Vector3 position)
            {
                if (!isGraphBuilt)
                {
                    return -1;
                }

                int result = -1;
                // Only the one voxel under the position is searched, so a closer spot in a
                // neighbouring voxel is not considered.
                List<Node<SpotNode>> candidates = mySpotVoxelManager.getSpotVoxel(position.x, position.y).getSpots();
                if (candidates.Count > 0)
                {
                    float distance = float.MaxValue;
                    for (int i = 0; i < candidates.Count; i++)
                    {
                        Core.Entity spotEntity = candidates[i].getValue().myEntity;

                        // In the editor each candidate's frame is reset to its type, which clears
                        // the marker a previous showNearestSpot set.
                        if (GameContext.EditorMode)
                        {
                            SpotTypeComponent sc = spotEntity.get<SpotTypeComponent>(SpotTypeComponent.index);
                            sc.mySpot.setFrame(sc.mySpot.getType());
                        }

                        Vector2 position2 = (Vector2)spotEntity.get<EntityTransform>(EntityTransform.index).GetPosition();

                        // Compared as squared 2D distances, so no square root is taken. Unlike
                        // findNearestSpot, disabled spots are included, and on equal distance the
                        // lowest index wins.
                        float newDistance = ((Vector2)position - position2).sqrMagnitude;
                        if (newDistance < distance)
                        {
                            distance = newDistance;
                            result = i;
                        }
                    }
                }

                return result;
            }

            private static SpotVoxel getSpotVoxel(Vector2 position)
            {
                return mySpotVoxelManager.getSpotVoxel(position.x, position.y);
            }

            /// <summary>
            /// Sets frame 3 on the spot that findNearestSpotIndex picks for the position. It does
            /// nothing before buildGraph or when nothing is found.
            /// </summary>
            public static void showNearestSpot(Vector3 position)
            {
                if (!isGraphBuilt)
                {
                    return;
                }

                int index = findNearestSpotIndex(position);
                if (index != -1)
                {
                    // The voxel is looked up again with the same position, so the index refers to
                    // the list it was computed from.
                    mySpotVoxelManager.getSpotVoxel(position.x, position.y).getSpots()[index].getValue().myEntity.get<SpotTypeComponent>(SpotTypeComponent.index).mySpot.setFrame(3);
                }
            }

            /// <summary>
            /// Removes the entity's spot from mySpots using its mySpotData as the key. An entity
            /// without a SpotTypeComponent is ignored.
            /// </summary>
            public static void removeSpot(Core.Entity entity)
            {
                SpotTypeComponent component = entity.get<SpotTypeComponent>(SpotTypeComponent.index);
                if (component != null)
                {
                    mySpots.Remove((System.IComparable)component.mySpot.mySpotData);
                }
            }

            /// <summary>
            /// Adds a spot with no entity or visual. setOwnTypeToSpots skips such spots because
            /// their myEntity is null.
            /// </summary>
            public static SpotNode createSpot(int type, float x, float y, int layer, float radius = SpotSize)
            {
                SpotNode node = new SpotNode(type, x, y, radius, layer, null);
                mySpots.Insert(node);
                return node;
            }

            /// <summary>
            /// Creates the visual entity first, then a SpotNode that refers to it, and inserts only
            /// the node into mySpots.
            /// </summary>
            public static Entity createEntityForSpot(int type, float x, float y, int layer, float radius = SpotSize)
            {
                Entity entity = _sys_createEntityForSpot(type, x, y, layer, radius);
                SpotNode node = new SpotNode(type, x, y, radius, layer, entity);
                mySpots.Insert(node);
                return entity;
            }

            public static int getSpotCount()
            {
                return mySpots.Count;
            }

            /// <summary>
            /// Builds a Spot view under the level object and wraps it in an entity with spot, name,
            /// dots and transform components set from the arguments.
            /// </summary>
            public static Entity _sys_createEntityForSpot(int type, float x, float y, int layer, float radius = SpotSize)
            {
                Spot spot = SpotClass.build("spot");
                LevelObject.getLevelObject().addChild(spot);
                bool isEditorMode = GameContext.EditorMode;
                // Spots are drawn only in editor mode.
                spot.rendererHolder.Enabled = isEditorMode;
                Entity entity = EntityUtils.createEntityWithCommonComponents(spot.getEntity());
                SpotTypeComponent spotComponent = entity.getOrAdd<SpotTypeComponent>(SpotTypeComponent.index);
                spotComponent.mySpot = spot;
                spotComponent.mySpot.setup(radius, GameContext.EditorMode);
                spotComponent.mySpot.setType(type);
                BlackboardComponent linkComponent = entity.get<BlackboardComponent>(BlackboardComponent.index);
                linkComponent.SetNameComponentData(str_Spot);

                DotsComponent linkerComponent = entity.getOrAdd<DotsComponent>(DotsComponent.index);
                linkerComponent.ResetDots();
                linkerComponent.CloneDotsByData(linkComponent.GetNameComponentData());

                EntityTransform tdc = entity.get<EntityTransform>(EntityTransform.index);
                tdc.SetBaseObject(spot);
                // The transform follows the view automatically only in editor mode, where spots
                // can be moved.
                tdc.SetAutoUpdate(isEditorMode);
                tdc.SetX(x);
                tdc.SetY(y);
                tdc.SetLayer(layer);

                // A small z of 0.001 places the view slightly off the z = 0 plane.
                spotComponent.mySpot.transform.position = new Vector3(x, y, 0.001f);

                if (GameContext.EditorMode)
                {
                    // Hover events on the view are forwarded as entity hover events, and only in
                    // the editor.
                    spotComponent.mySpot.addBubbleListener(EventDispatcher._hoverEnterEvent, delegate (IEvent evt)
                    {
                        EntityEnterHoverEvent.apply(entity);
                    });

                    spotComponent.mySpot.addBubbleListener(EventDispatcher._hoverLeaveEvent, delegate (IEvent evt)
                    {
                        EntityLeaveHoverEvent.apply(entity);
                    });
                }

                return entity;
            }

            /// <summary>
            /// Resets spots, rooms and flags for a new graph. Registered thresholds, unit names and
            /// base names survive.
            /// </summary>
            public static void clear()
            {
                isGraphBuilt = false;
                isAllUnblocked = false;

                myRoomsGraph.clear();
                myRooms.Clear();

                mySpots.Clear();
                // Room numbering restarts, so myIndex values are only unique within one build.
                SpotNode.Room.RoomIndex = 0;

                myStackForRoomProcessing.Clear();

                // The per-threshold dictionaries are emptied, not dropped, so every registered
                // threshold index still has a map to fill.
                for (int i = 0; i < myThresholdsMap.Count(); i++)
                {
                    myThresholdsMap.Get(i).Clear();
                }

                busySpotsByCharacters.Clear();
            }

            /// <summary>
            /// Applies an object's footprint to the spot graph. Spots inside its blockerBounds get
            /// spotCost through the descriptor, and spots inside its bounds become target spots.
            /// Either part may be missing.
            /// </summary>
            public static void setSpotsCost(Entity entity, float spotCost)
            {
                if (!isGraphBuilt)
                {
                    return;
                }

                MeshAnimator animator = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();

                EntityTransform tdc = animator.TransformDataComponent;

                GameObjectDescriptorComponent gdc = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);

                MeshPolygon boundsPolygon = animator.getPartByType(PartTypeEnum.blockerBounds, false) as MeshPolygon;
                if (boundsPolygon != null)
                {
                    setSpotsCostUnderBlockerBounds(tdc, gdc, boundsPolygon, entity, spotCost);
                }

                boundsPolygon = animator.getPartByType(PartTypeEnum.bounds, false) as MeshPolygon;

                if (boundsPolygon != null)
                {
                    addTargetSpot(tdc, gdc, boundsPolygon);
                }
            }

            /// <summary>
            /// Shared scratch list of the voxels under a polygon's vertices. Each helper clears it
            /// before filling it.
            /// </summary>
            static readonly PooledList<SpotVoxel> cachedListVoxels = new PooledList<SpotVoxel>(4, true, "SpotManager.cachedListVoxels");

            /// <summary>
            /// Blocks with spotCost every matching spot inside the polygon, checking only voxels
            /// that contain a polygon vertex.
            /// </summary>
            private static void setSpotsCostUnderBlockerBounds(EntityTransform tdc, GameObjectDescriptorComponent gdc, MeshPolygon boundsPolygon, Entity entity, float spotCost)
            {
                Vector2 tdcOffset = tdc.GetPosition2D();

                cachedListVoxels.Clear();

                System.Collections.Generic.IReadOnlyList<PolyPoint> boundsPoints = boundsPolygon.getPolyPoints();
                // A voxel that holds several vertices is listed, and its spots visited, once per
                // vertex.
                for (int k = boundsPoints.Count - 1; k >= 0; k--)
                {
                    cachedListVoxels.Add(getSpotVoxel(boundsPoints[k].Position + tdcOffset));
                }

                for (int i = cachedListVoxels.GetCount() - 1; i >= 0; i--)
                {
                    System.Collections.Generic.List<Node<SpotNode>> candidates = cachedListVoxels.GetItem(i).getSpots();
                    for (int j = 0; j < candidates.Count; j++)
                    {
                        SpotNode spot = candidates[j].getValue();
                        // Only spots on the entity's layer that are enabled and whose type value
                        // is below BLOCKED_BUSY_SPOT_COST are considered.
                        if (spot.myLayer == tdc.GetLayer() && spot.Enabled && spot.myType < BLOCKED_BUSY_SPOT_COST)
                        {
                            // The polygon is in the entity's local space, so each spot is moved
                            // into it by subtracting the entity's position.
                            if (boundsPolygon.containsPoint(spot.Position - tdcOffset))
                            {
                                gdc.BlockSpot(spot, entity, spotCost);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Same voxel walk and filter as the blocker pass, but each spot inside the polygon is
            /// added to the descriptor's target spots.
            /// </summary>
            private static void addTargetSpot(EntityTransform tdc, GameObjectDescriptorComponent gdc, MeshPolygon boundsPolygon)
            {
                Vector2 tdcOffset = tdc.GetPosition2D();

                cachedListVoxels.Clear();

                System.Collections.Generic.IReadOnlyList<PolyPoint> boundsPoints = boundsPolygon.getPolyPoints();
                for (int k = boundsPoints.Count - 1; k >= 0; k--)
                {
                    cachedListVoxels.Add(getSpotVoxel(boundsPoints[k].Position + tdcOffset));
                }

                for (int i = cachedListVoxels.GetCount() - 1; i >= 0; i--)
                {
                    System.Collections.Generic.List<Node<SpotNode>> candidates = cachedListVoxels.GetItem(i).getSpots();
                    for (int j = 0; j < candidates.Count; j++)
                    {
                        SpotNode spot = candidates[j].getValue();
                        if (spot.myLayer == tdc.GetLayer() && spot.Enabled && spot.myType < BLOCKED_BUSY_SPOT_COST)
                        {
                            if (boundsPolygon.containsPoint(spot.Position - tdcOffset))
                            {
                                gdc.AddTargetSpot(spot);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Like setSpotsCost, but for production objects. Spots under blockerBounds get
            /// BUSY_SPOT_COST, then spots under bounds get BLOCKED_BUSY_SPOT_COST both as a cost
            /// provider and as a descriptor block. Nothing happens when the object has no
            /// blockerBounds.
            /// </summary>
            public static void setProductionSpotsCost(Entity entity)
            {
                if (!isGraphBuilt)
                {
                    return;
                }

                MeshAnimator animator = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();

                MeshPolygon boundsPolygon = animator.getPartByType(PartTypeEnum.blockerBounds, false) as MeshPolygon;
                if (boundsPolygon != null)
                {
                    GameObjectDescriptorComponent gdc = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
                    EntityTransform tdc = animator.TransformDataComponent;
                    Vector2 tdcOffset = tdc.GetPosition2D();

                    cachedListVoxels.Clear();
                    System.Collections.Generic.IReadOnlyList<PolyPoint> boundsPoints = boundsPolygon.getPolyPoints();
                    for (int i = boundsPoints.Count - 1; i >= 0; i--)
                    {
                        cachedListVoxels.Add(getSpotVoxel(boundsPoints[i].Position + tdcOffset));
                    }

                    for (int i = cachedListVoxels.GetCount() - 1; i >= 0; i--)
                    {
                        System.Collections.Generic.List<Node<SpotNode>> candidates = cachedListVoxels.GetItem(i).getSpots();
                        for (int j = 0; j < candidates.Count; j++)
                        {
                            SpotNode spot = candidates[j].getValue();
                            if (spot.myLayer == tdc.GetLayer() && spot.Enabled && spot.myType < BLOCKED_BUSY_SPOT_COST)
                            {
                                if (boundsPolygon.containsPoint(spot.Position - tdcOffset))
                                {
                                    // For each blocked spot the full target-spot pass over the
                                    // same polygon is run again.
                                    gdc.BlockSpot(spot, entity, BUSY_SPOT_COST);
                                    addTargetSpot(tdc, gdc, boundsPolygon);
                                }
                            }
                        }
                    }

                    // The bounds pass reuses the blockerBounds position offset and stops when
                    // there is no bounds part.
                    boundsPolygon = animator.getPartByType(PartTypeEnum.bounds, false) as MeshPolygon;
                    if (boundsPolygon == null)
                    {
                        return;
                    }
                    cachedListVoxels.Clear();
                    boundsPoints = boundsPolygon.getPolyPoints();
                    for (int i = boundsPoints.Count - 1; i >= 0; i--)
                    {
                        cachedListVoxels.Add(getSpotVoxel(boundsPoints[i].Position + tdcOffset));
                    }

                    for (int i = cachedListVoxels.GetCount() - 1; i >= 0; i--)
                    {
                        System.Collections.Generic.List<Node<SpotNode>> candidates = cachedListVoxels.GetItem(i).getSpots();
                        for (int j = 0; j < candidates.Count; j++)
                        {
                            SpotNode spot = candidates[j].getValue();
                            if (spot.myLayer == tdc.GetLayer() && spot.Enabled && spot.myType < BLOCKED_BUSY_SPOT_COST)
                            {
                                if (boundsPolygon.containsPoint(spot.Position - tdcOffset))
                                {
                                    // The spot itself gets this entity as a cost provider with the
                                    // top cost and the flag set to true. loadRoomIdentity treats
                                    // providers with myRoomSeparator set as room boundaries.
                                    spot.addCostProvider(entity, BLOCKED_BUSY_SPOT_COST, true);
                                    gdc.BlockSpot(spot, entity, BLOCKED_BUSY_SPOT_COST);
                                    addTargetSpot(tdc, gdc, boundsPolygon);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Builds the spot graph over a 40 by 40 field with a voxel step of 0.15.
            /// </summary>
            public static void buildGraph(Graph<SpotNode> graph)
            {
                _buildGraph(graph, 40f, 40f, 0.15f);
            }

            /// <summary>
            /// Buckets all spots into voxels, then links spots that touch. It also sets
            /// isGraphBuilt first, so lookups work right after this call.
            /// </summary>
            public static void _buildGraph(Graph<SpotNode> graph, float fieldWidth, float fieldHeight, float spotStep, float s = 0f)
            {
                isGraphBuilt = true;

                // Worked example: 40 / 0.15 = 266.67, truncated to 266 voxels per side.
                int w = (int)(fieldWidth / spotStep);
                int h = (int)(fieldHeight / spotStep);
                mySpotVoxelManager = new SpotVoxelManager(w, h, fieldWidth, fieldHeight);
                // The voxel manager adds the spots to the graph; the loops below rely on each
                // spot's myGraphNode being set by that step.
                mySpotVoxelManager.addSpots(graph, mySpots);

                System.Collections.Generic.IReadOnlyList<SpotVoxel> voxels = mySpotVoxelManager.getVoxels();
                for (int i = voxels.Count, j = 0; j < i; j++)
                {
                    System.Collections.Generic.List<Node<SpotNode>> spots = voxels[j].getSpots();
                    for (int candidatesI = spots.Count, candidatesJ = 0; candidatesJ < candidatesI; candidatesJ++)
                    {
                        Node<SpotNode> node = spots[candidatesJ];
                        SpotNode spot = node.getValue();

                        // An explicit connection is linked both ways regardless of distance or
                        // type.
                        SpotNode connectedSpot = spot.myConnectedNode;
                        if (connectedSpot != null)
                        {
                            connectedSpot.myGraphNode.linkBiDirection(spot.myGraphNode);
                        }

                        Vector2 position = spot.Position;
                        int type = spot.myType;
                        float radius = spot.myRadius;
                        // Only earlier entries of the same voxel list are compared, so each pair
                        // in a voxel is checked once and spots in different voxel lists are not
                        // linked here.
                        for (int p = 0; p < candidatesJ; p++)
                        {
                            Node<SpotNode> otherNode = spots[p];
                            SpotNode spotNode = otherNode.getValue();
                            int otherType = spotNode.myType;

                            // Types below 1000 link freely with each other. A spot of type 1000 or
                            // more links only with spots of exactly its own type.
                            if (type < 1000 || type == otherType)
                            {
                                if (otherType < 1000 || type == otherType)
                                {
                                    // Types 0 and 1 are never linked to each other, even when they
                                    // overlap.
                                    if (!(type == 0 && otherType == 1) && !(type == 1 && otherType == 0))
                                    {
                                        Vector2 otherPosition = spotNode.Position;
                                        float distance = (position - otherPosition).magnitude;
                                        // Worked example: two spots of radius 0.12 at distance 0.2
                                        // link, since 0.24 > 0.2. At distance 0.25 they do not.
                                        if (radius + spotNode.myRadius > distance)
                                        {
                                            node.linkBiDirection(otherNode);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Builds rooms for every registered threshold index. This needs buildGraph and the
            /// spots' cost providers in place first.
            /// </summary>
            public static void createNavigationMaps(Graph<SpotNode> graph)
            {
                for (int i = 0; i < myThresholds.Count(); i++)
                {
                    _createNavigationMap(graph, i);
                }
            }

            /// <summary>
            /// Identity of the room currently being filled. _createNavigationMap loads it before
            /// fillRoom, which compares each neighbour's identity against it.
            /// </summary>
            static readonly List<Entity> foundedBlockers = new List<Entity>();
            /// <summary>
            /// Scratch identity of the neighbour being tested in fillRoom.
            /// </summary>
            static readonly List<Entity> foundedBlockersTemp = new List<Entity>();

            /// <summary>
            /// Fills identity with the entities that separate rooms at this spot for this
            /// threshold, sorted by ID. Two spots belong in one room only when these lists match
            /// element by element.
            /// </summary>
            private static void loadRoomIdentity(List<Entity> identity, SpotNode spotNode, float costThreshold, List<Str> bases)
            {
                identity.Clear();

                IIndexedCollection<SpotNode.CostProvider> providers = spotNode.getCostProviders();

                for (int j = providers.GetCount(), k = 0; k < j; k++)
                {
                    SpotNode.CostProvider provider = providers.GetItem(k);

                    // Only providers marked as room separators whose cost reaches the threshold
                    // count as blockers.
                    if (provider.myRoomSeparator && provider.myCost >= costThreshold)
                    {
                        MeshAnimatorComponent unit = provider.myEntity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index);
                        // A blocker whose animator name is one of this class's base names is
                        // ignored. Entities without a mesh animator always count.
                        if (unit == null || bases.IndexOf(unit.GetMeshAnimator().getName()) == -1)
                        {
                            identity.Add(provider.myEntity);
                        }
                    }
                }

                // Sorting by ID makes the comparison in fillRoom independent of the order in which
                // providers were added.
                QuickSorter.Sort<Entity>(identity, 0, identity.Count, VersionedEntityComparer.comparer);
            }

            /// <summary>
            /// Floods the spot graph into rooms for one threshold index. Each unvisited enabled
            /// spot that has no room yet seeds a room, and fillRoom spreads it to every neighbour
            /// reachable through spots with the same blocker identity.
            /// </summary>
            public static void _createNavigationMap(Graph<SpotNode> graph, int thresholdIndex)
            {
                // Visited flags from any earlier pass are cleared on both graphs before flooding.
                graph.clearNodeStates();
                myRoomsGraph.clearNodeStates();

                // The map is not cleared here, so a spot already assigned in an earlier run keeps
                // its room and does not seed another.
                Dictionary<SpotNode, Node<SpotNode.Room>> thresholds = myThresholdsMap.Get(thresholdIndex);

                float costThreshold = myThresholds.Get(thresholdIndex);

                int count = graph.getNodesCount();
                List<Str> bases = getUnitBases(thresholdIndex);
                for (int i = 0; i < count; i++)
                {
                    Node<SpotNode> node = graph.getNode(i);
                    // Disabled spots are marked visited but never get a room, so they split rooms
                    // apart.
                    if (!node.Visited)
                    {
                        node.Visited = true;
                        SpotNode spotNode = node.getValue();
                        if (spotNode.Enabled)
                        {
                            loadRoomIdentity(foundedBlockers, spotNode, costThreshold, bases);

                            Node<SpotNode.Room> room;

                            // The seed's identity is already in foundedBlockers from the line
                            // above; fillRoom depends on that.
                            thresholds.TryGetValue(spotNode, out room);
                            if (room == null)
                            {
                                // The room is flagged as blocked when its spots have at least one
                                // separating blocker.
                                SpotNode.Room newRoom = new SpotNode.Room(foundedBlockers.Count > 0);
                                room = myRoomsGraph.addNode(newRoom);

                                thresholds.Add(spotNode, room);
                                fillRoom(node, room, costThreshold, thresholds, bases);

                                List<Node<SpotNode.Room>> rooms = myRooms.Get(thresholdIndex);
                                if (rooms == null)
                                {
                                    rooms = new List<Node<SpotNode.Room>>();
                                    myRooms.Set(thresholdIndex, rooms);
                                }
                                rooms.Add(room);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Depth-first flood from node with an explicit stack. Compatible unvisited neighbours
            /// join the room; incompatible neighbours that already have a room are linked to it in
            /// the room graph.
            /// </summary>
            private static void fillRoom(Node<SpotNode> node, Node<SpotNode.Room> room, float costThreshold, Dictionary<SpotNode, Node<SpotNode.Room>> thresholds, List<Str> bases)
            {
                myStackForRoomProcessing.Push(node);
                do
                {
                    node = myStackForRoomProcessing.Pop();

                    IIndexedCollection<Node<SpotNode>> children = node.getChildren();
                    for (int k = children.GetCount(), i = 0; i < k; i++)
                    {
                        Node<SpotNode> child = children.GetItem(i);
                        SpotNode childValue = child.getValue();
                        if (childValue.Enabled)
                        {
                            loadRoomIdentity(foundedBlockersTemp, childValue, costThreshold, bases);

                            bool isCompatible = false;
                            // Compared against the seed's identity in foundedBlockers, which stays
                            // fixed for the whole room.
                            int roomIndentitySize = foundedBlockers.Count;

                            // Identities of different lengths are incompatible without comparing
                            // elements.
                            if (roomIndentitySize == foundedBlockersTemp.Count)
                            {
                                isCompatible = true;
                                for (int j = 0; j < roomIndentitySize; j++)
                                {
                                    if (!foundedBlockers[j].Equals(foundedBlockersTemp[j]))
                                    {
                                        isCompatible = false;
                                        break;
                                    }
                                }
                            }

                            // A visited compatible neighbour is already in this room. A visited
                            // incompatible one gets a room link when it has a room.
                            if (child.Visited)
                            {
                                if (!isCompatible)
                                {
                                    Node<SpotNode.Room> temp;
                                    thresholds.TryGetValue(child.getValue(), out temp);
                                    if (temp != null)
                                    {
                                        room.linkBiDirection(temp);
                                    }
                                }
                            }
                            else if (isCompatible)
                            {
                                // Marking the child visited before pushing it keeps it from being
                                // pushed twice.
                                child.Visited = true;
                                thresholds.Add(childValue, room);
                                myStackForRoomProcessing.Push(child);
                            }
                            else
                            {
                                // An unvisited incompatible neighbour usually has no room yet, so
                                // nothing is linked now. The link is then made from its side when
                                // its own room is filled and sees this spot as visited and
                                // incompatible.
                                Node<SpotNode.Room> temp;
                                thresholds.TryGetValue(child.getValue(), out temp);
                                if (temp != null)
                                {
                                    room.linkBiDirection(temp);
                                }
                            }
                        }
                    }
                }
                while (myStackForRoomProcessing.Count > 0);
            }

            /// <summary>
            /// Returns null when the spot was never flooded for that threshold, for example a
            /// disabled spot or one added after the last createNavigationMaps.
            /// </summary>
            public static Node<SpotNode.Room> getRoom(SpotNode spot, int thresholdIndex)
            {
                Node<SpotNode.Room> result;
                myThresholdsMap.Get(thresholdIndex).TryGetValue(spot, out result);
                return result;
            }

            /// <summary>
            /// Rooms the search may cross even when blocked: the start room and the rooms of the
            /// spots the walker itself blocks. Callers clear and fill it before _areRoomsConnected
            /// adds the start room.
            /// </summary>
            static readonly HashSet<SpotNode.Room> FROM_ROOMS = new HashSet<SpotNode.Room>();
            /// <summary>
            /// The goal room, which the search may also enter when blocked. It is reset on each
            /// _areRoomsConnected call.
            /// </summary>
            static readonly HashSet<SpotNode.Room> TO_ROOMS = new HashSet<SpotNode.Room>();

            /// <summary>
            /// Receives the path rooms found by Dijkstra; only whether it is empty is read.
            /// </summary>
            static readonly PooledList<SpotNode.Room> ROOMS = new PooledList<SpotNode.Room>(4, true, "SpotManager.ROOMS");

            /// <summary>
            /// Collects rooms unblocked by removeBlocker.
            /// </summary>
            static readonly PooledList<Node<SpotNode.Room>> myRoomsCache = new PooledList<Node<SpotNode.Room>>(4, true, "SpotManager.myRoomsCache");
            /// <summary>
            /// Checks whether units of the given class can reach the target entity from fromSpot,
            /// testing each room of the target's busy spots. When returnSpotFreeForCharacter is
            /// set, spotNode receives a reachable target spot not held by a character. A start spot
            /// with no room returns false.
            /// </summary>
            public static bool _sys_isPathExist(SpotNode fromSpot, Entity to, IIndexedCollection<SpotNode> toBusySpots, int thresholdIndex, IIndexedCollection<SpotNode> fromBusySpots, bool returnSpotFreeForCharacter, out SpotNode spotNode)
            {
                spotNode = null;

                Dictionary<SpotNode, Node<SpotNode.Room>> thresholds = myThresholdsMap.Get(thresholdIndex);
                Node<SpotNode.Room> fromRoom;
                // fromRoom is found before the lock, so the early return takes no lock.
                thresholds.TryGetValue(fromSpot, out fromRoom);
                if (fromRoom == null)
                {
                    return false;
                }

                // The lock guards the shared static room sets, cachedRooms and the Dijkstra
                // output.
                lock (myRoomsGraph)
                {
                    FROM_ROOMS.Clear();
                    // With explicit busy spots, each one's room may be crossed even if blocked. A
                    // busy spot with no room only logs an error.
                    if (fromBusySpots != null)
                    {
                        for (int k = fromBusySpots.GetCount() - 1; k >= 0; k--)
                        {
                            SpotNode spot = fromBusySpots.GetItem(k);
                            if (thresholds.ContainsKey(spot))
                            {
                                Node<SpotNode.Room> room = thresholds[spot];
                                FROM_ROOMS.Add(room.getValue());
                            }
                            else
                            {
                                UnityEngine.Debug.LogError("hi!");
                            }
                        }
                    }
                    else
                    {
                        // Without explicit busy spots, the rooms of all spots blocked by the
                        // entities that give fromSpot its cost are used instead.
                        IIndexedCollection<SpotNode.CostProvider> providers = fromSpot.getCostProviders();
                        for (int i = 0; i < providers.GetCount(); i++)
                        {
                            GameObjectDescriptorComponent busySpots = providers.GetItem(i).myEntity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
                            if (busySpots != null)
                            {
                                IIndexedCollection<SpotNode> spots = busySpots.GetBusySpots();
                                for (int k = 0; k < spots.GetCount(); k++)
                                {
                                    Node<SpotNode.Room> busyRoom;
                                    if (thresholds.TryGetValue(spots.GetItem(k), out busyRoom))
                                    {
                                        FROM_ROOMS.Add(busyRoom.getValue());
                                    }
                                }
                            }
                        }
                    }

                    // cachedRooms collects target rooms for this call; a room is tested only when
                    // cachedRooms.Add returns true.
                    cachedRooms.Clear();

                    bool isBlockedRoomFound = false;
                    bool isFreeRoomFound = false;
                    IIndexedCollection<SpotNode> targetSpots = to.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetTargetSpots();
                    SpotNode freeSpot = null;
                    float thresholdByIndex = getThresholdByIndex(thresholdIndex);

                    // Worked example: if one busy spot costs at least the threshold and its room
                    // is reachable but has no free target spot, isBlockedRoomFound is set and the
                    // final answer is false, even when another spot's room was free.
                    for (int i = 0; i < toBusySpots.GetCount(); i++)
                    {
                        SpotNode busySpot = toBusySpots.GetItem(i);
                        Node<SpotNode.Room> toRoom;
                        thresholds.TryGetValue(busySpot, out toRoom);
                        if (toRoom != null && cachedRooms.Add(toRoom))
                        {
                            // The cost is taken for the target entity itself.
                            float busyCost = busySpot.getCostForEntity(to);

                            // At or above the threshold the spot counts as blocked. A connected
                            // room with a free target spot returns at once; without
                            // returnSpotFreeForCharacter any connected room returns true.
                            if (thresholdByIndex <= busyCost)
                            {
                                if (_areRoomsConnected(fromRoom, toRoom))
                                {
                                    if (returnSpotFreeForCharacter)
                                    {
                                        if (targetSpots.Contains(busySpot) && !checkSpotByCharacter(busySpot))
                                        {
                                            spotNode = busySpot;
                                            return true;
                                        }
                                    }
                                    else
                                    {
                                        return true;
                                    }
                                }

                                // Reached both for unconnected rooms and for connected ones
                                // without a free target spot.
                                isBlockedRoomFound = true;
                            }
                            else if (_areRoomsConnected(fromRoom, toRoom))
                            {
                                // Below the threshold the spot is passable. A connected room is
                                // recorded, and with returnSpotFreeForCharacter only a target spot
                                // not held by a character counts; a later one replaces an earlier
                                // one.
                                if (returnSpotFreeForCharacter)
                                {
                                    if (targetSpots.Contains(busySpot) && !checkSpotByCharacter(busySpot))
                                    {
                                        freeSpot = busySpot;
                                        isFreeRoomFound = true;
                                    }
                                }
                                else
                                {
                                    isFreeRoomFound = true;
                                }
                            }
                        }
                    }

                    // spotNode gets the last free spot even when the result is false.
                    spotNode = freeSpot;
                    return !isBlockedRoomFound && isFreeRoomFound;
                }
            }

            /// <summary>
            /// Checks whether toSpot's room is reachable from fromSpot's room for one threshold
            /// index. fromBusySpots names rooms that may be crossed when blocked; spots without a
            /// room are skipped silently.
            /// </summary>
            public static bool _sys_isPathExist(SpotNode fromSpot, SpotNode toSpot, int thresholdIndex, IIndexedCollection<SpotNode> fromBusySpots = null)
            {
                Dictionary<SpotNode, Node<SpotNode.Room>> thresholds = myThresholdsMap.Get(thresholdIndex);
                Node<SpotNode.Room> fromRoom;
                thresholds.TryGetValue(fromSpot, out fromRoom);
                if (fromRoom == null)
                {
                    return false;
                }

                lock (myRoomsGraph)
                {
                    FROM_ROOMS.Clear();
                    if (fromBusySpots != null)
                    {
                        for (int k = fromBusySpots.GetCount() - 1; k >= 0; k--)
                        {
                            SpotNode spot = fromBusySpots.GetItem(k);
                            if (thresholds.ContainsKey(spot))
                            {
                                Node<SpotNode.Room> room = thresholds[spot];
                                FROM_ROOMS.Add(room.getValue());
                            }
                        }
                    }

                    // cachedRooms is reset so the single target room is always tested.
                    if(cachedRooms.GetCount() > 0)
                    {
                        cachedRooms.Clear();
                    }

                    Node<SpotNode.Room> toRoom;
                    thresholds.TryGetValue(toSpot, out toRoom);
                    // A target spot with no room for this threshold gives false.
                    if (toRoom != null && cachedRooms.Add(toRoom) && _areRoomsConnected(fromRoom, toRoom))
                    {
                        return true;
                    }

                    return false;
                }
            }

            /// <summary>
            /// Logs, for threshold index 0, the index of every room reachable from the given room,
            /// as a debugging aid.
            /// </summary>
            public static void report(Node<SpotNode.Room> from)
            {
                lock (myRoomsGraph)
                {
                    UnityEngine.Debug.LogError("*: " + from.getValue().myIndex.ToString());

                    List<Node<SpotNode.Room>> rooms = myRooms.Get(0);
                    for (int i = 0; i < rooms.Count; i++)
                    {
                        // FROM_ROOMS is cleared for each pair so that only from is crossable as a
                        // blocked start room.
                        FROM_ROOMS.Clear();
                        if (from.getValue().myIndex != rooms[i].getValue().myIndex)
                        {
                            if (_areRoomsConnected(from, rooms[i]))
                            {
                                UnityEngine.Debug.LogError("rooms: " + from.getValue().myIndex.ToString() + " " + rooms[i].getValue().myIndex.ToString());
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// True when both rooms share an index, when everything is unblocked, or when Dijkstra
            /// finds a non-empty path in the room graph. Callers must have filled FROM_ROOMS and
            /// hold the lock on myRoomsGraph.
            /// </summary>
            private static bool _areRoomsConnected(Node<SpotNode.Room> fromRoom, Node<SpotNode.Room> toRoom)
            {
                if(isAllUnblocked)
                {
                    return true;
                }

                if (fromRoom.getValue().myIndex == toRoom.getValue().myIndex)
                {
                    return true;
                }

                TO_ROOMS.Clear();
                // The start room joins whatever the caller already placed in FROM_ROOMS.
                FROM_ROOMS.Add(fromRoom.getValue());
                TO_ROOMS.Add(toRoom.getValue());

                ROOMS.Clear();

                // The step cost comes from costPathDelegate and the priority from
                // priorityPathDijkstraDelegate, which is always 0, so no distance estimate steers
                // the search.
                bool isPathFound = Dijkstra<SpotNode.Room>.findPath(myRoomsGraph, fromRoom, toRoom, costPathDelegate, priorityPathDijkstraDelegate, 0f, ROOMS);
                if (!isPathFound)
                {
                    return false;
                }

                // A successful search must also have written at least one room to ROOMS.
                return ROOMS.GetCount() > 0;
            }

            /// <summary>
            /// Spots are shown in the editor, or otherwise as the DebugShowSpots setting says,
            /// which defaults to true.
            /// </summary>
            public static bool isSpotsVisible()
            {
                return GameContext.EditorMode || DebugConfig.getBool("DebugShowSpots", true);
            }

            public static void unblockAllSpots()
            {
                // Makes every later room query succeed until clear runs; room flags themselves are
                // not changed.
                isAllUnblocked = true;
            }

            /// <summary>
            /// Resets each spot view's frame to its own type, which clears markers such as the one
            /// set by showNearestSpot. Spots without an entity are skipped.
            /// </summary>
            public static void setOwnTypeToSpots()
            {
                ObjectRedBlackTree spotsList = mySpots;
                if (spotsList != null)
                {
                    for (TreeNode spot = spotsList.MaxNode(); spot != null; spot = spotsList.Next(spot))
                    {
                        SpotNode entity = (SpotNode)spot.Key;

                        if (entity.myEntity != null)
                        {
                            SpotTypeComponent component = entity.myEntity.get<SpotTypeComponent>(SpotTypeComponent.index);
                            component.mySpot.setFrame(component.mySpot.getType());
                        }
                    }
                }
                else
                {
                    UnityEngine.Debug.LogError("No spots to set type");
                }
            }

            /// <summary>
            /// Picks where a unit at fromSpot should walk to reach toEntity. It first tries a free
            /// interaction dot, then the target spots, then the busy spots, returning the first
            /// reachable spot. isMovingToDot tells the caller whether a dot was chosen.
            /// </summary>
            public static SpotNode getTargetSpotIfPathExist(SpotNode fromSpot, Entity toEntity, int thresholdIndex, out bool isMovingToDot)
            {
                isMovingToDot = false;

                if (fromSpot == null || toEntity == null)
                {
                    return null;
                }

                EntityTransform toTDC = toEntity.get<EntityTransform>(EntityTransform.index);
                if (toTDC == null)
                {
                    return null;
                }

                BlackboardComponent toBlackboard = toEntity.get<BlackboardComponent>(BlackboardComponent.index);
                DotsComponent toDots = toEntity.get<DotsComponent>(DotsComponent.index);

                if (toDots != null)
                {
                    EntityList<Dot> array = toDots.GetDots();
                    for (int i = 0; i < array.Count(); i++)
                    {
                        Dot dot = array.Get(i);
                        // The dot data is compared by reference, so it must be the same Str object
                        // as SystemStrings.str_interaction. Dots already busy are skipped.
                        if (object.ReferenceEquals(dot.myData, SystemStrings.str_interaction) && toDots.IsBusy(dot.myId) == false)
                        {
                            // The dot's world position is mapped to the nearest enabled spot in
                            // its voxel, and that spot must be reachable.
                            SpotNode spotNode = findNearestSpot(DotsComponent.ComputeWorldPosition(toEntity, dot, toTDC, false));
                            if (spotNode != null && _sys_isPathExist(fromSpot, spotNode, thresholdIndex))
                            {
                                if (toBlackboard != null)
                                {
                                    // The chosen dot's id is written to the target's blackboard,
                                    // when there is one, so it can be claimed on arrival.
                                    toBlackboard.SetString(SystemStrings.str_DotToBeOccupied, dot.myId.ToString());
                                }
                                isMovingToDot = true;
                                return spotNode;
                            }
                        }
                    }
                }

                // Without a descriptor component there is nothing more to try, and null is
                // returned.
                GameObjectDescriptorComponent gdc = toEntity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
                if (gdc != null)
                {
                    IIndexedCollection<SpotNode> targetSpots = gdc.GetTargetSpots();
                    if (targetSpots.GetCount() != 0)
                    {
                        PooledList<SpotNode> temp = myCachePool.allocPooledObject() as PooledList<SpotNode>;
                        try
                        {
                            temp.Clear();
                            
                            SpotNode result;
                            // Target spots are tried first and must not be held by a character to
                            // be returned.
                            if (_sys_isPathExist(fromSpot, toEntity, targetSpots, thresholdIndex, (IIndexedCollection<SpotNode>)null, true, out result))
                            {
                                return result;
                            }
                        }
                        finally
                        {
                            myCachePool.dispose(temp);
                        }
                    }

                    // Busy spots are the fallback when no target spot gave a result.
                    IIndexedCollection<SpotNode> busySpots = gdc.GetBusySpots();
                    if (busySpots.GetCount() != 0)
                    {
                        PooledList<SpotNode> temp = myCachePool.allocPooledObject() as PooledList<SpotNode>;
                        try
                        {
                            temp.Clear();

                            SpotNode result;
                            if (_sys_isPathExist(fromSpot, toEntity, busySpots, thresholdIndex, (IIndexedCollection<SpotNode>)null, true, out result))
                            {
                                return result;
                            }
                        }
                        finally
                        {
                            myCachePool.dispose(temp);
                        }
                    }
                }

                return null;
            }

            /// <summary>
            /// Returns the closest enabled spot in the voxel holding the position, or null before
            /// buildGraph or when that voxel has no enabled spot.
            /// </summary>
            public static SpotNode findNearestSpot(Vector3 position)
            {
                if (!isGraphBuilt)
                {
                    return null;
                }

                List<Node<SpotNode>> candidates = mySpotVoxelManager.getSpotVoxel(position.x, position.y).getSpots();
                int index = -1;
                if (candidates.Count > 0)
                {
                    float distance = float.MaxValue;
                    // Walking backwards with a strict comparison means that on equal distances the
                    // higher index wins.
                    for (int i = candidates.Count - 1; i >= 0; i--)
                    {
                        if (candidates[i].Enabled)
                        {
                            float newDistance = ((Vector2)position - candidates[i].getValue().Position).sqrMagnitude;
                            if (newDistance < distance)
                            {
                                distance = newDistance;
                                index = i;
                            }
                        }
                    }
                }

                if(index == -1)
                {
                    return null;
                }
                return candidates[index].getValue();
            }

            /// <summary>
            /// Stores the visibility in DebugConfig, which isSpotsVisible also reads, and applies
            /// it to every spot in mySpots.
            /// </summary>
            public static void showSpots(bool isVisible)
            {
                DebugConfig.setBool("DebugShowSpots", isVisible);

                ObjectRedBlackTree spotsList = mySpots;
                for (TreeNode spot = spotsList.MaxNode(); spot != null; spot = spotsList.Next(spot))
                {
                    ((SpotNode)spot.Key).showSpot(isVisible);
                }
            }

            /// <summary>
            /// Refreshes the debug text of every spot in mySpots.
            /// </summary>
            public static void showSpotsDebugText()
            {
                ObjectRedBlackTree spotsList = mySpots;
                for (TreeNode spot = spotsList.MaxNode(); spot != null; spot = spotsList.Next(spot))
                {
                    ((SpotNode)spot.Key)._debug_updateTextInfo();
                }
            }

            /// <summary>
            /// Removes an entity's blocking from its busy spots. A room is unblocked for a
            /// threshold when this entity's cost there reaches it and the spot has exactly one room
            /// separator at that cost; then the entity's cost providers are removed.
            /// </summary>
            public static void removeBlocker(Entity versionedEntity, IIndexedCollection<SpotNode> busySpots)
            {
                myRoomsCache.Clear();

                for (int j = 0; j < myThresholds.Count(); j++)
                {
                    float thresholdIndexCost = myThresholds.Get(j);
                    Dictionary<SpotNode, Node<SpotNode.Room>> thresholds = myThresholdsMap.Get(j);
                    for (int i = 0; i < busySpots.GetCount(); i++)
                    {
                        SpotNode busySpot = busySpots.GetItem(i);
                        float myCost = busySpot.getCostForEntity(versionedEntity);

                        Node<SpotNode.Room> busySpotRoom;
                        thresholds.TryGetValue(busySpot, out busySpotRoom);

                        // Worked example: with threshold 99.9 and this entity giving cost 100 as
                        // the only separator, the room is unblocked. A second separator leaves it
                        // blocked.
                        if (thresholdIndexCost <= myCost && busySpotRoom != null && busySpot.getRoomSeparatorsCount(thresholdIndexCost) == 1)
                        {
                            myRoomsCache.Add(busySpotRoom);
                            busySpotRoom.getValue().Blocked = false;
                        }
                    }
                }

                // Providers are removed only after every threshold is checked, because the first
                // pass reads this entity's cost and the separator count.
                for (int j = 0; j < myThresholds.Count(); j++)
                {
                    for (int i = 0; i < busySpots.GetCount(); i++)
                    {
                        busySpots.GetItem(i).removeCostProvider(versionedEntity);
                    }
                }
            }

            /// <summary>
            /// Always 0, so the search adds no heuristic term.
            /// </summary>
            private static float priorityPathDijkstraDelegate(Node<SpotNode.Room> node, Node<SpotNode.Room> goal, float costThreshold)
            {
                return 0;
            }

            /// <summary>
            /// A blocked room is given cost -1 unless it is a start or goal room; any other step
            /// costs 1.
            /// </summary>
            private static float costPathDelegate(SpotNode.Room parent, SpotNode.Room child, float costThreshold)
            {
                if (child.Blocked)
                {
                    if (!FROM_ROOMS.Contains(child) && !TO_ROOMS.Contains(child))
                    {
                        return -1;
                    }
                }

                return 1;
            }

            /// <summary>
            /// Target rooms seen by the current path query, used together with the lock on
            /// myRoomsGraph.
            /// </summary>
            static readonly PooledList<Node<SpotNode.Room>> cachedRooms = new PooledList<Node<SpotNode.Room>>(4, true, "SpotManager.cachedRooms");

            static readonly CachePoolManager manager = new CachePoolManager();
            /// <summary>
            /// Pool of scratch spot lists made and cleared by CachePoolManager.
            /// </summary>
            static readonly ObjectsPool myCachePool = new ObjectsPool("", 1, manager, null, manager);

            /// <summary>
            /// Creates and resets the pooled PooledList&lt;SpotNode&gt; objects for myCachePool;
            /// dispose only clears the list so it can be handed out again.
            /// </summary>
            private class CachePoolManager : ICreator, IDisposer
            {
                public object create(string allocator)
                {
                    return new PooledList<SpotNode>(4, false);
                }

                public object create()
                {
                    return new PooledList<SpotNode>(4, false);
                }

                public string getAllocatorName()
                {
                    return string.Empty;
                }

                public void dispose(object obj)
                {
                    ((PooledList<SpotNode>)obj).Clear();
                }
            }

            /// <summary>
            /// Orders entities by ID so room identities are sorted the same way for every spot.
            /// </summary>
            private class VersionedEntityComparer : IComparer<Entity>
            {
                public static readonly VersionedEntityComparer comparer = new VersionedEntityComparer();

                public int Compare(Entity a, Entity b)
                {
                    return a.getID().CompareTo(b.getID());
                }
            }
        }
        
    }
