/*
 * Static helpers that work on Core.Entity instances through their components: building an entity
 * around a mesh animator with a standard component set, cloning through JSON, and destroying with
 * a tween, a destroy sequence or at once. Busy spots are released on the path finder queue before
 * destruction. Other helpers rotate entities toward points, keep blackboard flags, register
 * tweens, place checkmarks and time work animations. Most lookups fetch a component by its static
 * index and return null, Str.Empty or zero when it is missing. Work timing caches values on the
 * worked item's and the worker's blackboards, which later calls read back.
 */
using System;
using System.Collections.Generic;
using App;
using Animation2;
using Collections;
using Components;
using Events;
using Spots;
using ni.game.based;
using ni.game.logic;
using ni.game.logic.features;
using ni.serialization;
using ni.utils.str;
using UnityEngine;
using ni.ai.steering;
using ni.animation;
using ni.animation.mesh;
using ni.game.logic.actions;
using ni.game.logic.actions.animation;
using ni.game.logic.workqueue;
using ni.game.spots;
using ni.tween;
using ni.tween.ease;
using ni.utils.math;
using ni.ui;
using entity = Core.Entity;
using baseEntity = Core.Entity;
using Entity = Core.Entity;
using TweenRegistry = Components.TweenRegistry;

namespace ni.utils
{
    public static class EntityUtils
    {
        /// <summary>
        /// Key under which destroyWithTween registers its removal tween in the entity's
        /// TweenRegistry. It is created once, so every call reuses the same Str.
        /// </summary>
        private static readonly Str str_destroyTween = Str.create("destroyTween");

        /// <summary>
        /// Orders entities by the z of their EntityTransform position, ascending. Both entities are
        /// expected to carry an EntityTransform, because the result of get is used without a null
        /// check.
        /// </summary>
        public class TransformPositionComparer : IComparer<entity>
        {
            public int Compare(entity a, entity b)
            {
                EntityTransform aTdc = a.get<EntityTransform>(EntityTransform.index);
                EntityTransform bTdc = b.get<EntityTransform>(EntityTransform.index);
                // Only z is compared and x and y are ignored. For example, z 1.5 against z 2.0
                // gives -1, and equal z gives 0, which leaves the relative order of those entities
                // up to the sort that uses this comparer.
                float aZ = aTdc.GetPosition().z;
                float bZ = bTdc.GetPosition().z;

                if (aZ < bZ)
                    return -1;
                
                if (aZ > bZ)
                    return 1;
                
                return 0;
            }
        }
        
        /// <summary>
        /// Copies an entity by serializing it into a JsonSerializer and building a new level object
        /// from that data on the source's layer. The new entity's components are enabled before it
        /// is returned.
        /// </summary>
        public static entity cloneEntity(entity entity)
        {
            JsonSerializer serializer = new JsonSerializer();
            entity.serialize(serializer);

            // The "groups" entry is removed before createEntity reads the data, so the clone is
            // built without it.
            serializer.remove("groups");
            
            // The layer comes from the live source's EntityTransform rather than from the
            // serialized data.
            EntityTransform layerComp = entity.get<EntityTransform>(EntityTransform.index);
            int layer = layerComp.GetLayer();
            entity newEntity = EELevelObject.createEntity(serializer, layer);
            newEntity.enableComponents();
            newEntity.getGuid();
            
            return newEntity;
        }
        
        /// <summary>
        /// Builds a multi-line debug description, with lines separated by CRLF: object type and
        /// layer, then the spot type, the current sequence with its frame size, and the name when
        /// each is available. An invalid entity (null or not alive) is logged at debug level and
        /// yields an empty string.
        /// </summary>
        public static string getEntityInfo(entity entity)
        {
            if (!isEntityValid(entity))
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "EntityUtils.getEntityInfo() error : entity is null or dead or marked as destroyed, entity : " + getEntityNameForLog(entity));
                return "";
            }

            BlackboardComponent tagComponent = entity.get<BlackboardComponent>(BlackboardComponent.index);
            EntityTransform layerComponent = entity.get<EntityTransform>(EntityTransform.index);

            // After the validity check, BlackboardComponent and EntityTransform are assumed
            // present; only the spot and mesh components are null-checked.
            string info = tagComponent.GetGameObjectType().String + "\r\n";
            info += "layer: " + layerComponent.GetLayer() + "\r\n";

            SpotTypeComponent mediaComponent = entity.get<SpotTypeComponent>(SpotTypeComponent.index);
            if (mediaComponent != null)
            {
                info += "type: " + mediaComponent.mySpot.myType + "\r\n";
            }

