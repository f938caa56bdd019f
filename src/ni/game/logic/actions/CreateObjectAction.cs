/*
 * Creates a new entity of a configured role beside the entity the action runs on, then sets its
 * transform, look, name, dots, orientation and blackboard links. loadFromJson and saveToJson
 * convert the colour settings between editor and Unity scales in opposite directions. process
 * builds the entity with createNewEntity, may schedule terrain placement, passes the dot names and
 * copies the flip, and then calls finishProcess. When the animation is "produce", finishProcess
 * runs instead when a movement tween ends. finishProcess places the entity at the dot, then
 * orients, binds and links it. process calls complete without waiting for that tween.
 */
using System;
using ni.utils.str;
using ni.animation.mesh;
using ni.animation;
using ni.game.logic.features;
using ni.game.based;
using ni.game.spots;
using ni.serialization;
using ni.game.units;
using ni.utils.math;
using ni.tween;
using ni.utils;
using ni.utils.color;
using UnityEngine;
using App;
using App.Processing;
using Core;
using Components;
using Spots;
using Entity = Core.Entity;
using TweenRegistry = Components.TweenRegistry;

namespace ni.game.logic.actions
{
    public class CreateObjectAction : ActionBase
    {
        // Role of new entity
        Str myRole;
        /// <summary>
        /// Key of a level string that replaces myRole when it resolves to a non-empty value; see
        /// tryGetLevelString.
        /// </summary>
        Str myCustomRole;
        // Name of target entity which we will copy settings from
        Str myCustomObjName;
        // Signature of a game object
        Str myTargetSignature;
        // Label, which we want to mark a new object with
        Str myLabel;
        // Dot name
        Str myDot;
        // Dot angle
        float myAngle;
        // Sequence
        Str mySequence;
        // Object orientation
        float myOrientation;
        // Copy orientation from one another
        bool myCopyOrientation;
        // Visible
        bool myVisible = true;
        // Superpose two objects. One over another
        bool mySuperposePivots;
        // Scale x / y
        float myScaleX = 1;
        /// <summary>
        /// Applied by createNewEntity through SetScale. A copied flip can later negate either axis.
        /// </summary>
        float myScaleY = 1;

        // HSBA
        float myHue;
        /// <summary>
        /// Hue, saturation and lightness are held in Unity's range; loadFromJson converts the
        /// editor's integers and saveToJson converts them back.
        /// </summary>
        float mySaturation;
        float myLightness;
        /// <summary>
        /// This initial value only matters for instances that are never loaded, because
        /// loadFromJson always replaces it with the converted editor value.
        /// </summary>
        float myAlpha = 100;

        // RGBT
        float myRedTint = 1;
        /// <summary>
        /// The tint channels are packed into animator.RGBT in red, green, blue, alpha order.
        /// </summary>
        float myGreenTint = 1;
        float myBlueTint = 1;
        float myAlphaTint = 0;
        
        // Is Blending or Add mode
        bool isBlending;
        
        /// <summary>
        /// When set, process moves the new entity onto the terrain in a job scheduled on the
        /// gameplay processor with zero delay, not inline.
        /// </summary>
        bool isPlaceOnTerrain;

        // FPS for animation
        int myFPS = -1;

        // Camera index for animation
        int myCamera = -1;

        // Offset for object placing
        float myXOffset;
        /// <summary>
        /// Both offsets are passed to UnitsManager.placeEntityAtDot in finishProcess.
        /// </summary>
        float myYOffset;

        // Layer delta code
        int myLayerDelta;
        // Target layer
        bool isTargetLayer;
        /// <summary>
        /// Only read when isTargetLayer is true. In that case it replaces the layer that
        /// calculateLayer would otherwise build from the dot and the delta.
        /// </summary>
        int myTargetLayer;
                
        // Dots for copy
        Str copyDots;
        /// <summary>
        /// Built by splitting copyDots on ';', so "a;b" gives ["a","b"]. It stays null when
        /// copyDots is empty, which turns off both the dot pass in process and
        /// transferAbsoluteDotPositions.
        /// </summary>
        Str[] myDotsForCopy;
        // Preserve the absolute position of dots from original object when copying
        bool myPreserveDotPositions;
        // Copy flip
        bool myCopyFlip;

        // Animation which we will play after object creation
        string myAnimation;

        // Object description start/middle/end hue change array
        JsonSerializer.Array myHueChanges;

