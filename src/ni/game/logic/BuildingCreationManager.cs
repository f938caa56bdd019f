/*
 * Runs the placement of a new building in a level, from a translucent preview entity through to
 * either a placed building or a cancelled one with its cost given back. createBuilding makes the
 * preview from BuildingData, adds a block polygon part to its mesh and fades in a perimeter for
 * it, along with the terrain areas of the matching type. While the preview moves,
 * setBuildingPosition snaps the mouse position, checks it against terrain and may nudge it back
 * toward the last valid spot; setBuildStateAndPosition then records the result and tints the
 * perimeter. setupNewEntity commits the preview and cancelCreating removes it; both end in
 * resetReferences, which fades the helper polygons out and clears the static state they share.
 * Cost is taken by canDoActionsAndSpend and remembered so that refundRes can return it.
 */
using App;
using Components;
using Core;
using ni.algo.graph;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.spots;
using ni.terrain;
using ni.tween;
using ni.tween.ease;
using ni.ui;
using ni.ui.controls;
using ni.ui.levelui;
using ni.utils;
using ni.utils.calc;
using ni.utils.str;
using Spots;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic
{
    public static class BuildingCreationManager
    {
        /// <summary>
        /// Border alpha that executeShowTerrain fades toward. showBuildingBlockArea also sets it at
        /// once on a new perimeter.
        /// </summary>
        public static float BORDER_SHOW_ALPHA = 1f;

        /// <summary>
        /// Fill alpha that executeShowTerrain fades toward.
        /// </summary>
        public static float SHOW_ALPHA = 0.4f;

        /// <summary>
        /// Never assigned here, so it starts at 0. It is the alpha that new area copies start at
        /// and that every hide fade targets.
        /// </summary>
        public static float HIDE_ALPHA;

        /// <summary>
        /// Passed to createByPoints for every block perimeter. setBuildingPosition also uses it as
        /// the step length when it nudges the preview toward its last valid position.
        /// </summary>
        private const float checkStep = 0.1f;

        /// <summary>
        /// Each perimeter child gets this name, and setBuildStateAndPosition finds the perimeter by
        /// it.
        /// </summary>
        private static readonly Str str_Perimeter = Str.create("perimeter");

        public static readonly Vector4 yellowColor = new Vector4(1f, 0.92f, 0.016f, 0.75f);

        /// <summary>
        /// Display copies of every TerrainPolygon in the current level object.
        /// createShowingBuildArea builds them once per level object, and dead entries are pruned
        /// whenever the list is shown or hidden.
        /// </summary>
        private static readonly System.Collections.Generic.List<TerrainPolygon> myTerrainPolygons =
            new System.Collections.Generic.List<TerrainPolygon>();

        /// <summary>
        /// Perimeters made by createBuildingBlockPerimeter, for the preview and for any entity
        /// passed to createCorrectPerimeterForEntity. They are shown and hidden as a group and stay
        /// listed after hiding, until they die or forgetBuildingBlockArea drops them.
        /// </summary>
        private static readonly System.Collections.Generic.List<TerrainPolygon> myBuildingsBlockArea =
            new System.Collections.Generic.List<TerrainPolygon>();

        /// <summary>
        /// The level object that myTerrainPolygons was built for. When the current level object
        /// differs from it, the copies are rebuilt; sys_reset sets it to null to force a rebuild.
        /// </summary>
        public static LevelObject myLastLevelObject;

        /// <summary>
        /// Cost taken by the latest canDoActionsAndSpend call. It holds the caller's list
        /// reference, not a copy, and refundRes reads it without a null check.
        /// </summary>
        private static System.Collections.Generic.List<CalcVar> refundResources;

        // Ресурсы, которые расходуются при особых обстоятельствах
        // Например: крафт Митчелла - 10 стали, к этому мы добавляем то, что уже есть лимитированный 1 улей, таким образом нам надо будет затратить 11 стали
        // Если по какой-либо причине мы не сможем построить постройку - то эти ресурсы тоже нулим - нужно убрать 11 стали
        private static System.Collections.Generic.List<CalcVar> specialRefundVars;

        /// <summary>
        /// Layer of the last valid preview position; -1 means there is none.
        /// </summary>
        public static int lastCorrectLayer = -1;

        /// <summary>
        /// The zero vector means there is none. setBuildingPosition tests it against default, so a
        /// valid spot exactly at the origin is never used as a fallback.
        /// </summary>
        public static Vector2 lastCorrectPosition;

        /// <summary>
        /// The preview entity. It is null when no placement is in progress, and also after
        /// createBuilding fails to create it.
        /// </summary>
        private static Entity newEntity;

        private static BuildingData currentBuildingData;

        /// <summary>
        /// Whether the current preview position passed the terrain check; setupNewEntity refuses to
        /// place while it is false.
        /// </summary>
        private static bool _isBuildEnable;

        public static readonly Str str_borderAlphaTweenShow = Str.create("borderAlphaTweenShow");

        public static readonly Str str_borderAlphaTweenHide = Str.create("borderAlphaTweenHide");


        public static bool isBuildEnable
        {
            get => _isBuildEnable;
            set => _isBuildEnable = value;
        }

        public static Entity getCreatedEntity() { return newEntity; }


        public static BuildingData getCurrentBuildingData() { return currentBuildingData; }


        /// <summary>
        /// Does nothing when there is no preview. The refund goes to logic variables, so it assumes
        /// the cost was taken with the list overload of canDoActionsAndSpend and that
        /// refundResources is set. The perimeters are forgotten before the entity is removed so
        /// that resetReferences does not fade destroyed polygons.
        /// </summary>
        public static void cancelCreating()
        {
            if (newEntity != null)
            {
                refundRes();
                forgetBuildingBlockArea(newEntity);
                GameContext.entityEngine.removeEntity(newEntity);
                resetReferences();
            }
        }


        /// <summary>
        /// Forwards both arguments to addBuildingBlockPart.
        /// </summary>
        public static void addBuildingParts(MeshAnimator meshAnimator, bool useBounds)
        {
            addBuildingBlockPart(meshAnimator, useBounds);
        }


        /// <summary>
        /// Returns false when no entity could be created for the role; currentBuildingData is
        /// already set by then, but newEntity stays null. The block part must be added before
        /// showBuildingBlockArea, because the perimeter is copied from the part of type
        /// buildingBlock. Decor is tested before water, so a decor building with the water role is
        /// handled as decor.
        /// </summary>
        public static bool createBuilding(BuildingData buildingData)
        {
            bool isDecorBuilding = buildingData.myBuildingType == BuildingType.decor;
            var isWaterBuilding = buildingData.myRole == Str.create("boatbaseNew");
            currentBuildingData = buildingData;
            newEntity = GameContext.gameObjectDescriptorManager.createAndBindEntity(buildingData.myRole, 29);

            if (newEntity == null)
            {
                GameContext.GetLogger(LogLevel.debug)
                    ?.Log("Не удалась найти дескриптор:" + buildingData.myRole,
                        System.Array.Empty<object>());
                return false;
            }

            var meshAnimator = newEntity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            meshAnimator.setSequence(SystemStrings.str_work1, SequenceSwitchType.Force);
            meshAnimator.setCameraIndex(5);

            addBuildingParts(meshAnimator, isDecorBuilding);

            meshAnimator.setAlpha(0.75f);
            meshAnimator.updateShader();

            newEntity.getComponent<EntityTransform>(EntityTransform.index).SetAutoUpdate(true);

            TerrainType terrainType;

            // These blackboard flags let createCorrectPerimeterForEntity and setBuildingPosition
            // recover the building kind from the entity later.
            if (isDecorBuilding)
            {
                newEntity.getComponent<BlackboardComponent>(BlackboardComponent.index).SetBool(SystemStrings.str_isDecorBuilding, true);

                terrainType = TerrainType.DecorBuilding;
            }
            else if (isWaterBuilding)
            {
                newEntity.getComponent<BlackboardComponent>(BlackboardComponent.index).SetBool(SystemStrings.str_isWaterBuilding, true);

                terrainType = TerrainType.WaterBuilding;
            }
            else
            {
                terrainType = TerrainType.Building;
            }

            // First the preview's own perimeter is shown at full border alpha and every listed
            // perimeter fades in. Then only the terrain copies of the same type fade in.
            showBuildingBlockArea(meshAnimator, terrainType);

            showBuildArea(terrainType);

            return true;
        }

        /// <summary>
        ///     Метод вычитающий ресурсы при покупке постройки
        /// </summary>
        public static bool canDoActionsAndSpend(System.Collections.Generic.List<CalcVar> cost,
            System.Collections.Generic.List<CalcVar> specialCost = null)
        {
            // Both lists are checked, and specialCost is given back if cost no longer fits after
            // it, so a failed check never leaves a partial charge. specialCost is spent first and
            // kept for refund only when it is affordable.
            if (isEnoughResources(cost))
            {
                // Worked case: cost is 10 steel, specialCost is 1 steel, and 10 is held. Both
                // lists pass the first checks, the 1 is spent leaving 9, cost then fails, the 1 is
                // put back and the result is false.
                if (specialCost != null)
                {
                    if (isEnoughResources(specialCost))
                    {
                        spendCost(specialCost);

                        if (!isEnoughResources(cost))
                        {
                            for (var i = 0; i < specialCost.Count; i++)
                            {
                                // Puts each special amount back directly on its logic variable,
                                // undoing the spendCost call above.
                                GameContext.logicManager.getVariable(specialCost[i].getName()).inc(specialCost[i].getValue());
                            }

                            return false;
                        }

                        // Recorded only when specialCost was actually spent. When specialCost is
                        // null, any earlier value in specialRefundVars is left as it is.
                        specialRefundVars = specialCost;
                    }
                    else
                    {
                        return false;
                    }
                }

                spendCost(cost);
                // Stores the caller's list, so any later change to it changes what refundRes gives
                // back.
                refundResources = cost;
                return true;
            }

            return false;
        }


        /// <summary>
        /// Checks and charges the user profile instead of logic variables, and leaves
        /// specialRefundVars untouched. A cost taken this way has to be returned with
        /// refundRes(true).
        /// </summary>
        public static bool canDoActionsAndSpend(BuildingData buildingData)
        {
            if (buildingData.isEnoughCostInProfile())
            {
                spendProfileRes(buildingData.myCost);
                refundResources = buildingData.myCost;
                return true;
            }

            return false;
        }


        /// <summary>
        /// Each value is cast to int, which truncates toward zero (2.7 takes 2). One resource
        /// update event is fired per entry and the profile is saved once, after the whole list.
        /// </summary>
        public static void spendProfileRes(System.Collections.Generic.List<CalcVar> cost)
        {
            for (var i = 0; i < cost.Count; i++)
            {
                var costVar = cost[i];
                var varName = costVar.getName().String;
                var profileValue = GameContext.userProfile.GetInt(varName);
                GameContext.userProfile.SetInt(varName, profileValue - (int)costVar.getValue());
                GameContext.eventRouter.fireEvent(new GlobalResourceUpdateEvent(varName));
            }

            GameContext.userProfile.SaveProfile(false);
        }


        /// <summary>
        /// Checks nothing itself; callers run isEnoughResources first.
        /// </summary>
        public static void spendCost(System.Collections.Generic.List<CalcVar> cost)
        {
            for (var i = 0; i < cost.Count; i++)
            {
                var costVar = cost[i];
                GameContext.logicManager.getVariable(costVar.getName()).dec(costVar.getValue());
            }
        }


        /// <summary>
        /// Rebuilding is skipped while the level object is unchanged. Each TerrainPolygon of each
        /// terrain is copied with its own points and terrain type, parented to the level object at
        /// that terrain's position, and starts at HIDE_ALPHA.
        /// </summary>
        public static void createShowingBuildArea()
        {
            var levelObject = LevelObject.getLevelObject();

            if (myLastLevelObject != levelObject)
            {
                myTerrainPolygons.Clear();
                myLastLevelObject = levelObject;

                var terrains = GameContext.terrainManager.getTerrains();

                for (var i = 0; i < terrains.Count; i++)
                {
                    var terrain = terrains[i];
                    var polygons = terrain.getPolygons();

                    for (var j = 0; j < polygons.Count; j++)
                    {
                        // Polygons that are not TerrainPolygon are skipped.
                        var poly = polygons[j] as TerrainPolygon;

                        if (poly != null)
                        {
                            var pointCount = poly.getPointsCount();
                            var points = new System.Collections.Generic.List<PolyPoint>(pointCount);
                            TerrainPolygon polygon;

                            for (var u = 0; u < pointCount; u++)
                            {
                                points.Add(poly.getPoint(u));
                            }

                            polygon = TerrainPolygonClass.createByPoints(points, terrain.getTerrainType(poly), true, 0.16f, true);

                            polygon.getEntity().getComponent<BlackboardComponent>(BlackboardComponent.index).SetIgnoreSerialization(true);
                            polygon.setupAppearance(28, TerrainManager.myBuildingBorderColor,
                                TerrainManager.myBuildingAreaColor);
                            // Starting at HIDE_ALPHA makes the later show fade begin from the
                            // hidden value.
                            polygon.setAlpha(HIDE_ALPHA);
                            polygon.setBorderAlpha(HIDE_ALPHA);
                            levelObject.addChild(polygon, default(Vector3), false);
                            // Scale is set back to one after parenting so the copied points keep
                            // their size.
                            polygon.transform.localScale = Vector3.one;
                            // Placed at the source terrain's position, so the copied local points
                            // line up with that terrain.
                            polygon.TransformDataComponent.SetPosition(terrain.TransformDataComponent.GetPosition());

                            myTerrainPolygons.Add(polygon);
                        }
                    }
                }
            }

            // Runs on every call, cached or not, so every call leaves all copies fading out and
            // drops the dead ones.
            hideTerrainPolygons();
        }

        /// <summary>
        /// createShowingBuildArea has just started hide fades on all copies. executeShowTerrain
        /// removes those fades from copies of the requested type and fades them in instead, while
        /// the other copies keep fading out.
        /// </summary>
        private static void showBuildArea(TerrainType typeToShow)
        {
            createShowingBuildArea();

            for (var i = 0; i < myTerrainPolygons.Count; i++)
            {
                var terrainPolygon = myTerrainPolygons[i];

                if (terrainPolygon.myTerrainType == typeToShow)
                {
                    executeShowTerrain(terrainPolygon);
                }
            }
        }


        /// <summary>
        /// All four tween keys are cleared first so that a running hide cannot fight the show. The
        /// renderer is enabled before the fades start, because a finished hide leaves it disabled.
        /// The border fades over 0.5 seconds from its current alpha, so showing a half-hidden
        /// polygon does not jump.
        /// </summary>
        public static void executeShowTerrain(TerrainPolygon tp)
        {
            removeTweensFromTerrain(tp.getEntity());

            ITween alphaEffect = TweenEffects.alphaEffect(tp, false, tp.getAlpha(), SHOW_ALPHA);
            EntityUtils.addTweenToTweenComponent(tp.getEntity(), SystemStrings.str_alphaTweenShow, alphaEffect);

            ITween borderAlphaEffect = BuildingCreationManager.borderAlphaEffect(tp, false, tp.getBorderAlpha(),
                BORDER_SHOW_ALPHA, 0.5f);

            EntityUtils.addTweenToTweenComponent(tp.getEntity(), str_borderAlphaTweenShow, borderAlphaEffect);

            alphaEffect.rewind();
            borderAlphaEffect.rewind();
            tp.rendererHolder.Enabled = true;
            TweenEngine.addTween(alphaEffect);
            TweenEngine.addTween(borderAlphaEffect);
        }


        public static void removeTweensFromTerrain(Entity entity)
        {
            EntityUtils.removeTweenFromTweenComponent(entity, SystemStrings.str_alphaTweenShow);
            EntityUtils.removeTweenFromTweenComponent(entity, str_borderAlphaTweenShow);
            EntityUtils.removeTweenFromTweenComponent(entity, SystemStrings.str_alphaTweenHide);
            EntityUtils.removeTweenFromTweenComponent(entity, str_borderAlphaTweenHide);
        }


        /// <summary>
        /// Both fades take 0.25 seconds from the current alphas. Only the fill tween disables the
        /// renderer when it completes, so a later show has to enable it again, which
        /// executeShowTerrain does.
        /// </summary>
        public static void executeHideTerrain(TerrainPolygon tp)
        {
            removeTweensFromTerrain(tp.getEntity());

            ITween alphaEffect = TweenEffects.alphaEffect(tp, false, tp.getAlpha(), HIDE_ALPHA, 0.25f);
            EntityUtils.addTweenToTweenComponent(tp.getEntity(), SystemStrings.str_alphaTweenHide, alphaEffect);
            alphaEffect.setTweenCompletedDelegate(() => tp.rendererHolder.Enabled = false);

            ITween borderAlphaEffect =
                BuildingCreationManager.borderAlphaEffect(tp, false, tp.getBorderAlpha(), HIDE_ALPHA, 0.25f);

            EntityUtils.addTweenToTweenComponent(tp.getEntity(), str_borderAlphaTweenHide, borderAlphaEffect);
            alphaEffect.rewind();
            borderAlphaEffect.rewind();
            TweenEngine.addTween(alphaEffect);
            TweenEngine.addTween(borderAlphaEffect);
        }


        /// <summary>
        /// Defaults to a linear ease over 0.5 seconds. Each step is skipped once the polygon is no
        /// longer alive, so a tween that outlives its polygon does nothing.
        /// </summary>
        public static ITween borderAlphaEffect(TerrainPolygon tp, bool useGameplayTime, float startAlpha,
            float finishAlpha, float duration = 0.5f, TweenEaseFunc tweenFunc = null)
        {
            if (tweenFunc == null) tweenFunc = EaseLinear.easeNone;

            ITween tween = new Tween(duration, startAlpha, finishAlpha, tweenFunc, delegate(float value)
            {
                if (tp.isAlive())
                {
                    tp.setBorderAlpha(value);
                }
            }, useGameplayTime);

            return tween;
        }


        /// <summary>
        /// Only drops the lists and the per-build state; the listed polygons are not hidden or
        /// destroyed. Nulling myLastLevelObject makes the next createShowingBuildArea rebuild the
        /// copies.
        /// </summary>
        public static void sys_reset()
        {
            myBuildingsBlockArea.Clear();
            myTerrainPolygons.Clear();
            myLastLevelObject = null;

            resetMainReferences();
        }


        /// <summary>
        /// A null or empty cost counts as affordable. It stops at the first variable whose current
        /// value is below the required one, and an equal value passes: holding 10 against a need of
        /// 10 gives true.
        /// </summary>
        public static bool isEnoughResources(System.Collections.Generic.IReadOnlyList<CalcVar> cost)
        {
            if (cost == null)
            {
                return true;
            }

            for (var i = 0; i < cost.Count; i++)
            {
                var costVar = cost[i];

                if (GameContext.logicManager.getVariable(costVar.getName()).getValue() < costVar.getValue())
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// With the profile flag set, only refundResources goes back, into the user profile, and
        /// the profile is then saved through SaveProfile(false). Otherwise the logic variables get
        /// refundResources and any specialRefundVars back. specialRefundVars is then cleared so it
        /// cannot be refunded twice. refundResources must not be null here.
        /// </summary>
        public static void refundRes(bool isRefundCostInProfile = false)
        {
            // The profile branch leaves specialRefundVars as it is. Its int cast truncates the
            // same way spendProfileRes does, so the amount returned matches the amount taken.
            if (isRefundCostInProfile)
            {
                for (var i = 0; i < refundResources.Count; i++)
                {
                    var costVar = refundResources[i];
                    var varName = costVar.getName().String;
                    var profileValue = GameContext.userProfile.GetInt(varName);
                    GameContext.userProfile.SetInt(varName, profileValue + (int)costVar.getValue());
                    GameContext.eventRouter.fireEvent(new GlobalResourceUpdateEvent(varName));
                }

                GameContext.userProfile.SaveProfile(false);
            }
            else
            {
                for (var i = 0; i < refundResources.Count; i++)
                {
                    var calcVar = refundResources[i];
                    GameContext.logicManager.getVariable(calcVar.getName()).inc(calcVar.getValue());
                }

                if (specialRefundVars != null)
                {
                    for (var i = 0; i < specialRefundVars.Count; i++)
                    {
                        var calcVar = specialRefundVars[i];
                        GameContext.logicManager.getVariable(calcVar.getName()).inc(calcVar.getValue());
                    }

                    specialRefundVars = null;
                }
            }
        }


        /// <summary>
        /// Clears only per-build state, with no visual change, and leaves both polygon lists alone.
        /// </summary>
        public static void resetMainReferences()
        {
            isBuildEnable = false;
            currentBuildingData = null;
            newEntity = null;
            refundResources = null;
            specialRefundVars = null;
            lastCorrectPosition = default;
            lastCorrectLayer = -1;
        }


        /// <summary>
        /// Shared by placing and cancelling: all area copies and the perimeters still listed start
        /// fading out, then per-build state is cleared.
        /// </summary>
        public static void resetReferences()
        {
            hideTerrainPolygons();
            hideAllBuildingBlockArea();

            resetMainReferences();
        }


        public static void hideTerrainPolygons()
        {
            // Walks backwards so that RemoveAt does not shift entries that have not been visited
            // yet.
            for (var i = myTerrainPolygons.Count - 1; i >= 0; i--)
            {
                var terrainPolygon = myTerrainPolygons[i];

                if (!terrainPolygon.isAlive())
                {
                    myTerrainPolygons.RemoveAt(i);
                    continue;
                }

                executeHideTerrain(terrainPolygon);
            }
        }


        /// <summary>
        /// The block areas of a preview that is being removed go with it: they leave the list so
        /// that resetReferences does not fade them out (the fade would end after they are destroyed).
        /// </summary>
        public static void forgetBuildingBlockArea(Entity entity)
        {
            var meshAnimator = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            // Perimeters are matched by their Parent, which is the mesh animator they were added
            // to in createBuildingBlockPerimeter.
            myBuildingsBlockArea.RemoveAll(perimeter => perimeter.Parent == meshAnimator);
        }


        /// <summary>
        /// Hidden perimeters stay listed, so every later showAllBuildingBlockArea fades them in
        /// again, including those from createCorrectPerimeterForEntity.
        /// </summary>
        private static void hideAllBuildingBlockArea()
        {
            for (var i = myBuildingsBlockArea.Count - 1; i >= 0; i--)
            {
                var terrainPolygon = myBuildingsBlockArea[i];

                if (!terrainPolygon.isAlive())
                {
                    myBuildingsBlockArea.RemoveAt(i);

                    continue;
                }

                executeHideTerrain(terrainPolygon);
            }
        }


        /// <summary>
        /// The new perimeter is made visible with full border alpha straight away; then every
        /// listed perimeter, this one included, gets a show fade. Without a buildingBlock part,
        /// only the perimeters already listed are shown.
        /// </summary>
        public static void showBuildingBlockArea(MeshAnimator meshAnimator, TerrainType buildTerrainType)
        {
            var terrainPolygon = createBuildingBlockPerimeter(meshAnimator, buildTerrainType);

            if (terrainPolygon != null)
            {
                terrainPolygon.rendererHolder.Enabled = true;
                terrainPolygon.setBorderAlpha(BORDER_SHOW_ALPHA);
            }

            showAllBuildingBlockArea();
        }


        /// <summary>
        /// The kind is read from the blackboard flags set in createBuilding, with decor tested
        /// first. The perimeter starts hidden and appears at the next showAllBuildingBlockArea.
        /// </summary>
        public static void createCorrectPerimeterForEntity(Entity entity)
        {
            var isDecorBuilding = entity.getComponent<BlackboardComponent>(BlackboardComponent.index);
            var meshAnimator = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            TerrainType buildTerrainType;

            if (isDecorBuilding.GetBool(SystemStrings.str_isDecorBuilding))
            {
                buildTerrainType = TerrainType.DecorBuilding;
            }
            else if (isDecorBuilding.GetBool(SystemStrings.str_isWaterBuilding))
            {
                buildTerrainType = TerrainType.WaterBuilding;
            }
            else
            {
                buildTerrainType = TerrainType.Building;
            }

            createBuildingBlockPerimeter(meshAnimator, buildTerrainType);
        }


        /// <summary>
        /// Returns null when the mesh has no buildingBlock part that is a MeshPolygon. Otherwise
        /// the part's points are copied and the block part's layer is used. The copy is attached as
        /// a named child of the mesh animator, so it moves with the building. It starts with the
        /// renderer off and a border alpha of 0.
        /// </summary>
        public static TerrainPolygon createBuildingBlockPerimeter(MeshAnimator meshAnimator, TerrainType buildTerrainType)
        {
            var blockPart = meshAnimator.getPartByType(PartTypeEnum.buildingBlock) as MeshPolygon;
            TerrainPolygon perimeter = null;

            if (blockPart != null)
            {
                var pointCount = blockPart.getPointsCount();
                var points = new System.Collections.Generic.List<PolyPoint>(pointCount);

                for (var i = 0; i < pointCount; i++)
                {
                    points.Add(blockPart.getPoint(i));
                }

                perimeter = TerrainPolygonClass.createByPoints(points, buildTerrainType, true, checkStep, false);

                perimeter.getEntity().getComponent<BlackboardComponent>(BlackboardComponent.index).SetIgnoreSerialization(true);
                perimeter.setupAppearance(blockPart.TransformDataComponent.GetLayer(), TerrainManager.myBuildingBorderColor,
                    TerrainManager.myBuildingAreaColor);
                meshAnimator.addChild(perimeter, BaseObject.defaultChildPosition);
                perimeter.transform.localScale = Vector3.one;
                perimeter.name = str_Perimeter.String;
                perimeter.rendererHolder.Enabled = false;
                perimeter.setBorderAlpha(0f);

                myBuildingsBlockArea.Add(perimeter);
            }

            return perimeter;
        }


        private static void showAllBuildingBlockArea()
        {
            for (var i = myBuildingsBlockArea.Count - 1; i >= 0; i--)
            {
                var terrainPolygon = myBuildingsBlockArea[i];

                if (!terrainPolygon.isAlive())
                {
                    myBuildingsBlockArea.RemoveAt(i);
                    continue;
                }

                executeShowTerrain(terrainPolygon);
            }
        }


        /// <summary>
        /// isBuildEnable is always set, but the position and tint change only when the perimeter
        /// child exists. When the position is valid it is remembered with its layer; otherwise the
        /// remembered values go back to none, and the layer argument is not used.
        /// </summary>
        private static void setBuildStateAndPosition(bool hasFreeSpace, Vector2 position, int layer)
        {
            isBuildEnable = hasFreeSpace;
            var meshAnimator = newEntity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            var transform = meshAnimator.TransformDataComponent;
            // Looks the child up by the name that createBuildingBlockPerimeter gave it.
            var perimeter = meshAnimator.getChildByName(str_Perimeter.String) as MeshPolygon;

            if (perimeter != null)
            {
                if (isBuildEnable)
                {
                    lastCorrectPosition = position;
                    lastCorrectLayer = layer;
                    transform.SetPosition(position);
                    setBuildingColor(meshAnimator, perimeter, true);
                }
                else
                {
                    lastCorrectPosition = default;
                    lastCorrectLayer = -1;
                    transform.SetPosition(position);
                    setBuildingColor(meshAnimator, perimeter, false);
                }
            }
        }


        /// <summary>
        /// The building itself gets the default RGBT in both branches. Only the perimeter changes:
        /// the normal area and border colours when placement is valid, the red ones when it is not,
        /// both at 0.4 fill alpha.
        /// </summary>
        private static void setBuildingColor(BaseObject baseObject, MeshPolygon perimeter, bool isBuildEnabled)
        {
            if (isBuildEnabled)
            {
                baseObject.setEffectRGBT(RendererHolder.DefaultRGBT);
                baseObject.updateShader();

                perimeter.RGBT = new Vector4(TerrainManager.myBuildingAreaColor.r,
                    TerrainManager.myBuildingAreaColor.g, TerrainManager.myBuildingAreaColor.b, 0.4f);

                perimeter.setBorderColor(TerrainManager.myBuildingBorderColor);
                perimeter.updateShader();
            }
            else
            {
                baseObject.setEffectRGBT(RendererHolder.DefaultRGBT);
                baseObject.updateShader();

                perimeter.RGBT = new Vector4(TerrainManager.myBuildingRedAreaColor.r,
                    TerrainManager.myBuildingRedAreaColor.g, TerrainManager.myBuildingRedAreaColor.b, 0.4f);

                perimeter.setBorderColor(TerrainManager.myBuildingRedBorderColor);
                perimeter.updateShader();
            }

            baseObject.updateShader();
        }


        /// <summary>
        /// The level scale is reset for the duration of the call so the part is built in unscaled
        /// coordinates, then restored. The part is a four-point rhombus 26.88 wide and 13.44 tall,
        /// centred at x -0.64, and it is added at the origin as a productionArea part.
        /// </summary>
        public static MeshPolygon addProductionPart(MeshAnimator meshAnimator, Str partName)
        {
            var levelObject = LevelObject.getLevelObject();
            levelObject.temporaryResetLevelScale();
            var productionPart = MeshPolygonClass.build(SystemStrings.strsyswhitepixel);
            var points = new System.Collections.Generic.List<PolyPoint>(8);

            points.Add(new PolyPoint(new Vector2(-14.08f, 0))); //left
            points.Add(new PolyPoint(new Vector2(-0.64f, 6.72f))); //top
            points.Add(new PolyPoint(new Vector2(12.8f, 0))); //right
            points.Add(new PolyPoint(new Vector2(-0.64f, -6.72f))); //bottom

            productionPart.addPoints(points);
            productionPart.applyModifications();

            meshAnimator.addPart(partName, productionPart, (Vector2)new Vector2(0f, 0f),
                PartTypeEnum.productionArea);

            levelObject.restoreLevelScaleAfterTemporaryReset();

            return productionPart;
        }


        /// <summary>
        /// Takes the part out of the mesh animator and destroys it; it expects a part with that
        /// name to exist.
        /// </summary>
        public static void removeProductionPart(MeshAnimator meshAnimator, Str partName)
        {
            var part = meshAnimator.getPart(partName);
            meshAnimator.removePart(part);
            part.destroy();
        }


        /// <summary>
        /// Fails and leaves the preview in place unless the last position was valid and still
        /// passes the terrain check at lastCorrectPosition. On success the entity stays in the
        /// engine, but resetReferences clears newEntity and the refund lists, so a later
        /// cancelCreating neither refunds nor removes it.
        /// </summary>
        public static bool setupNewEntity()
        {
            bool isEntityOnTerrain;
            int layerIndex;

            if (!isBuildEnable || !GameContext.terrainManager.checkBuildingOnTerrain(newEntity, lastCorrectPosition, out isEntityOnTerrain, out layerIndex))
            {
                return false;
            }
            _setupNewEntity(true);
            resetReferences();

            return true;
        }


        /// <summary>
        /// With the default argument the mesh animator is deactivated. The placed event is fired
        /// with no argument, so myIsDecorBuilding is always false from here.
        /// </summary>
        private static void _setupNewEntity(bool hideOnBuild = true)
        {
            var newMeshAnimator = newEntity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            newMeshAnimator.setActive(!hideOnBuild);

            SpotManager.setSpotsCost(newEntity, 100);

            GameContext.gameObjectDescriptorManager.bindEntity(newEntity);
            fireBuildingPlacedEvent();
        }


        /// <summary>
        /// Mouse world position to level-local: subtract the level position, then divide by the x
        /// scale. For example, mouse (5,3), level at (1,1) and scale 2 give (2,1). For non-decor
        /// buildings, the nearest spot to the unsnapped position must have a path to the main
        /// worker base before any terrain check is made.
        /// </summary>
        public static void setBuildingPosition(Entity newBuilding, EELevelObject levelObject)
        {
            var newPosition =
                (Vector2)((GameContext.MainCamera.ScreenToWorldPoint(WindowManager.getMousePoint()) -
                          levelObject.TransformDataComponent.GetPosition()) / levelObject.transform.localScale.x);

            var newBuildingDataComponent = newEntity.getComponent<BlackboardComponent>(BlackboardComponent.index);
            Vector2 moveMagnetPosition;
            TimeManagerLevel.moveWithMagnet(newPosition.x, newPosition.y, out moveMagnetPosition);

            var isNewEntityDecorBuilding = newBuildingDataComponent.HasValue(SystemStrings.str_isDecorBuilding);
            var isEntityOnTerrain = false;

            if (!isNewEntityDecorBuilding)
            {
                var spotNode = SpotManager.findNearestSpot(newPosition);

                if (spotNode != null)
                {
                    if (PathFinderServer.isPathToMainWorkerBaseExist(spotNode))
                    {
                        isEntityOnTerrain = true;
                    }
                }
            }

            if (isNewEntityDecorBuilding || isEntityOnTerrain)
            {
                int layerIndex;
                bool isTerrainFine;

                if (GameContext.terrainManager.checkBuildingOnTerrain(newBuilding, moveMagnetPosition, out isTerrainFine, out layerIndex))
                {
                    setBuildStateAndPosition(true, moveMagnetPosition, layerIndex);
                    return;
                }

                // The nudge needs a remembered position and a terrain check that reported
                // isTerrainFine. On each axis where the snapped target lies more than checkStep
                // from lastCorrectPosition, the candidate moves one step from the last position
                // toward the target; any other axis keeps its snapped value.
                if (lastCorrectPosition != default && isTerrainFine)
                {
                    var deltaPosition = lastCorrectPosition - moveMagnetPosition;
                    var delta = Vector2.zero;

                    // Worked case: last (2,2), snapped (3,2.05). deltaPosition is (-1,-0.05), so x
                    // becomes 2.1 with delta.x 0.1, and y stays 2.05 with delta.y 0. The tries are
                    // (2.1,2.05) twice, then (2.0,2.05), then the last position.
                    if (deltaPosition.x < -checkStep)
                    {
                        moveMagnetPosition.x = lastCorrectPosition.x + checkStep;
                        delta.x = checkStep;
                    }
                    else if (deltaPosition.x > checkStep)
                    {
                        moveMagnetPosition.x = lastCorrectPosition.x - checkStep;
                        delta.x = -checkStep;
                    }

                    if (deltaPosition.y < -checkStep)
                    {
                        moveMagnetPosition.y = lastCorrectPosition.y + checkStep;
                        delta.y = checkStep;
                    }
                    else if (deltaPosition.y > checkStep)
                    {
                        moveMagnetPosition.y = lastCorrectPosition.y - checkStep;
                        delta.y = -checkStep;
                    }

                    if (GameContext.terrainManager.checkBuildingOnTerrain(newBuilding, moveMagnetPosition, out isTerrainFine,
                        out layerIndex))
                    {
                        setBuildStateAndPosition(true, moveMagnetPosition, layerIndex);
                        return;
                    }

                    // The second try drops the y step, leaving y back at lastCorrectPosition.y
                    // when it was stepped, and keeps only the x step.
                    moveMagnetPosition.y -= delta.y;

                    if (GameContext.terrainManager.checkBuildingOnTerrain(newBuilding, moveMagnetPosition, out isTerrainFine,
                        out layerIndex))
                    {
                        setBuildStateAndPosition(true, moveMagnetPosition, layerIndex);
                        return;
                    }

                    // The third try puts the y step back and drops the x step instead.
                    moveMagnetPosition.y += delta.y;
                    moveMagnetPosition.x -= delta.x;

                    if (GameContext.terrainManager.checkBuildingOnTerrain(newBuilding, moveMagnetPosition, out isTerrainFine,
                        out layerIndex))
                    {
                        setBuildStateAndPosition(true, moveMagnetPosition, layerIndex);
                        return;
                    }

                    // Last fallback: stay at lastCorrectPosition with its stored layer; the layer
                    // found by this check is not used. If the check fails there too, placement
                    // becomes invalid and the remembered position is cleared.
                    setBuildStateAndPosition(
                        GameContext.terrainManager.checkBuildingOnTerrain(newBuilding, lastCorrectPosition, out isTerrainFine,
                            out layerIndex), lastCorrectPosition, lastCorrectLayer);
                    return;
                }
            }

            // Reached when the spot or path test fails, or when terrain fails and no nudge
            // applies. The preview follows the unsnapped position and is marked invalid.
            setBuildStateAndPosition(false, newPosition, 29);
        }


        /// <summary>
        /// Shared buffer for getPointsAsVector2; the points are copied into new PolyPoints straight
        /// away, before any later call can reuse it.
        /// </summary>
        private static readonly System.Collections.Generic.List<Vector2> myCachePoints = new System.Collections.Generic
            .List<Vector2>();


        /// <summary>
        /// Uses the points of the blockerBounds polygon when that part exists and has points.
        /// Otherwise a built-in symmetric eight-point outline is used, spanning x -1.14 to 1.14 and
        /// y -0.57 to 0.57. The result is added at the origin as the buildingBlock part that
        /// createBuildingBlockPerimeter looks up.
        /// </summary>
        public static void addBuildingBlockPart(MeshAnimator meshAnimator, bool useBlockerBounds)
        {
            var buildingBlockPart = MeshPolygonClass.build(SystemStrings.strsyswhitepixel);
            var points = new System.Collections.Generic.List<PolyPoint>();
            var isComplete = false;

            if (meshAnimator.getPart(PartTypeEnum.blockerBounds) is MeshPolygon meshPolygon)
            {
                var pointsVector2 = meshPolygon.getPointsAsVector2(myCachePoints);

                if (pointsVector2.Count != 0)
                {
                    isComplete = true;
                    for (var i = 0; i < pointsVector2.Count; i++)
                    {
                        points.Add(new PolyPoint(pointsVector2[i]));
                    }
                }
            }

            if (isComplete == false)
            {
                points.Add(new PolyPoint(new Vector2(-1.14f, 0.24f)));
                points.Add(new PolyPoint(new Vector2(-0.5f, 0.57f)));
                points.Add(new PolyPoint(new Vector2(0.5f, 0.57f)));
                points.Add(new PolyPoint(new Vector2(1.14f, 0.24f)));
                points.Add(new PolyPoint(new Vector2(1.14f, -0.24f)));
                points.Add(new PolyPoint(new Vector2(0.5f, -0.57f)));
                points.Add(new PolyPoint(new Vector2(-0.5f, -0.57f)));
                points.Add(new PolyPoint(new Vector2(-1.14f, -0.24f)));
            }

            buildingBlockPart.addPoints(points);
            buildingBlockPart.applyModifications();

            meshAnimator.addPart(Str.create("buildingBlock"), buildingBlockPart, Vector2.zero,
                PartTypeEnum.buildingBlock);
        }


        /// <summary>
        /// One static event instance is reused, so listeners get the same object each time and its
        /// flag is overwritten by the next call.
        /// </summary>
        public static void fireBuildingPlacedEvent(bool isDecorBuilding = false)
        {
            _event.myIsDecorBuilding = isDecorBuilding;
            GameContext.eventRouter.fireEvent(_event);
        }


        /// <summary>
        /// The single instance that fireBuildingPlacedEvent fills and sends.
        /// </summary>
        private static readonly BuildingPlacedEvent _event = new BuildingPlacedEvent();
    }
}