            MeshAnimatorComponent meshAnimatorComp = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index);
            if (meshAnimatorComp != null)
            {
                // Line breaks are stripped from the sequence name so that each field of the
                // description stays on one line.
                info += "sequence: " + meshAnimatorComp.GetMeshAnimator().getCurrentSequenceName(false).replace("\n", String.Empty).replace("\r", String.Empty) + "\r\n";
                Vector3 scale = meshAnimatorComp.GetMeshAnimator().transform.localScale;
                Bounds boundsAABB = meshAnimatorComp.GetMeshAnimator().calculateFrameAABB();
                // Frame size is the AABB extent multiplied by the animator's local scale. For
                // example, an AABB x range from -1 to 3 with scale.x 0.5 gives a width of 4 * 0.5
                // = 2.
                float width = (boundsAABB.max.x - boundsAABB.min.x) * scale.x;
                float height = (boundsAABB.max.y - boundsAABB.min.y) * scale.y;
                info += "frame size: " + width + " x " + height + "\r\n";
            }
            
            // The name line is added only when the blackboard name is neither null nor empty.
            if (!Str.isNullOrEmpty(tagComponent.GetName()))
            {
                info += "name: " + tagComponent.GetName() + "\r\n";
            }

            return info;
        }

        /// <summary>
        /// Entry point for removing a gameplay entity. Invalid entities are logged and ignored. The
        /// blackboard is flagged to ignore serialization before a path is chosen; the tween and
        /// animation paths destroy the entity later, so the flag is already set during that delay.
        /// </summary>
        public static void destroyGameplayEntity(entity entity, DestroyAnimation animation = DestroyAnimation.none)
        {
            if (!isEntityValid(entity))
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "EntityUtils.destroyEntity() error : entity is null or dead or marked as destroyed, entity : " + getEntityNameForLog(entity));
                return;
            }

            entity.get<BlackboardComponent>(BlackboardComponent.index).SetIgnoreSerialization(true);

            // Both none and any unlisted value go to destroyWithAnimation, which itself destroys
            // at once when the mesh has no destroy sequence. Only immediately skips every
            // animation.
            switch (animation)
            {
                case DestroyAnimation.none:
                    destroyWithAnimation(entity);
                    break;
                    
                case DestroyAnimation.destroyTween:
                    destroyWithTween(entity);
                    break;
                    
                case DestroyAnimation.immediately:
                    destroyEntityAndUnblock(entity);
                    break;
                    
                default:
                    destroyWithAnimation(entity);
                    break;
            }
        }
        
        /// <summary>
        /// True only when a descriptor exists and reports busy spots; a null descriptor counts as
        /// having nothing to unblock.
        /// </summary>
        private static bool needRemoveBlockedSpots(GameObjectDescriptorComponent descriptor)
        {
            if (descriptor != null && descriptor.HasBusySpots())
                return true;
                
            return false;
        }

        /// <summary>
        /// Destroys an entity, first releasing any spots it keeps busy. With busy spots, the mesh
        /// is deactivated at once and the entity stays alive, hidden, until the path finder job's
        /// unblock callback destroys it. Without busy spots, destruction happens synchronously in
        /// this call.
        /// </summary>
        public static void destroyEntityAndUnblock(entity entity)
        {
            GameObjectDescriptorComponent descriptorComponent = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            if (descriptorComponent != null && needRemoveBlockedSpots(descriptorComponent))
            {
                // The MeshAnimatorComponent is assumed present whenever the entity has busy spots.
                MeshAnimatorComponent meshAnimatorComponent = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index);
                
                meshAnimatorComponent.GetMeshAnimator().setActive(false);
                
                // Spot unblocking runs as a path finder job; the entity is destroyed only from
                // within UnblockSpots's completion callback, never before it.
                GameContext.pathFinder.queueAsyncJob(() =>
                    {
                        descriptorComponent.UnblockSpots(() =>
                            {
                                GameContext.entityEngine.destroyEntity(entity);
                            }
                        );
                    },
                    null,
                    0
                );
            }
            else
            {
                GameContext.entityEngine.destroyEntity(entity);
            }
        }

        /// <summary>
        /// Plays the removal tween and, when needed, unblocks spots in parallel. Two captured flags
        /// make whichever of the two finishes last destroy the entity. For example, if the tween
        /// ends first, it hides the mesh and sets animationCompleted; the later unblock callback
        /// sees that flag and destroys. If unblocking ends first, it only sets spotsUnblocked, and
        /// the tween's completion then destroys.
        /// </summary>
        private static void destroyWithTween(entity entity)
        {
            GameObjectDescriptorComponent descriptor = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);

            bool needRemovingBlockedSpots = needRemoveBlockedSpots(descriptor);
            bool animationCompleted = false;
            // With no busy spots there is nothing to wait for, so the flag starts as true and the
            // tween's completion destroys the entity directly.
            bool spotsUnblocked = !needRemovingBlockedSpots;
                    
            ITween destroyTween = TweenEffects.removeEntityEffect(entity, false);
            destroyTween.setTweenCompletedDelegate(() =>
                {
                    if (spotsUnblocked)
                    {
                        GameContext.entityEngine.destroyEntity(entity);
                    }
                    else
                    {
                        // The entity is checked for life because it may already have been
                        // destroyed elsewhere while the tween ran; in that case its components are
                        // not touched.
                        if (entity.isAlive())
                        {
                            MeshAnimatorComponent meshAnimatorComponent = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index);
                            meshAnimatorComponent.GetMeshAnimator().setActive(false);
                        }
                    }
                    
                    // The flag is set after the branch, so the unblock callback sees it only after
                    // the mesh has already been hidden.
                    animationCompleted = true;
                }
            );
                    
            // The tween is rewound before it is handed to TweenEngine, so playback starts from its
            // beginning.
            destroyTween.rewind();
                    
            TweenEngine.addTween(destroyTween);
            TweenRegistry tweenComponent = entity.get<TweenRegistry>(TweenRegistry.index);
            // Registering under str_destroyTween makes the tween reachable through the registry
            // helpers below. The entity is assumed to have a TweenRegistry.
            tweenComponent.AddTween(str_destroyTween, destroyTween);

            // The unblock job is queued only after the completion delegate is installed, so both
            // callbacks always share the same two flags.
            if (needRemovingBlockedSpots)
            {
                GameContext.pathFinder.queueAsyncJob(() =>
                    {
                        descriptor.UnblockSpots(() =>
                            {
                                spotsUnblocked = true;
                                if (animationCompleted)
                                {
                                    GameContext.entityEngine.destroyEntity(entity);    
                                }
                            }
                        );
                    }, 
                    null, 
                    0
                );
            }
        }

        /// <summary>
        /// Uses the mesh's destroy sequence when it has one: it switches to that sequence and
        /// defers destroyEntityAndUnblock to the end-of-animation hook. Otherwise it destroys at
        /// once. The MeshAnimatorComponent is assumed present.
        /// </summary>
        private static void destroyWithAnimation(entity entity)
        {
            MeshAnimator mesh = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            if (!mesh.hasDestroySequence())
            {
                destroyEntityAndUnblock(entity);
            }
            else
            {
                // destroy with animation
                mesh.setDelSequence();
                mesh.setEndAnimationHook(() => { destroyEntityAndUnblock(entity); });
            }
        }

        /// <summary>
        /// Turns a worker and the item it works on toward each other. The worker faces a named dot
        /// on the item if one is given; otherwise it takes an explicit camera index when that index
        /// is 0 or more; otherwise it faces the centre of the item's bounds. The item can then face
        /// the worker's bounds centre, and after that a named dot on the worker. When both are set,
        /// the dot rotation runs last and decides the result. mirrorRotation reverses every
        /// direction.
        /// </summary>
        public static void processRotation(entity worker, entity itemWorkOn, int workerCamera, bool rotateTargetToActor, Str rotateActorToTargetDot, Str rotateTargetToActorDot, bool mirrorRotation = false)
        {
            if (!Str.isNullOrEmpty(rotateActorToTargetDot))
            {
                rotateEntityToPoint(worker, DotsComponent.GetDotPosition(itemWorkOn, rotateActorToTargetDot), mirrorRotation);
            }
            else if (workerCamera >= 0)
            {
                setCamera(worker, workerCamera);
            }
            else
            {
                rotateEntityToPoint(worker, getPositionByBounds(itemWorkOn), mirrorRotation);
            }
                    
            if (rotateTargetToActor)
            {
                rotateEntityToPoint(itemWorkOn, getPositionByBounds(worker), mirrorRotation);
            }

            if (!Str.isNullOrEmpty(rotateTargetToActorDot))
            {
                rotateEntityToPoint(itemWorkOn, DotsComponent.GetDotPosition(worker, rotateTargetToActorDot), mirrorRotation);
            }
        }

        /// <summary>
        /// Returns the centre of the bounds-part AABB offset by the entity's x and y, so the AABB
        /// is treated as relative to the entity's position. For example, minX -2 and maxX 4 give 4
        /// - 6/2 = 1, and with GetX 10 the result x is 11.
        /// </summary>
        public static Vector2 getPositionByBounds(baseEntity entity)
        {
            EntityTransform tdc = entity.get<EntityTransform>(EntityTransform.index);
            Bounds bounds = tdc.GetBaseObject().calculateMaxAABBForPartType(PartTypeEnum.bounds);
            float minX = bounds.min.x;
            float maxX = bounds.max.x;
            float minY = bounds.min.y;
            float maxY = bounds.max.y;

            return new Vector2(maxX - (maxX - minX) / 2 + tdc.GetX(), maxY - (maxY - minY) / 2 + tdc.GetY());
        }

        /// <summary>
        /// The direction runs from the entity's own x/y to the target, and mirroring negates it so
        /// the entity faces away. A target equal to the position yields a zero vector, which is
        /// passed on as is.
        /// </summary>
        public static void rotateEntityToPoint(baseEntity entity, Vector2 targetPoint, bool mirrorRotation = false)
        {
            EntityTransform tdc = entity.get<EntityTransform>(EntityTransform.index);
            Vector2 direction = new Vector2(targetPoint.x - tdc.GetX(), targetPoint.y - tdc.GetY());
            if (mirrorRotation)
            {
                direction *= (-1.0f);
            }

            setOrientation(entity, direction);
        }

        /// <summary>
        /// Prefers the OrientationComponent when present. Otherwise it converts the direction to an
        /// orientation angle and maps that angle onto the mesh's camera count to choose a camera
        /// index. An entity with neither component is left unchanged.
        /// </summary>
        public static void setOrientation(baseEntity entity, Vector2 direction)
        {
            OrientationComponent orientationComponent = entity.get<OrientationComponent>(OrientationComponent.index);
            if (orientationComponent != null)
            {
                orientationComponent.SetOrientationFromVector(direction, false);
            }
            else
            {
                MeshAnimatorComponent meshAnimatorComponent = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index);
                if (meshAnimatorComponent != null && meshAnimatorComponent.GetMeshAnimator() != null)
                {
                    int index = OrientationComponent.ComputeOrientationIndex(SteeringUtils.vectorToOrientation(direction),
                        meshAnimatorComponent.GetMeshAnimator().getCamerasCount());
                    meshAnimatorComponent.GetMeshAnimator().setCameraIndex(index);
                }
            }
        }
        
        /// <summary>
        /// Copies facing from one animator's entity to another. The angle comes from the source's
        /// OrientationComponent, or is derived from its camera index and camera count. The target's
        /// camera index is always recomputed for the target's own camera count, so animators with
        /// different numbers of cameras still line up by angle.
        /// </summary>
        public static void copyOrientation(MeshAnimator source, MeshAnimator target)
        {
            entity entity = source.getEntity();
            OrientationComponent orientation = entity.get<OrientationComponent>(OrientationComponent.index);

            float angle;
            if (orientation != null)
            {
                angle = orientation.GetOrientation();
            }
            else
            {
                angle = OrientationComponent.ComputeOrientationAngle(source.getCameraIndex(), source.getCamerasCount());
            }

            entity = target.getEntity();
            OrientationComponent orientation2 = entity.get<OrientationComponent>(OrientationComponent.index);

            // The target's OrientationComponent is optional; when it is missing, only the camera
            // index carries the copied facing.
            if (orientation2 != null)
            {
                orientation2.SetOrientation(angle, false);
            }

            int index = OrientationComponent.ComputeOrientationIndex(angle, target.getCamerasCount());
            target.setCameraIndex(index);
        }

        /// <summary>
        /// Marks or clears the under-construction state by storing the key with itself as the
        /// value, or removing it; isUnderConstruction checks only whether the key is present.
        /// Marking also removes the entity's checkmark and its job-target entry, even if the entity
        /// has no blackboard.
        /// </summary>
        public static void setUnderConstruction(entity entity, bool isUnderConstruction)
        {
            BlackboardComponent blackboardComponent = entity.get<BlackboardComponent>(BlackboardComponent.index);
            if (blackboardComponent != null)
            {
                if (isUnderConstruction)
                {
                    blackboardComponent.SetStr(SystemStrings.str_EntityUnderConstruction, SystemStrings.str_EntityUnderConstruction);
                }
                else
                {
                    blackboardComponent.RemoveValue(SystemStrings.str_EntityUnderConstruction);
                }
            }

            if (isUnderConstruction)
            {
                // удаляем возможный check - заодно каррий не будет находить это построенное здание в списке
                CheckMarks.remove(entity, false);
                UnitWorkQueue.removeJobTarget(entity);
            }
        }

        /// <summary>
        /// False when there is no blackboard; the stored value is never read, only whether the key
        /// is present.
        /// </summary>
        public static bool isUnderConstruction(baseEntity entity)
        {
            BlackboardComponent blackboardComponent = entity.get<BlackboardComponent>(BlackboardComponent.index);
            return blackboardComponent != null && blackboardComponent.HasValue(SystemStrings.str_EntityUnderConstruction);
        }

        /// <summary>
        /// Tests only whether the key is present, so the true value written by disableClickActions
        /// is never read. enableClickActions re-enables by removing the key.
        /// </summary>
        public static bool isClickActionsDisabled(baseEntity entity)
        {
            BlackboardComponent blackboardComponent = entity.get<BlackboardComponent>(BlackboardComponent.index);
            return blackboardComponent != null && blackboardComponent.HasValue(SystemStrings.str_clickActionsDisabled);
        }

        public static void disableClickActions(baseEntity entity)
        {
            BlackboardComponent blackboardComponent = entity.get<BlackboardComponent>(BlackboardComponent.index);
            if (blackboardComponent != null)
            {
                blackboardComponent.SetBool(SystemStrings.str_clickActionsDisabled, true);
            }
        }

        /// <summary>
        /// Adds the tween to the entity's existing TweenRegistry. When the registry is missing, one
        /// is created from the pool only if createTweenComponent is set; otherwise the tween is not
        /// registered anywhere. The tween is not added to TweenEngine here.
        /// </summary>
        public static void addTweenToTweenComponent(baseEntity entity, Str key, ITween tween, bool createTweenComponent = false)
        {
            TweenRegistry tweenComponent = entity.get<TweenRegistry>(TweenRegistry.index);

            if (tweenComponent != null)
            {
                tweenComponent.AddTween(key, tween);
            }
            else if (createTweenComponent)
            {
                tweenComponent = entity.add<TweenRegistry>(GameContext.entityEngine.getComponentPool<TweenRegistry>());
                tweenComponent.AddTween(key, tween);
            }
        }

        /// <summary>
        /// Removes the registered tween from TweenEngine, then destroys it in the registry without
        /// finalising. Unlike removeTweenFromTweenComponent, the key is not checked first, so
        /// FindTween's result goes straight to removeTween.
        /// </summary>
        public static void destroyTweenFromTweenComponent(baseEntity entity, Str key)
        {
            TweenRegistry tweenComponent = entity.get<TweenRegistry>(TweenRegistry.index);
            
            if (tweenComponent != null)
            {
                TweenEngine.removeTween(tweenComponent.FindTween(key));
                tweenComponent.destroyTween(key, false);
            }
        }

        /// <summary>
        /// Destroys every tween the registry holds; this method makes no TweenEngine call of its
        /// own.
        /// </summary>
        public static void destroyAllTweensFromTweenComponent(baseEntity entity)
        {
            TweenRegistry tweenComponent = entity.get<TweenRegistry>(TweenRegistry.index);

            if (tweenComponent != null)
            {
                tweenComponent.DestroyAllTweens();
            }
        }
        
        /// <summary>
        /// Returns null when the entity has no ParticlesComponent or nothing is registered under
        /// the key.
        /// </summary>
        public static ParticlesObject getParticlesObjectFromParticleComponent(baseEntity entity, Str key)
        {
            ParticlesComponent particleComponent = entity.get<ParticlesComponent>(ParticlesComponent.index);
            
            if (particleComponent != null)
            {
                return particleComponent.FindParticles(key);
            }
            
            return null;
        }
        
        /// <summary>
        /// Returns null when there is no TweenRegistry or FindTween finds nothing for the key.
        /// </summary>
        public static ITween getTweenFromTweenComponent(baseEntity entity, Str key)
        {
            TweenRegistry tweenComponent = entity.get<TweenRegistry>(TweenRegistry.index);
            
            if (tweenComponent != null)
            {
                return tweenComponent.FindTween(key);
            }
            
            return null;
        }
        
        /// <summary>
        /// Acts only when a tween exists under the key: it removes the tween from TweenEngine, then
        /// destroys it in the registry, finalising by default.
        /// </summary>
        public static void removeTweenFromTweenComponent(baseEntity entity, Str key, bool withFinalise=true)
        {
            TweenRegistry tweenComponent = entity.get<TweenRegistry>(TweenRegistry.index);
            if (tweenComponent != null)
            {
                ITween t = getTweenFromTweenComponent(entity, key);
                if (t != null)
                {
                    TweenEngine.removeTween(t);
                    tweenComponent.destroyTween(key, withFinalise);
                }
            }
        }

        public static void enableClickActions(baseEntity entity)
        {
            BlackboardComponent blackboardComponent = entity.get<BlackboardComponent>(BlackboardComponent.index);
            if (blackboardComponent != null)
            {
                blackboardComponent.RemoveValue(SystemStrings.str_clickActionsDisabled);
            }
        }

        /// <summary>
        /// Returns the descriptor held by the entity's GameObjectDescriptorComponent, or null when
        /// that component is missing.
        /// </summary>
        public static GameObjectDescriptor getGameObjectDescriptor(baseEntity entity)
        {
            GameObjectDescriptorComponent descriptorComponent = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            if (descriptorComponent != null)
            {
                return descriptorComponent.GetGameObjectDescriptor();
            }
            return null;
        }

        /// <summary>
        /// Looks a descriptor up in the global manager by a key built from the current animator
        /// state, rather than reading the entity's own descriptor component. Mesh name "A",
        /// sequence "B" and blackboard name "C" give "A#B$C"; with no name the key is "A#B". The
        /// blackboard is assumed present whenever the animator is.
        /// </summary>
        public static GameObjectDescriptor getGameObjectDescriptorByKey(baseEntity entity)
        {
            MeshAnimatorComponent animatorComp = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index);
            BlackboardComponent tagComponent = entity.get<BlackboardComponent>(BlackboardComponent.index);
            if (animatorComp != null)
            {
                string key = animatorComp.GetMeshAnimator().getName().String + "#" +
                             animatorComp.GetMeshAnimator().getCurrentSequenceName(false);
                if (!Str.isNullOrEmpty(tagComponent.GetName()))
                {
                    key += "$" + tagComponent.GetName();
                }
                
                return GameContext.gameObjectDescriptorManager.getGameObjectDescriptor(Str.create(key));
            }
            
            return null;
        }

        /// <summary>
        /// Name of the base object behind the EntityTransform, or Str.Empty when there is no
        /// transform.
        /// </summary>
        public static Str getMeshAnimatorName(entity entity)
        {
            EntityTransform lc = entity.get<EntityTransform>(EntityTransform.index);
            if (lc != null)
            {
                return lc.GetBaseObject().getName();
            }

            return Str.Empty;
        }
        
        /// <summary>
        /// Picks a display name. When the blackboard has a locale name, a non-empty LocalizedName
        /// on the descriptor takes priority over it. Without a locale name, the descriptor's
        /// getLocalizedName() is used instead. The result is an empty string when neither component
        /// exists.
        /// </summary>
        public static string getLocalizedName(entity entity)
        {
            BlackboardComponent tagComponent = entity.get<BlackboardComponent>(BlackboardComponent.index);
            GameObjectDescriptorComponent descriptorComponent = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            
            if (tagComponent != null && !Str.isNullOrEmpty(tagComponent.GetNameLocale()))
            {
                if (descriptorComponent != null && !string.IsNullOrEmpty(descriptorComponent.GetGameObjectDescriptor().LocalizedName))
                {
                    return descriptorComponent.GetGameObjectDescriptor().LocalizedName;
                }
                return tagComponent.GetNameLocale().String;
            }

            if (descriptorComponent != null)
            {
                return descriptorComponent.GetGameObjectDescriptor().getLocalizedName();
            }

            return string.Empty;
        }

        /// <summary>
        /// Role, description and icon name all read from the entity's descriptor and return
        /// Str.Empty when it has none.
        /// </summary>
        public static Str getRole(entity entity)
        {
            GameObjectDescriptor descriptor = getGameObjectDescriptor(entity);
            if (descriptor != null)
            {
                return descriptor.getRole();
            }

            return Str.Empty;
        }

        public static Str getRoleDescription(entity entity)
        {
            GameObjectDescriptor descriptor = getGameObjectDescriptor(entity);
            if (descriptor != null)
            {
                return descriptor.getDescription();
            }

            return Str.Empty;
        }

        public static Str getRoleIconName(entity entity)
        {
            GameObjectDescriptor descriptor = getGameObjectDescriptor(entity);
            if (descriptor != null)
            {
                return descriptor.getIconName();
            }

            return Str.Empty;
        }
        
        /// <summary>
        /// Vector3.zero is returned when there is no transform, which cannot be told apart from an
        /// entity standing at the origin.
        /// </summary>
        public static Vector3 getPosition(baseEntity entity)
        {
            EntityTransform tdc = entity.get<EntityTransform>(EntityTransform.index);
            if (tdc != null)
            {
                return tdc.GetPosition();
            }

            return Vector3.zero;
        }

        /// <summary>
        /// SetPosition only records the value; ApplyChanges pushes it to the transform at once when
        /// forcedUpdate is set.
        /// </summary>
        public static void setPosition(baseEntity entity, Vector3 position, bool forcedUpdate = false)
        {
            EntityTransform tdc = entity.get<EntityTransform>(EntityTransform.index);
            if (tdc != null)
            {
                tdc.SetPosition(position);
                if (forcedUpdate)
                {
                    tdc.ApplyChanges();
                }
            }
        }

        /// <summary>
        /// Builds a log-friendly description and accepts a null entity, which gives "null". It
        /// includes the type (or ToString when there is no blackboard), the version, optionally the
        /// base object name and GameObject instance ID, the guid, and the alive state. Dead
        /// entities also get "MarkedAsDestroyed".
        /// </summary>
        public static string getEntityNameForLog(baseEntity entity, bool getTdcInfo = true)
        {
            string log;
            if (entity != null)
            {
                BlackboardComponent tag = entity.get<BlackboardComponent>(BlackboardComponent.index);
                log = tag != null ? tag.GetGameObjectType().String : entity.ToString();
                log += " (ver." + entity.getVersion() + ")";
                if (getTdcInfo)
                {
                    EntityTransform tdc = entity.get<EntityTransform>(EntityTransform.index);
                    log += tdc == null ? ", TransformDataComponent is null" : ", object name: " + tdc.GetBaseObject().getName();
                    if (tdc != null)
                    {
                        if (tdc.GetBaseObject() != null && tdc.GetBaseObject()._sys_gameObject != null)
                        {
                            tdc.GetBaseObject()._sys_gameObject.GetInstanceID();
                            log += ", InstanceID = " + tdc.GetBaseObject()._sys_gameObject.GetInstanceID();
                        }
                    }
                }

                if (entity is Core.Entity)
                {
                    log += ", guid:" + entity.getGuid();
                }

                log += entity.isAlive() ? ", isAlive == true" : ", isAlive == false";
                
                if (!entity.isAlive())
                {
                    log += ", MarkedAsDestroyed";
                }
            }
            else
            {
                log = "null";
            }

            return log;
        }
        
        /// <summary>
        /// The unbinded blackboard key hides the actor-work feature even when the descriptor has
        /// one. The direct cast throws InvalidCastException if the feature stored under
        /// str_actorWork is of another type; a null feature passes through as null.
        /// </summary>
        public static ActorWorkFeature getActorWorkFeature(baseEntity entity)
        {
            BlackboardComponent blackboard = entity.get<BlackboardComponent>(BlackboardComponent.index);

            if (blackboard != null && blackboard.HasValue(SystemStrings.str_actorWorkFeature_unbinded))
                return null;
            
            GameObjectDescriptor descriptor = getGameObjectDescriptor(entity);
            
            if (descriptor != null)
            {
                return (ActorWorkFeature)descriptor.getFeature(SystemStrings.str_actorWork);
            }
            
            return null;
        }
        
        /// <summary>
        /// The as-cast yields null when the feature under str_featuresMenu is missing or has
        /// another type.
        /// </summary>
        public static FeaturesMenuFeature getFeaturesMenuFeature(baseEntity entity)
        {
            GameObjectDescriptor descriptor = getGameObjectDescriptor(entity);
            
            if (descriptor != null)
            {
                return descriptor.getFeature(SystemStrings.str_featuresMenu) as FeaturesMenuFeature;
            }

            return null;
        }

        public static ActorWorkFeature getFirstActorWorkFeatureInMenu(baseEntity entity)
        {
            return getFirstActorWorkFeatureInMenu(getGameObjectDescriptor(entity));
        }

        /// <summary>
        /// Returns the first menu feature whose runtime type is exactly ActorWorkFeature;
        /// subclasses do not match because GetType is compared for equality. The result is null
        /// when there is no descriptor, no menu, or no match.
        /// </summary>
        public static ActorWorkFeature getFirstActorWorkFeatureInMenu(GameObjectDescriptor gameObjectDescriptor)
        {
            ActorWorkFeature actorWorkFeature = null;
            
            if (gameObjectDescriptor != null)
            {
                FeaturesMenuFeature featureMenu = gameObjectDescriptor.getFeature(SystemStrings.str_featuresMenu) as FeaturesMenuFeature;

                if (featureMenu != null)
                {
                    ItemList<FeatureBase> features = featureMenu.getFeaturesInMenu();
                    for (int i = 0; i < features.size(); i++)
                    {
                        if (features.get(i).GetType() == typeof(ActorWorkFeature))
                        {
                            actorWorkFeature = (ActorWorkFeature) features.get(i);
                            break;
                        }
                    }
                }
            }
            return actorWorkFeature;
        }
        
        /// <summary>
        /// Generic lookup by feature name; null when there is no descriptor or the descriptor
        /// returns none.
        /// </summary>
        public static FeatureBase getFeature(baseEntity entity, Str featureName)
        {
            GameObjectDescriptor descriptor = getGameObjectDescriptor(entity);
            
            if (descriptor != null)
            {
                return descriptor.getFeature(featureName);
            }

            return null;
        }

        /// <summary>
        /// Valid means non-null and alive; the destroy and info helpers use this check as their
        /// guard.
        /// </summary>
        public static bool isEntityValid(entity entity)
        {
            return entity != null && entity.isAlive();
        }

        /// <summary>
        /// Resolves the feature by name through the descriptor, then defers to the overload below.
        /// The result is null when the descriptor component is missing or has no such feature.
        /// </summary>
        public static TimerTween getTimerTween(entity entity, Str featureName)
        {
            GameObjectDescriptorComponent workerCom = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            if (workerCom != null)
            {
                return getTimerTween(entity, workerCom.GetGameObjectDescriptor().getFeature(featureName));
            }

            return null;
        }
        
        /// <summary>
        /// Timers are stored on the descriptor component keyed by the feature's id.
        /// </summary>
        public static TimerTween getTimerTween(entity entity, FeatureBase feature)
        {
            if (feature != null)
            {
                GameObjectDescriptorComponent workerCom = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
                if (workerCom != null)
                {
                    return workerCom.GetTimer(feature.getId());
                }
            }

            return null;
        }

        /// <summary>
        /// Returns timer.getTime() unchanged, or 0 when there is no timer.
        /// </summary>
        public static float getTimerTweenTimeInSeconds(entity entity, Str featureName)
        {
            TimerTween timer = getTimerTween(entity, featureName);
            if (timer != null)
            {
                return timer.getTime();
            }
            
            return 0;
        }
        
        /// <summary>
        /// Acts only on entities with a mesh animator. It updates the OrientationComponent by
        /// index, using the mesh's camera count, before the mesh's camera index, so both stay in
        /// step.
        /// </summary>
        public static void setCamera(baseEntity entity, int cameraIndex)
        {
            MeshAnimatorComponent meshAnimatorComp = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index);
            if (meshAnimatorComp != null)
            {
                OrientationComponent orientationComp = entity.get<OrientationComponent>(OrientationComponent.index);
                if (orientationComp != null)
                {
                    orientationComp.SetOrientationByIndex(cameraIndex, meshAnimatorComp.GetMeshAnimator().getCamerasCount());
                }
                
                meshAnimatorComp.GetMeshAnimator().setCameraIndex(cameraIndex);
            }
        }

        /// <summary>
        /// Shows or hides an entity. The runtime-enable flag, mesh enabled state and active state
        /// change only when both a mesh animator and an AnimationComponent exist. If the descriptor
        /// has no busy spots, spot cost is set to the minimum on both show and hide.
        /// EntityShowHideEvent always fires, even when nothing was toggled.
        /// </summary>
        public static void showEntity(bool isShow, entity entity)
        {
            MeshAnimatorComponent meshAnimatorComp = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index);
            if (meshAnimatorComp != null)
            {
                AnimationComponent serviceDataComponent = entity.get<AnimationComponent>(AnimationComponent.index);
                if (serviceDataComponent != null)
                {
                    serviceDataComponent.SetEnableAtRuntime(isShow);

                    meshAnimatorComp.GetMeshAnimator().setEnabled(isShow);
                    meshAnimatorComp.GetMeshAnimator().setActive(isShow);

                    GameObjectDescriptorComponent descriptor = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
                    if (descriptor != null && descriptor.GetBusySpots().GetCount() == 0)
                    {
                        SpotManager.setSpotsCost(entity, SpotManager.MINIMAL_COST);
                    }
                }
            }

            GameContext.eventRouter.fireEvent(new EntityShowHideEvent(entity, isShow));
        }

        /// <summary>
        /// Creates a checkmark entity on the highest layer (LayersNumber - 1), excluded from
        /// serialization and attached to the level object. It is positioned from the target's
        /// selector dot, scaled, and faded in over 0.25 s. Its entity is stored on the target's
        /// blackboard under str_checkmark, where destroyCheckmark finds it.
        /// </summary>
        public static entity addCheckmark(entity entity)
        {
            int layer = ConfigConstants.LayersNumber() - 1;

            entity checkmarkEntity = createEntityForAnimator(SystemStrings.str_arrowapply, layer, SystemStrings.str_idle0);
            checkmarkEntity.get<BlackboardComponent>(BlackboardComponent.index).SetIgnoreSerialization(true);

            MeshAnimator checkmarkAnimator = checkmarkEntity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();

            LevelObject.getLevelObject().addChild(checkmarkAnimator, default(Vector3), false);

            // calc pos
            Dot spot = DotsComponent.FindSelectorDot(entity);
            EntityTransform entityTdc = entity.get<EntityTransform>(EntityTransform.index);
            Vector2 point = DotsComponent.ComputeWorldPosition(entity, spot, entityTdc, false);
            Bounds boundsAABB = checkmarkAnimator.calculateFrameAABB();
            // The checkmark is shifted right by a sixth of its own frame width; for example, a
            // frame 1.2 wide is moved 0.2 to the right of the dot.
            float offsetX = (boundsAABB.max.x - boundsAABB.min.x) / 6;
            EntityTransform tdc = checkmarkEntity.get<EntityTransform>(EntityTransform.index);
            tdc.SetPosition(new Vector2(NIMathUtils.roundXdigits(point.x + offsetX, 2), NIMathUtils.roundXdigits(point.y, 2)));
            tdc.SetScale((float)ConfigConstants.CheckMarkScale(), (float)ConfigConstants.CheckMarkScale());
            // ApplyChanges is called once, after both position and scale have been set.
            tdc.ApplyChanges();

            ITween tween = TweenEffects.alphaEffect(checkmarkAnimator, false, 0.0f, 1.0f, 0.25f, EaseQuadratic.easeInOut);
            TweenEngine.addTween(tween);

            // The fade tween is not stored in any TweenRegistry, so this destroy handler is the
            // only code here that finalises and destroys it.
            checkmarkAnimator.addDestroyHandler( () => {
                tween.finalise(false);
                tween.destroy(false);
            }, null);

            entity.get<BlackboardComponent>(BlackboardComponent.index).SetEntity(SystemStrings.str_checkmark, checkmarkEntity);

            return checkmarkEntity;
        }

        /// <summary>
        /// Destroys the explicitly passed checkmark if it is valid, then the one recorded on the
        /// entity's blackboard if it is still alive, and clears the blackboard key. The entity is
        /// assumed to have a blackboard.
        /// </summary>
        public static void destroyCheckmark(entity entity, entity checkmarkEntity = null)
        {
            if (isEntityValid(checkmarkEntity))
            {
                GameContext.entityEngine.destroyEntity(checkmarkEntity);
            }
            
            BlackboardComponent blackboard = entity.get<BlackboardComponent>(BlackboardComponent.index);
            entity checkmark = blackboard.GetEntity(SystemStrings.str_checkmark);
            if (checkmark != null)
            {
                if (checkmark.isAlive())
                {
                    GameContext.entityEngine.destroyEntity(checkmark);
                }

                blackboard.RemoveValue(SystemStrings.str_checkmark);
            }
        }

        /// <summary>
        /// Adds the shared gameplay components. A null argument creates a new entity that also gets
        /// LogComponent and EntityTransform. A passed entity is assumed to carry those two already,
        /// and only the four shared components are added to it.
        /// </summary>
        public static entity createEntityWithCommonComponents(entity entity = null)
        {
            if (entity == null)
            {
                entity = GameContext.entityEngine.createEntity();
                entity.add(GameContext.entityEngine.getComponentPool<LogComponent>());
                entity.add(GameContext.entityEngine.getComponentPool<EntityTransform>());
            }
            entity.add(GameContext.entityEngine.getComponentPool<GameplayTimeComponent>());
            entity.add(GameContext.entityEngine.getComponentPool<TweenRegistry>());
            entity.add(GameContext.entityEngine.getComponentPool<AudioComponent>());
            entity.add(GameContext.entityEngine.getComponentPool<GameObjectDescriptorComponent>());

            return entity;
        }
        
        /// <summary>
        /// Returns the total work duration in seconds and retimes the worker's work sequence so
        /// that its loops fit that duration. The result is cached on the item's blackboard. A later
        /// call with an unchanged speed multiplier returns the cached value and only reapplies fps
        /// when the worker has no stored pre-work fps. It returns 0 when both work time and repeats
        /// are zero.
        /// </summary>
        public static float getWorkTotalTimeWithFpsChanges(entity worker, entity itemWorkOn, ActorWorkFeature actorWorkFeature)
        {
            int workRepeats = actorWorkFeature.myWorkRepeats;
            int time = actorWorkFeature.myWorkTime;

            if (time == 0 && workRepeats == 0)
                return 0f;

            MeshAnimator mesh = worker.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            BlackboardComponent workerBlackboardComponent = worker.get<BlackboardComponent>(BlackboardComponent.index);
            BlackboardComponent itemWorkOnBlackboardComponent = itemWorkOn.get<BlackboardComponent>(BlackboardComponent.index);
            // The worker is assumed to carry mesh animator, blackboard and descriptor components,
            // and the item a blackboard.
            Str workerRole = worker.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor().getRole();

            float speedMultiplier = calculateSpeedMultiplier(worker, itemWorkOn);
            bool checkSpeed = checkOldSpeedMultiplier(itemWorkOnBlackboardComponent, speedMultiplier);
            // The new multiplier is stored before the cache check, so the next call compares
            // against this call's value.
            itemWorkOnBlackboardComponent.SetFloat(SystemStrings.str_workTimeSpeedMultiplier, speedMultiplier);

            // A cached time is reused only when the multiplier matches the stored one under
            // NIMathUtils.equal; any change forces a full recalculation.
            if (itemWorkOnBlackboardComponent.HasValue(SystemStrings.str_calculatedWorkTime) && !checkSpeed)
            {
                if (!workerBlackboardComponent.HasValue(SystemStrings.str_preWorkFps))
                {
                    updateWorkerFpsWithCalculatedTime(worker, itemWorkOn, actorWorkFeature);
                }

                return itemWorkOnBlackboardComponent.GetFloat(SystemStrings.str_calculatedWorkTime, 0f);
            }

            // myWorkTime is divided by 1000 to give seconds; for example, 3000 becomes 3 s.
            float workTimeSeconds = time / 1000f;
            int actorIndex = getActorIndex(itemWorkOnBlackboardComponent, workerRole);

            // The actor index comes from the item's blackboard under the worker's role, so
            // different actors on one item can use different sequences.
            Str sequenceName = actorWorkFeature.getActorData(workerRole, actorIndex).myActorSequence;

            // меняем фпс - для расчета продолжительности анимации
            float preFps = mesh.getSequenceFPS(sequenceName);
            float sequenceFps = preFps;
            // With a nonzero work time, fps is chosen so that the repeats fill it exactly. A
            // repeat count of -1 is first derived as the rounded ratio of work time to the current
            // sequence duration. For example, 3 s, 2 repeats and 30 frames give 2 * 30 / 3 = 20
            // fps, or 1.5 s per loop.
            if (workTimeSeconds != 0)
            {
                if (workRepeats == -1)
                {
                    workRepeats = Mathf.RoundToInt(workTimeSeconds / mesh.getSequenceDuration(sequenceName));
                }

                sequenceFps = workRepeats * mesh.getSequenceFrameCountByName(sequenceName) / workTimeSeconds;
            }

            // The multiplier scales fps after that fit: 20 fps with a multiplier of 2 becomes 40.
            // With zero work time, the original fps is simply multiplied.
            sequenceFps *= speedMultiplier;
            mesh.setSequenceFPS(sequenceName, sequenceFps);

            // Durations are read after setSequenceFPS, so they reflect the new rate.
            float sequenceDuration = mesh.getSequenceDuration(sequenceName);
            float inSequenceDuration = mesh.getSequenceDuration(Str.create(sequenceName.String + "In"));

            // The total is the loops, plus one pass of the sequence named with an "In" suffix,
            // minus 0.05 s. For example, 2 * 0.75 + 0.25 - 0.05 = 1.7. Negative totals are clamped
            // to 0 below.
            float durationSeconds = workRepeats * sequenceDuration + inSequenceDuration - 0.05f;

            GameContext.GetLogger(LogLevel.debug)?.Log("red", "worktime calculation, entity: " + getEntityNameForLog(itemWorkOn, false)
                   + ", worker: " + getEntityNameForLog(worker, false)
                   + ", oldFps: " + preFps
                   + ", newFps: " + sequenceFps
                   + ", workRepeats: " + workRepeats
                   + ", workTimeSeconds: " + workTimeSeconds
                   + ", resultSeqDuration: " + sequenceDuration
                   + ", inDuration: " + inSequenceDuration
                   + ", speedMultiplier: " + speedMultiplier);

            if (durationSeconds < 0)
            {
                durationSeconds = 0;
            }

            itemWorkOnBlackboardComponent.SetFloat(SystemStrings.str_calculatedWorkTime, durationSeconds);

            // The worker's fps is recorded only once, so that repeated calls keep the earliest
            // value instead of one already retimed by an earlier call.
            if (!workerBlackboardComponent.HasValue(SystemStrings.str_preWorkFps))
            {
                workerBlackboardComponent.SetFloat(SystemStrings.str_preWorkFps, preFps);
            }

            return durationSeconds;
        }

        /// <summary>
        /// Returns 0 when the item's blackboard has no entry for the role.
        /// </summary>
        private static int getActorIndex(BlackboardComponent itemWorkOnBlackboardComponent, Str workerRole)
        {
            int actorIndex = 0;

            if (itemWorkOnBlackboardComponent.HasValue(workerRole))
            {
                actorIndex = itemWorkOnBlackboardComponent.GetInt(workerRole, 0);
            }

            return actorIndex;
        }

        /// <summary>
        /// The multiplier is the boot manager's work-time coefficient for the item times the
        /// worker's job speed coefficient; the worker is assumed to have a UnitWorkComponent.
        /// </summary>
        private static float calculateSpeedMultiplier(entity worker, entity itemWorkOn)
        {
            UnitWorkComponent jobExCom = worker.get<UnitWorkComponent>(UnitWorkComponent.index);
            return GameContext.GetBootManager().getWorkTimeCoeff(itemWorkOn) * jobExCom.myJobSpeedCoeff();
        }

        /// <summary>
        /// True means recalculate: either no multiplier has been cached on the item yet, or the
        /// cached one differs from the current one.
        /// </summary>
        private static bool checkOldSpeedMultiplier(BlackboardComponent itemWorkOnBlackboardComponent, float speedMultiplier)
        {
            // проверяем наличие кэшированной информации о врменм работы воркера, если рабочий подофтировал значение скорости - то вычисляем полный расчет
            bool checkSpeed = false;

            if (itemWorkOnBlackboardComponent.HasValue(SystemStrings.str_workTimeSpeedMultiplier))
            {
                float preMultiplier = itemWorkOnBlackboardComponent.GetFloat(SystemStrings.str_workTimeSpeedMultiplier, 0f);
                if (!NIMathUtils.equal(speedMultiplier, preMultiplier))
                {
                    checkSpeed = true;
                }
            }
            else
            {
                checkSpeed = true;
            }

            return checkSpeed;
        }

        /// <summary>
        /// Reapplies the work fps on a cache hit for a worker that has no pre-work fps stored. It
        /// first saves the worker's current fps, then fits the repeats into the cached duration.
        /// That duration already includes the "In" pass and the 0.05 s offset, and already reflects
        /// the multiplier. For example, a cached 1.7 s with 2 repeats of 30 frames gives about 35.3
        /// fps.
        /// </summary>
        private static void updateWorkerFpsWithCalculatedTime(entity worker, entity itemWorkOn, ActorWorkFeature actorWorkFeature)
        {
            BlackboardComponent workerBlackboardComponent = worker.get<BlackboardComponent>(BlackboardComponent.index);
            BlackboardComponent itemWorkOnBlackboardComponent = itemWorkOn.get<BlackboardComponent>(BlackboardComponent.index);
            MeshAnimator mesh = worker.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            Str workerRole = worker.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor().getRole();
            int actorIndex = getActorIndex(itemWorkOnBlackboardComponent, workerRole);
            Str sequenceName = actorWorkFeature.getActorData(workerRole, actorIndex).myActorSequence;
            int workRepeats = actorWorkFeature.myWorkRepeats;
            float durationSeconds = itemWorkOnBlackboardComponent.GetFloat(SystemStrings.str_calculatedWorkTime, 0f);

            // меняем фпс - для расчета продолжительности анимации
            float preFps = mesh.getSequenceFPS(sequenceName);
            workerBlackboardComponent.SetFloat(SystemStrings.str_preWorkFps, preFps);

            float sequenceFps = preFps;

            float speedMultiplier = itemWorkOnBlackboardComponent.GetFloat(SystemStrings.str_workTimeSpeedMultiplier, 0f);

            if (durationSeconds != 0)
            {
                if (workRepeats == -1)
                {
                    workRepeats = Mathf.RoundToInt(durationSeconds / mesh.getSequenceDuration(sequenceName));
                }

                sequenceFps = workRepeats * mesh.getSequenceFrameCountByName(sequenceName) / durationSeconds;
            }
            else
            {
                // The multiplier is applied separately only when the cached duration is zero; a
                // nonzero duration was computed with it already.
                sequenceFps *= speedMultiplier;
            }
            mesh.setSequenceFPS(sequenceName, sequenceFps);
        }
        
        /// <summary>
        /// Makes one part of the given type visible within an animator tree. Every direct part of
        /// that type is faded out first. Then the part returned by getPartByType, if it is a
        /// MeshAnimator, is shown or hidden and the call returns true. Otherwise the search
        /// recurses into each part's entity and stops at the first one that reports true. It
        /// returns false when there is no animator or no match.
        /// </summary>
        public static bool setPartVisibility(entity entity, bool isVisible, PartTypeEnum partType)
        {
            MeshAnimatorComponent meshAnimatorComponent = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index);
            if (meshAnimatorComponent != null && meshAnimatorComponent.GetMeshAnimator() != null)
            {
                IReadOnlyList<SequencePart> parts = meshAnimatorComponent.GetMeshAnimator().getParts();
                for (int i = 0; i < parts.Count; i++)
                {
                    BaseObject partBase = parts[i].mySequencePart;
                    if (partBase.PartType == partType)
                    {
                        // Fading all matching parts to zero first leaves at most the one part
                        // found by getPartByType visible.
                        setVisibility(partBase, false);
                    }
                }
                
                MeshAnimator partMesh = meshAnimatorComponent.GetMeshAnimator().getPartByType(partType, false) as MeshAnimator;
                if (partMesh != null)
                {
                    // The renderer holder is switched together with the alpha, so a hidden part is
                    // both transparent and not rendered.
                    if (isVisible)
                    {
                        partMesh.rendererHolder.Enabled = true;
                    }
                    else
                    {
                        partMesh.rendererHolder.Enabled = false;
                    }
                    setVisibility(partMesh, isVisible);
                    return true;
                }
                
                for (int i = 0; i < parts.Count; i++)
                {
                    if (setPartVisibility(parts[i].mySequencePart.getEntity(), isVisible, partType))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// Shows or hides every tech part type on this animator, then recurses into each sequence
        /// part's entity and stops at the first nested call that returns true. silently is passed
        /// to getPartByType at every level.
        /// </summary>
        public static bool setTechPartVisibility(entity entity, bool isVisible, bool silently)
        {
            MeshAnimatorComponent meshAnimatorComponent = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index);
            if (meshAnimatorComponent != null && meshAnimatorComponent.GetMeshAnimator() != null)
            {
                // Tech part types are collected by filtering every PartTypeEnum value through
                // BaseObject.isTechPartType on each call.
                Array objectsTypes = Enum.GetValues(typeof(PartTypeEnum));
                List<PartTypeEnum> techPartTypes = new List<PartTypeEnum>();
                for (int i = 0; i < objectsTypes.Length; i++)
                {
                    PartTypeEnum partType = (PartTypeEnum) objectsTypes.GetValue(i);
                    if (BaseObject.isTechPartType(partType))
                    {
                        techPartTypes.Add(partType);
                    }
                }

                for (int i = 0; i < techPartTypes.Count; i++)
                {
                    MeshAnimator partMesh = meshAnimatorComponent.GetMeshAnimator().getPartByType(techPartTypes[i], silently) as MeshAnimator;
                    if (partMesh != null)
                    {
                        if (isVisible)
                        {
                            partMesh.rendererHolder.Enabled = true;
                        }
                        else
                        {
                            partMesh.rendererHolder.Enabled = false;
                        }
                        setVisibility(partMesh, isVisible);
                    }
                }
                
                IReadOnlyList<SequencePart> parts = meshAnimatorComponent.GetMeshAnimator().getParts();
                for (int i = 0; i < parts.Count; i++)
                {
                    if (setTechPartVisibility(parts[i].mySequencePart.getEntity(), isVisible, silently))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// Visible sets alpha to 0.5, not full opacity, and hidden sets it to 0. updateShader is
        /// called afterwards so the alpha change takes effect.
        /// </summary>
        public static void setVisibility(BaseObject part, bool isVisible)
        {
            if (isVisible)
            {
                part.setAlpha(0.5f);
            }
            else
            {
                part.setAlpha(0);
            }

            part.updateShader();
        }
        
        /// <summary>
        /// Builds a complete entity for a named animator object. It resolves the class, creates the
        /// base object (or an error animator) and adds the common components. Settings are read
        /// from the optional serializer, and the transform, animation, blackboard, dots, sequence
        /// and camera are set up. Scales and angles come from the transform registry, and hover
        /// listeners are attached.
        /// </summary>
        public static entity createEntityForAnimator(
            Str meshAnimatorObjectName, 
            int layer,
            Str sequenceName = null,
            JsonSerializer serializer = null, 
            SequenceSwitchType sequenceSwitchType = SequenceSwitchType.Normal,
            Type type = null)
        {
            // An explicit type wins; otherwise the serializer's "class" string is resolved with
            // Type.GetType, and an empty string leaves the type null.
            if (type == null)
            {
                if (serializer != null)
                {
                    string baseObjectClassName = serializer.getString("class", "");
                    
                    if (!String.IsNullOrEmpty(baseObjectClassName))
                    {
                        type = Type.GetType(baseObjectClassName);
                    }
                }
            }
            
            bool isDecor = false;
            if (serializer != null)
            {
                isDecor = serializer.getBool("isDecor", false);
            }

            BaseObject baseObject = AnimatorRegistry.createFromJson<BaseObject>(meshAnimatorObjectName, true, true, type, isDecor: isDecor);
            
            // A failed creation is logged at error level and replaced by an error animator, so the
            // rest of the setup always has a base object.
            if (baseObject == null)
            {
                GameContext.GetLogger(LogLevel.error)?.Log("red", "cannot create meshAnimator:" + meshAnimatorObjectName);
                baseObject = MeshAnimator.createErrorAnimator<MeshAnimator>(meshAnimatorObjectName);
            }

            // The base object's own entity is reused, so AnimationComponent, BlackboardComponent
            // and MeshAnimatorComponent must already be on it; they are fetched below but not
            // added here.
            entity entity = createEntityWithCommonComponents(baseObject.getEntity());
            
            Str name = Str.Empty;
            // Camera 6 applies only without a serializer; a serializer that lacks "camera" gives
            // 0.
            int camera = 6; // default camera
            int fps = 0;
            int layerNumber = -1;
            

            bool useAlphaWithCollider = true; // default true
            bool enableAtRuntime = true;
            bool stopAnimation = false;

            bool useTiling = false;
            float tilingScaleX = 1.0f;
            float tilingScaleY = 1.0f;

            if (serializer != null)
            {
                name = serializer.getStr("name.locale");
                layerNumber = serializer.getInt("layerNumber", -1);
                fps = serializer.getInt("fps", 0);
                camera = serializer.getInt("camera", 0);
                        
                useAlphaWithCollider = serializer.getBool("useAlphaWithCollider", true);
                enableAtRuntime = serializer.getBool("enableAtRuntime", true);
                stopAnimation = serializer.getBool("stopAnimation", false);

                useTiling = serializer.getBool("useTiling", false);
                tilingScaleX = serializer.getFloat("tilingScaleX", 1.0f);
                tilingScaleY = serializer.getFloat("tilingScaleY", 1.0f);
            }

            // -1 means the data set no layer, so the layer argument is used instead.
            if (layerNumber == -1)
            {
                layerNumber = layer;
            }
            
            EntityTransform layerComponent = entity.get<EntityTransform>(EntityTransform.index);
            layerComponent.SetBaseObject(baseObject);
            layerComponent.SetAutoUpdate(true);
            layerComponent.SetLayer(layerNumber);

            AnimationComponent serviceDataComponent = entity.get<AnimationComponent>(AnimationComponent.index);
            serviceDataComponent.SetUpdateEnabled(true);

            BlackboardComponent tagComponent = entity.get<BlackboardComponent>(BlackboardComponent.index);
            tagComponent.SetGameObjectType(meshAnimatorObjectName);
            tagComponent.SetNameLocale(name);
            
            // A fresh DotsComponent is added, reset, and filled from dot data keyed by the game
            // object type, which was just set to the animator object name.
            DotsComponent selenComp = entity.add<DotsComponent>(GameContext.entityEngine.getComponentPool<DotsComponent>());
            selenComp.ResetDots();
            selenComp.CloneDotsByData(tagComponent.GetGameObjectType());
            
            GameplayTimeComponent timerComponent = entity.get<GameplayTimeComponent>(GameplayTimeComponent.index);
            timerComponent.gameplayTime = true;

            // The base object's transform is placed at (0, 0, 0.001) and applied at once,
            // separately from the entity transform configured above.
            baseObject.TransformDataComponent.SetPositionXYZ(0, 0, 0.001f);
            baseObject.TransformDataComponent.ApplyChanges();

            MeshAnimatorComponent meshAnimatorComponent = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index);
            if (meshAnimatorComponent != null)
            {
                if (!Str.isNullOrEmpty(sequenceName))
                {
                    // An unknown sequence that throws GameDataException falls back to the default
                    // sequence; other exceptions propagate to the caller.
                    try
                    {
                        meshAnimatorComponent.GetMeshAnimator().setSequence(sequenceName, sequenceSwitchType);
                    }
                    catch (GameDataException)
                    {
                        meshAnimatorComponent.GetMeshAnimator().setSequence(meshAnimatorComponent.GetMeshAnimator().getDefaultSequence(), sequenceSwitchType);
                    }
                }
                else
                {
                    meshAnimatorComponent.GetMeshAnimator().setSequence(meshAnimatorComponent.GetMeshAnimator().getDefaultSequence(), sequenceSwitchType);
                }

                meshAnimatorComponent.GetMeshAnimator().setCameraIndex(camera);

                // An fps of 0 or less keeps the sequence's own rate.
                if (fps > 0)
                {
                    meshAnimatorComponent.GetMeshAnimator().setCurrentSequenceFPS(fps);
                }
            }

            if (baseObject.rendererHolder != null)
                baseObject.rendererHolder.useAlphaWithCollider = useAlphaWithCollider;

            serviceDataComponent.SetEnableAtRuntime(enableAtRuntime);
            // The bitwise OR on the two bools keeps the object enabled in editor mode whatever
            // enableAtRuntime says.
            baseObject.setEnabled(GameContext.EditorMode | enableAtRuntime);
            
            serviceDataComponent.SetStopAnimation(stopAnimation);
            if (stopAnimation)
            {
                serviceDataComponent.Stop(null, SequenceSwitchType.Normal);
            }
            else
            {
                serviceDataComponent.Play();
            }
            
            // Scale, view scale and angles are read from the registry entry for the object name
            // and applied once with a single ApplyChanges call.
            TransformData mesDatum = EntityTransform.GetRegistryEntry(meshAnimatorObjectName);
            float scaleX = mesDatum.ScaleX;
            float scaleY = mesDatum.ScaleY;
            layerComponent.SetScaleX(scaleX);
            layerComponent.SetScaleY(scaleY);

            float viewScaleX = mesDatum.ViewScaleX;
            float viewScaleY = mesDatum.ViewScaleY;

            layerComponent.SetViewScaleX(viewScaleX);
            layerComponent.SetViewScaleY(viewScaleY);
            layerComponent.SetXYAngle(mesDatum.XYAngle);
            layerComponent.SetViewAngle(mesDatum.ViewAngle);
            layerComponent.ApplyChanges();
            
            // Tiling assumes a renderer holder is present and refreshes the shader after it is
            // applied.
            if (useTiling)
            {
                baseObject.rendererHolder.tiling(tilingScaleX, tilingScaleY);
                baseObject.updateShader();
            }
            
            // Hover events bubbling from the base object record this entity in the static
            // EntityHoverState fields, through closures that capture the entity.
            baseObject.addBubbleListener(EventDispatcher._hoverEnterEvent, (IEvent evt) => { EntityHoverState.ENTITY_ENTERED = entity; });
            baseObject.addBubbleListener(EventDispatcher._hoverLeaveEvent, (IEvent evt) => { EntityHoverState.ENTITY_LEFT = entity; });
            BlackboardComponent.ApplySelectorScale(entity);
            
            return entity;
        }
        
        /// <summary>
        /// Returns null, not Str.Empty, for a null or dead entity, or for one without a descriptor
        /// component.
        /// </summary>
        public static Str getBindKey(entity entity)
        {
            if (entity != null && entity.isAlive())
            {
                GameObjectDescriptorComponent descComp = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
                if (descComp != null)
                {
                    return descComp.GetGameObjectDescriptor().getBindingKey();
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the key from the live animator state (mesh name and current sequence) and the
        /// descriptor's object name, so it tracks sequence changes. getBindKey instead returns the
        /// descriptor's stored key. The entity must be non-null, and while alive it must carry both
        /// components.
        /// </summary>
        public static Str getCurrentBindKey(entity entity)
        {
            if (entity.isAlive())
            {
                MeshAnimator currentMesh = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
                GameObjectDescriptor desc = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor();
                return GameObjectDescriptorManager.createBindingKey(currentMesh.getName().String, currentMesh.getCurrentSequenceName(false).String, desc.getObjName().String);
            }

            return Str.Empty;
        }

        /// <summary>
        /// Maps binding keys to entities, skipping entities whose key is null or empty. It returns
        /// null for a null or empty list.
        /// </summary>
        public static KeyedRegistry<Str, entity> createBindKeyEntityMap(IReadOnlyList<entity> entities)
        {
            if (entities == null || entities.Count == 0)
                return null;
            
            KeyedRegistry<Str, entity> bindKeyEntityMap = new KeyedRegistry<Str, entity>(false, "");

            // The list is walked from last to first; for duplicate keys, which entity remains
            // depends on how put treats a key that is already present.
            for (int i = entities.Count - 1; i >= 0; i--)
            {
                Str bindKey = getBindKey(entities[i]);

                if (!Str.isNullOrEmpty(bindKey))
                {
                    bindKeyEntityMap.put(bindKey, entities[i]);    
                }
            }

            return bindKeyEntityMap;
        }
    }
}