        /// <summary>
        /// Used by createInstance. Every setting keeps its field default until loadFromJson runs.
        /// </summary>
        public CreateObjectAction()
        {
        }

        /// <summary>
        /// Sets only the role and the inherited object name; every other setting keeps its field
        /// default.
        /// </summary>
        public CreateObjectAction(Str role, Str objName)
        {
            myRole = role;
            myObjName = objName;
        }

        public override ActionBase createInstance()
        {
            return new CreateObjectAction();
        }

        public Str getRole()
        {
            return myRole;
        }

        public Str getSequence()
        {
            return mySequence;
        }

        public Str getDot()
        {
            return myDot;
        }

        public bool getCopyFlip()
        {
            return myCopyFlip;
        }

        /// <summary>
        /// Writes the same keys that loadFromJson reads. Visibility is stored negated as
        /// "invisible". targetLayer is written only when one was set, so reloading keeps
        /// isTargetLayer false.
        /// </summary>
        protected override void saveToJson(JsonSerializer actionJson)
        {
            base.saveToJson(actionJson);

            actionJson.addNotEmpty("role", myRole);
            actionJson.addNotEmpty("customRole", myCustomRole);
            actionJson.addNotEmpty("customObjName", myCustomObjName);
            actionJson.addNotEmpty("dot", myDot);
            actionJson.addNotEmpty("sequence", mySequence);
            actionJson.add("fps", myFPS);
            actionJson.add("camera", myCamera);
            actionJson.add("orientation", myOrientation);
            actionJson.addIfTrue("copyOrientation", myCopyOrientation);
            actionJson.add("invisible", !myVisible);
            actionJson.add("scaleX", myScaleX);
            actionJson.add("scaleY", myScaleY);
            actionJson.add("angle", myAngle);
            actionJson.add("xOffset", myXOffset);
            actionJson.add("yOffset", myYOffset);
            actionJson.add("layerDelta", myLayerDelta);
            if (isTargetLayer)
            {
                actionJson.add("targetLayer", myTargetLayer);
            }
            actionJson.addNotEmpty("animation", myAnimation);
            actionJson.addNotEmpty("copyDots", copyDots);
            actionJson.add("preserveDotPositions", myPreserveDotPositions);
            actionJson.add("copyFlip", myCopyFlip);
            actionJson.add("placeOnTerrain", isPlaceOnTerrain);
            actionJson.add("superposePivots", mySuperposePivots);
            // Converted back to the editor scale, which is the reverse of the conversion in
            // loadFromJson.
            actionJson.add("hue", ColorUtil.unityHueToEditorHue(myHue));
            actionJson.add("saturation", ColorUtil.unitySaturationToEditorSaturation(mySaturation));
            actionJson.add("lightness", ColorUtil.unityLightnessToEditorLightness(myLightness));
            actionJson.add("alpha", ColorUtil.unityAlphaToEditorAlpha(myAlpha));
            actionJson.add("redTint", myRedTint);
            actionJson.add("greenTint", myGreenTint);
            actionJson.add("blueTint", myBlueTint);
            actionJson.add("alphaTint", myAlphaTint);
            actionJson.add("isBlending", isBlending);
            actionJson.addNotEmpty("targetSignature", myTargetSignature);
            actionJson.addNotEmpty("label", myLabel);
            if(myHueChanges != null)
            {
                actionJson.addJsonSerializerArray("hueChanges", myHueChanges);
            }
        }

        /// <summary>
        /// Absent keys fall back to the same values as the field initialisers. The only exceptions
        /// are the strings without a default, which may come back null.
        /// </summary>
        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);

            myRole = actionJson.getStr("role", Str.Empty);
            myCustomRole = actionJson.getStr("customRole");
            myCustomObjName = actionJson.getStr("customObjName");
            myDot = actionJson.getStr("dot", Str.Empty);
            mySequence = actionJson.getStr("sequence", Str.Empty);
            myFPS = actionJson.getInt("fps", -1);
            myCamera = actionJson.getInt("camera", -1);
            myOrientation = actionJson.getFloat("orientation", 0f);
            myCopyOrientation = actionJson.getBool("copyOrientation", false);
            myVisible = !actionJson.getBool("invisible", false);
            myScaleX = actionJson.getFloat("scaleX", 1);
            myScaleY = actionJson.getFloat("scaleY", 1);
            myAngle = actionJson.getFloat("angle", 0);
            myXOffset = actionJson.getFloat("xOffset", 0);
            myYOffset = actionJson.getFloat("yOffset", 0);
            myLayerDelta = actionJson.getInt("layerDelta", 0);
            // The returned flag records whether a target layer was given at all, and that flag is
            // what makes calculateLayer use it.
            isTargetLayer = actionJson.getInt("targetLayer", out myTargetLayer, 0);
            // Only the exact value "produce" changes behaviour in process; any other value
            // finishes immediately.
            myAnimation = actionJson.getString("animation", null);
            copyDots = actionJson.getStr("copyDots");
            if(!Str.isNullOrEmpty(copyDots))
            {
                myDotsForCopy = copyDots.split(';');
                
            }
            myPreserveDotPositions = actionJson.getBool("preserveDotPositions", false);
            myCopyFlip = actionJson.getBool("copyFlip", false);
            isPlaceOnTerrain = actionJson.getBool("placeOnTerrain", false);
            mySuperposePivots = actionJson.getBool("superposePivots", false);
            // The editor stores these as integers; they are converted to Unity's range once here
            // instead of on every creation.
            myHue = ColorUtil.editorHueToUnityHue(actionJson.getInt("hue", 0));
            mySaturation = ColorUtil.editorSaturationToUnitySaturation(actionJson.getInt("saturation", 0));
            myLightness = ColorUtil.editorLightnessToUnityLightness(actionJson.getInt("lightness", 0));
            myAlpha = ColorUtil.editorAlphaToUnityAlpha(actionJson.getInt("alpha", 100));
            myRedTint = actionJson.getFloat("redTint", 1);
            myGreenTint = actionJson.getFloat("greenTint", 1);
            myBlueTint = actionJson.getFloat("blueTint", 1);
            myAlphaTint = actionJson.getFloat("alphaTint", 0);
            isBlending = actionJson.getBool("isBlending", false);
            myTargetSignature = actionJson.getStr("targetSignature", null);
            myLabel = actionJson.getStr("label", null);
            // Kept as raw JSON and turned into HueChange objects again on every createNewEntity
            // call.
            myHueChanges = actionJson.getJsonSerializerArray("hueChanges");
        }

        /// <summary>
        /// Every path calls complete and returns true, including the "produce" path, where
        /// finishProcess may still be pending on a tween.
        /// </summary>
        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process CreateObjectAction, entity: " + EntityUtils.getEntityNameForLog(entity, true) +
                ", role=\"" + myRole.String + "\", feature:" + (feature == null ? "null" : feature.getName().String));

            base.process(feature, entity, complete);

            // The validity check comes before the conditions, so a dead or destroyed source never
            // spawns anything.
            if (!EntityUtils.isEntityValid(entity))
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "CreateObjectAction error : entity is null or dead or marked as destroyed, entity : " +
                                EntityUtils.getEntityNameForLog(entity, true));
                complete();
                return true;
            }

            if(checkAllConditions(entity))
            {
                // A custom key that resolves to a non-empty level string wins; otherwise the plain
                // role is used. The name is chosen the same way.
                Str role = tryGetLevelString(myCustomRole, myRole);
                Str name = tryGetLevelString(myCustomObjName, myObjName);

                // With no role there is nothing to create, so the action just completes.
                if (Str.isNullOrEmpty(role))
                {
                    complete();
                    return true;
                }

                // The entity is created unbound; binding to myTargetSignature happens later in
                // finishProcess.
                Entity entityCopy = createNewEntity(false, role, calculateLayer(entity));

                if (isPlaceOnTerrain)
                {
                    GameContext.gameplayProcessor.Schedule(0, () =>
                    {
                        GameContext.terrainManager.moveObjectOnTerrain(entityCopy, false);
                        GameContext.GetWarningLogger(LogLevel.debug)?.Log("red", "CreateObjectAction warning!: Нужно проверить что споты установятся через setSpotsCost" + EntityUtils.getEntityNameForLog(entity, true));
                    }, "moveOnTerrain");
                }

                // Each configured dot name is passed to DotsComponent.RemoveDotsByData with both
                // the source and the new entity, before any placement happens.
                if(myDotsForCopy != null)
                {
                    for (int i = 0; i < myDotsForCopy.Length; i++)
                    {
                        DotsComponent.RemoveDotsByData(entity, entityCopy, myDotsForCopy[i]);
                    }
                }

                EntityTransform    transform = entityCopy.requireComponent<EntityTransform>(EntityTransform.index);
                EntityTransform transformOld = entity.requireComponent<EntityTransform>(EntityTransform.index);

                // Each axis is negated only when the source is mirrored on that axis. For example,
                // source scaleX -1 and new scaleX 2 give -2, while a positive source axis leaves
                // the new one as it is.
                if (myCopyFlip)
                {
                    if(transformOld.GetScaleX() < 0)
                    {
                        transform.SetScaleX(-transform.GetScaleX());
                    }

                    if (transformOld.GetScaleY() < 0)
                    {
                        transform.SetScaleY(-transform.GetScaleY());
                    }
                }

                entityCopy.requireComponent<BlackboardComponent>(BlackboardComponent.index).SetNameComponentData(name);

                // This path defers finishProcess until the tween completes; the other path runs it
                // immediately.
                if (myAnimation == "produce")
                {
                    produceAnimation(entity, transformOld, entityCopy, transform);
                }

                else
                {
                    finishProcess(entity, entityCopy);
                }
            }
            else
            {
                // When conditions fail, the blackboard value is still recorded on the source, with
                // no new entity.
                addBlackboardValue(entity, null, myBlackboard);
            }

            // This is reached before any produce tween ends, so following actions run without
            // waiting for the new entity to be placed.
            complete();

            return true;
        }

        /// <summary>
        /// Flies the new entity from the source's selector dot to myDot over 0.3 seconds, and then
        /// finishes it. A particle trail is attached when the source has a particle component.
        /// </summary>
        void produceAnimation(Entity entity, EntityTransform tdcOld, Entity newEntity, EntityTransform tdcNew)
        {
            Dot selectDot = DotsComponent.FindDot(entity, SystemStrings.str_smallSelector);
            if (selectDot == null)
            {
                // The small selector is tried first and the big one is the fallback. With neither,
                // the flight starts at the source's own position.
                selectDot = DotsComponent.FindDot(entity, SystemStrings.str_bigSelector);
            }

            Vector3 startPos;

            Vector3 oldPos = tdcOld.GetPosition();
            // For example, a source at (10,5,0) with a selector dot at (2,3,0) starts the flight
            // at (12,8,0).
            startPos = selectDot == null ? oldPos : oldPos + selectDot.myPosition;

            Vector3 endPos = DotsComponent.GetDotPosition(entity, myDot);
            PositionUtils.SetZ(startPos, endPos.z);

            ITween tween = TweenEffects.moveEntityTween(newEntity, startPos, endPos, true, 0.3f);

            if (tween != null)
            {
                tween.setTweenCompletedDelegate(
                delegate () {
                    finishProcess(entity, newEntity);
                });

                // The tween is rewound before being added to the engine, so it plays from
                // startPos.
                tween.rewind();
                TweenEngine.addTween(tween);

                // Stored in the source entity's registry under the produce tween key, not the new
                // entity's.
                entity.requireComponent<TweenRegistry>(TweenRegistry.index).AddTween(SystemStrings.str_produceTween, tween);
            }
            else
            {
                // Without a tween the entity is finished at once, so creation still completes.
                finishProcess(entity, newEntity);
            }

            ParticlesComponent trailC = entity.requireComponent<ParticlesComponent>(ParticlesComponent.index);
            if (trailC != null)
            {
                // The base object and the transform are both moved to the start point, so the
                // trail begins where the flight does.
                tdcNew.GetBaseObject().transform.localPosition = startPos;

                tdcNew.SetPosition(startPos);
                ni.game.based.ParticlesObject trail = ParticlesEffects.trailParticleSystem();
                tdcNew.GetBaseObject().addChild(trail);
                // The trail's local z is set to -100 relative to the new entity.
                trail.transform.localPosition = PositionUtils.SetZ(trail.transform.localPosition, -100f);
                trailC.AddParticles(Str.create("test"), trail);
                trail.play();
            }
        }

        /// <summary>
        /// An explicit target layer wins. Otherwise the result is the source layer plus the integer
        /// part of myDot's z (when it is non-zero) plus myLayerDelta. Example: layer 5, dot z 2.7
        /// and delta 1 give 5+2+1=8; with no dot or z 0 it gives 6.
        /// </summary>
        int calculateLayer(Entity entity)
        {
            if(isTargetLayer)
            {
                return myTargetLayer;
            }

            EntityTransform transform = entity.requireComponent<EntityTransform>(EntityTransform.index);

            Dot dot = DotsComponent.FindDot(entity, myDot);
            if (dot != null)
            {
                int dotLayer = (int)dot.myPosition.z;
                if (dotLayer != 0)
                {
                    return transform.GetLayer() + dotLayer + myLayerDelta;
                }
            }

            return transform.GetLayer() + myLayerDelta;
        }

        /// <summary>
        /// Copying converts the source animator's camera index to degrees. Otherwise the angle is
        /// myDot's angle when that dot exists, or myOrientation when it does not. A non-copied
        /// angle of zero leaves the new animator's camera untouched.
        /// </summary>
        void setOrientation(Entity entity, Entity newEntity)
        {
            bool setOrientation = false;
            float angle;

            if (myCopyOrientation)
            {
                ni.animation.mesh.MeshAnimator oldAnimator = entity.requireComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
                angle = OrientationComponent.ComputeOrientationAngle(oldAnimator.getCameraIndex(), oldAnimator.getCamerasCount()) * Mathf.Rad2Deg;

                setOrientation = true;
            }
            else
            {
                Dot orientationDot = DotsComponent.FindDot(entity, myDot);
                if (orientationDot != null)
                {
                    // A found dot replaces myOrientation entirely, even when the dot's angle is
                    // zero.
                    angle = orientationDot.myAngle;
                }
                else
                {
                    angle = myOrientation;
                }

                if (NIMathUtils.notZero(angle))
                {
                    setOrientation = true;
                }
            }

            if (setOrientation)
            {
                ni.animation.mesh.MeshAnimator newAnimator = newEntity.requireComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();

                // The angle in degrees goes back to radians and is mapped onto the new animator's
                // own camera count, which may differ from the source's.
                newAnimator.setCameraIndex(OrientationComponent.ComputeOrientationIndex(angle * Mathf.Deg2Rad, newAnimator.getCamerasCount()));
            }
        }

        /// <summary>
        /// May run after a tween, when the source can already be gone; in that case the new entity
        /// is destroyed without animation and nothing else happens.
        /// </summary>
        void finishProcess(Entity entity, Entity newEntity)
        {
            if (!EntityUtils.isEntityValid(entity))
            {
                EntityUtils.destroyGameplayEntity(newEntity, DestroyAnimation.none);
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "CreateObjectAction error : finishProcess cancelled, newEntity destroyed, entity is null or dead or marked as destroyed, entity : " + EntityUtils.getEntityNameForLog(entity, true));
               
                return;
            }

            // Placement comes first because the dot transfer and the orientation below both depend
            // on the new entity's final position.
            UnitsManager.placeEntityAtDot(newEntity, myDot, entity, mySuperposePivots, myXOffset, myYOffset);

            EntityTransform transform = newEntity.requireComponent<EntityTransform>(EntityTransform.index);
            if (transform != null)
            {
                transform.GetBaseObject().updateUpPartsPosition(transform.GetLayer(), transform.GetY());
            }

            if (myPreserveDotPositions)
            {
                // Must follow placement, because the transferred offsets are measured from the new
                // entity's placed X and Y.
                transferAbsoluteDotPositions(entity, newEntity);
            }

            setOrientation(entity, newEntity);

            // The source is recorded under the creator key on the new entity's blackboard.
            newEntity.requireComponent<BlackboardComponent>(BlackboardComponent.index).SetEntity(SystemStrings.str_creator, entity);
            SpotManager.setSpotsCost(newEntity, SpotManager.MINIMAL_COST);

            // Binding happens here, not at creation, which is why createNewEntity is called with
            // bind false.
            GameContext.gameObjectDescriptorManager.bindEntity(newEntity, myTargetSignature);

            addBlackboardValue(entity, newEntity, myNewBlackboard, true);
            addBlackboardValue(entity, newEntity, myBlackboard);

            if (!Str.isNullOrEmpty(myLabel))
            {
                BlackboardComponent objectLabel = newEntity.requireComponent<BlackboardComponent>(BlackboardComponent.index);
                if (objectLabel != null)
                {
                    objectLabel.AddLabel(myLabel);
                }
            }

            // Linking is the last step, after all the state above is set.
            EntityLinker.Link(newEntity, entity);
        }

        // Use this only if you have an bound entity and want to copy all the remaining non transferred dot positions too
        void transferAbsoluteDotPositions(Entity entity, Entity newEntity)
        {
            if(myDotsForCopy != null)
            {
                DotsComponent    dots = newEntity.requireComponent<DotsComponent>(DotsComponent.index);
                EntityTransform transform = newEntity.requireComponent<EntityTransform>(EntityTransform.index);
                for (int i = 0; i < myDotsForCopy.Length; i++)
                {
                    Vector3 position = DotsComponent.GetDotPosition(entity, myDotsForCopy[i]);
                    float x = position.x - transform.GetX();
                    float y = position.y - transform.GetY();

                    dots.FindDotByData(myDotsForCopy[i]).myPosition = new Vector2(x, y);
                }
            }
        }
        
        /// <summary>
        /// Always uses myRole and ignores the custom role, unlike process.
        /// </summary>
        public Entity createNewEntity(bool bind, int layer)
        {
            return createNewEntity(bind, myRole, layer);
        }

        /// <summary>
        /// Creates an entity from the role's descriptor. It then applies angle, scale, visibility,
        /// sequence, frame rate, camera, colours and hue changes, and calls updateShader last so
        /// all shader values take effect together.
        /// </summary>
        Entity createNewEntity(bool bind, Str role, int layer)
        {
            Entity gameEntity = GameContext.gameObjectDescriptorManager.createAndBindEntity(
                role, layer, bind);

            EntityTransform transform = gameEntity.requireComponent<EntityTransform>(EntityTransform.index);
            transform.SetXYAngle(myAngle);
            transform.SetScale(myScaleX, myScaleY);

            ni.animation.mesh.MeshAnimator animator = gameEntity.requireComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            if(!myVisible)
            {
                animator.setActive(false);
            }
            if (!Str.isNullOrEmpty(mySequence))
            {
                animator.setSequence(mySequence, SequenceSwitchType.New);
            }
            // The frame rate goes to the configured sequence if there is one, otherwise to
            // whatever sequence the animator is currently on.
            if(myFPS != -1)
            {
                if (!Str.isNullOrEmpty(mySequence))
                {
                    animator.setSequenceFPS(mySequence, myFPS);
                }
                else
                {
                    animator.setSequenceFPS(animator.getCurrentSequenceName(false), myFPS);
                }
            }
            if(myCamera != -1)
            {
                animator.setCameraIndex(myCamera);
            }

            animator.HSBA = new Vector4(myHue, mySaturation, myLightness, myAlpha);
            animator.RGBT = new Vector4(myRedTint, myGreenTint, myBlueTint, myAlphaTint);
            animator.isBlending = isBlending;

            if (myHueChanges != null)
            {
                // Any hueChanges array, even an empty one, clears the animator's existing list
                // first.
                animator.HueChangeList = null;
                if (myHueChanges.size() > 0)
                {
                    for (int i = 0; i < myHueChanges.size(); i++)
                    {
                        JsonSerializer hueChangeJson = myHueChanges.getItem(i);
                        HueChange hueChange = new HueChange();
                        hueChange.unSerialize(hueChangeJson);
                        animator.addHueChange(hueChange);
                    }
                }
            }

            animator.updateShader();

            return gameEntity;
        }

        /// <summary>
        /// Returns the level string that levelString names when it resolves to non-empty, else
        /// defaultValue. For example, a key with no level entry falls back to the default.
        /// </summary>
        public Str tryGetLevelString(Str levelString, Str defaultValue)
        {
            if(!Str.isNullOrEmpty(levelString))
            {
                Str tryLevelString = LevelObject.getLevelObject().getLevelString(levelString);
                if(tryLevelString != Str.Empty)
                {
                    return tryLevelString;
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// When no sequence is configured, the role descriptor's sequence is used. The key is built
        /// from role, sequence and object name, always using myRole rather than the custom role.
        /// </summary>
        public Str getEntityBindingKey()
        {
            Str sequence = mySequence;
            if (Str.isNullOrEmpty(mySequence))
            {
                GameObjectDescriptor descriptor = GameContext.gameObjectDescriptorManager.getDescriptor(myRole);
                sequence = descriptor.getSequence();
            }

            return GameObjectDescriptorManager.createBindingKey(myRole.String, sequence.String, myObjName.String);
        }
    }
}
