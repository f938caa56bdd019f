/*
 * Builds, saves and runs the commands attached to key frames. A static map ties each command name
 * to a factory. loadFromJson reads the "command" field, creates a fresh instance through the
 * matching factory and lets it read its own fields, while serialize writes the name back so a
 * saved command reloads as the same class. doCommands runs a list in order against a composite
 * object and one of its parts. Each subclass overrides doCommand to play or stop animation, change
 * FPS or visibility, start or stop particles, remove parts or spawn new objects. Nested command
 * lists load, save and run through the same helpers.
 */
using System;
using System.Collections.Generic;
using App;
using Collections;
using Components;
using ni.game.based;
using ni.game.logic;
using ni.serialization;
using ni.utils;
using ni.utils.math;
using ni.utils.str;
using Spots;
using UnityEngine;

namespace ni.animation.mesh
{
    public class KeyFrameCommand : ISerializable
    {
        public delegate KeyFrameCommand KeyFrameCommandFabricDelegate();

        /// <summary>
        /// Lookup table for loadFromJson; entries come from the static constructor and from
        /// registerFabric.
        /// </summary>
        private static readonly HashMap<Str, KeyFrameCommandFabricDelegate> myCommandsMap = new HashMap<Str, KeyFrameCommandFabricDelegate>(true, "KeyFrameCommand.myCommandsMap");

        /// <summary>
        /// Written as "command" by serialize. Each subclass passes the name its factory is
        /// registered under, so the class survives a save and load.
        /// </summary>
        private readonly string myCommandName;

        static KeyFrameCommand()
        {
            myCommandsMap.Put(Str.create("play"), () => { return new PlayCommand(); });
            myCommandsMap.Put(Str.create("stop"), () => { return new StopCommand(); });
            myCommandsMap.Put(Str.create("setfps"), () => { return new SetFPSCommand(); });
            myCommandsMap.Put(SystemStrings.str_destroy, () => { return new DestroyCommand(); });
            myCommandsMap.Put(Str.create("visible"), () => { return new VisibleCommand(true); });
            myCommandsMap.Put(Str.create("invisible"), () => { return new VisibleCommand(false); });
            myCommandsMap.Put(Str.create("createByTemplate"), () => { return new CreateByTemplateCommand(); });
            myCommandsMap.Put(Str.create("createObject"), () => { return new CreateObjectCommand(); });
            myCommandsMap.Put(Str.create("particle"), () => { return new ParticleCommand(); });
            myCommandsMap.Put(Str.create("removePart"), () => { return new RemovePartCommand(); });
            // These register under playParticle and stopParticle, the same names that
            // PlayParticleCommand saves.
            myCommandsMap.Put(Str.create("playParticle"), () => { return new PlayParticleCommand(true); });
            myCommandsMap.Put(Str.create("stopParticle"), () => { return new PlayParticleCommand(false); });
        }

        public KeyFrameCommand(string cmdName)
        {
            myCommandName = cmdName;
        }

        /// <summary>
        /// Adds a factory under a command name so loadFromJson can create that command; call it
        /// before loading JSON that uses the name.
        /// </summary>
        public static void registerFabric(Str name, KeyFrameCommandFabricDelegate fabricMethod)
        {
            myCommandsMap.Put(name, fabricMethod);
        }

        /// <summary>
        /// The base class reads nothing, because loadFromJson has already used the name to pick the
        /// factory before this runs.
        /// </summary>
        public virtual void unSerialize(JsonSerializer serializer)
        {
        }

        public virtual void serialize(JsonSerializer serializer)
        {
            serializer.add("command", myCommandName);
        }

        /// <summary>
        /// The base does nothing and subclasses act here. composite is the owning object and part
        /// is the key frame's target; each subclass uses one or both.
        /// </summary>
        protected virtual void doCommand(BaseObject composite, BaseObject part)
        {
        }

        /// <summary>
        /// Writes nothing for a null or empty list, so loadCommandsFromJson later returns null for
        /// it rather than an empty list.
        /// </summary>
        public static void saveCommandsFromJson(JsonSerializer serializer, string arrayName, ItemList<KeyFrameCommand> commands)
        {
            if (commands != null && commands.Count() > 0)
            {
                JsonSerializer.Array array = serializer.addArray(arrayName);
                for (int i = 0; i < commands.Count(); i++)
                {
                    JsonSerializer commandJson = array.addItem();
                    commands.Get(i).serialize(commandJson);
                }
            }
        }

        /// <summary>
        /// Entries with unknown names are skipped, and the separate index keeps the kept commands
        /// contiguous: three entries with an unknown middle one give a list of two. Returns null
        /// when the array is missing or empty.
        /// </summary>
        public static ItemList<KeyFrameCommand> loadCommandsFromJson(JsonSerializer serializer, string arrayName)
        {
            JsonSerializer.Array commandsArray = serializer.getJsonSerializerArray(arrayName);
            if (commandsArray != null && commandsArray.size() > 0)
            {
                ItemList<KeyFrameCommand> commands = new ItemList<KeyFrameCommand>(8);
                int count = commandsArray.size();
                int index = 0;
                for (int i = 0; i < count; i++)
                {
                    KeyFrameCommand command = loadFromJson(commandsArray.getItem(i));
                    if (command != null)
                        commands.Set(index++, command);
                }
                return commands;
            }
            return null;
        }

        public static KeyFrameCommand loadFromJson(JsonSerializer commandJson)
        {
            Str commandName = commandJson.getStr("command");
            // The indexer yields null for an unregistered name; that case is logged and returned
            // as null, and loadCommandsFromJson drops it.
            KeyFrameCommandFabricDelegate fabric = myCommandsMap[commandName];
            if (fabric == null)
            {
                GameContext.GetLogger(LogLevel.error)?.Log("red", "Cannot find command: " + commandName);
                return null;
            }
            // Each call creates a new instance, so per-command fields such as PlayCommand's stored
            // animator are not shared between loaded entries.
            KeyFrameCommand command = fabric();
            command.unSerialize(commandJson);
            return command;
        }

        /// <summary>
        /// A null list does nothing. Commands run in list order, so later ones see the effects of
        /// earlier ones.
        /// </summary>
        public static void doCommands(BaseObject composite, BaseObject part, ItemList<KeyFrameCommand> commands)
        {

            if (commands != null)
            {
                for (int i = 0; i < commands.Count(); i++)
                    commands.Get(i).doCommand(composite, part);
            }
        }
    }

    public class PlayCommand : KeyFrameCommand
    {
        /// <summary>
        /// Only a count of 1 installs the end hook; any other value, including the default -1, just
        /// starts playback. serialize writes the count only when it is positive.
        /// </summary>
        private int myPlayCount = -1;
        private ItemList<KeyFrameCommand> myEndCommands;

        /// <summary>
        /// Set by doCommand and read later by hook0 and hook1, so the hooks use the composite and
        /// animator from the most recent call.
        /// </summary>
        private MeshAnimator mai;
        private AnimationComponent dt;
        private BaseObject myComposite;

        public PlayCommand()
            : base("play")
        { }

        public override void unSerialize(JsonSerializer serializer)
        {
            base.unSerialize(serializer);

            myPlayCount = serializer.getInt("playCount", -1);
            myEndCommands = KeyFrameCommand.loadCommandsFromJson(serializer, "endCommands");
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);

            if (myPlayCount > 0)
                serializer.add("playCount", myPlayCount);
            KeyFrameCommand.saveCommandsFromJson(serializer, "endCommands", myEndCommands);
        }

        private void hook1()
        {
            KeyFrameCommand.doCommands(myComposite, mai, myEndCommands);
        }

        /// <summary>
        /// Runs when mai reports the end of its animation. It stops the component and, if end
        /// commands exist, installs hook1. Those commands therefore run on mai's next
        /// end-of-animation call, not here.
        /// </summary>
        private void hook0()
        {
            dt.Stop(null, SequenceSwitchType.Normal);
            if (myEndCommands != null && !myEndCommands.IsEmpty())
            {
                mai.setEndAnimationHook(hook1);
            }
        }

        /// <summary>
        /// Does nothing when part is not a MeshAnimator. Otherwise it starts the AnimationComponent
        /// on the part's entity, which must have one.
        /// </summary>
        protected override void doCommand(BaseObject composite, BaseObject part)
        {
            myComposite = composite;

            mai = part as MeshAnimator;
            if (mai == null)
                return;

            dt = mai.getEntity().get<AnimationComponent>(AnimationComponent.index);
            dt.Play();

            if (myPlayCount == 1)
            {
                mai.setEndAnimationHook(hook0);
            }
        }
    }

    public class RemovePartCommand : KeyFrameCommand
    {
        Str myPartName;

        public RemovePartCommand()
            : base("removePart")
        { }

        public override void unSerialize(JsonSerializer serializer)
        {
            base.unSerialize(serializer);

            myPartName = serializer.getStr("name");
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);

            serializer.add("name", myPartName);
        }

        /// <summary>
        /// The composite, not the part, must be a MeshAnimator, because the named child is looked
        /// up among the composite's parts. The child is detached before destroy is called on it.
        /// </summary>
        protected override void doCommand(BaseObject composite, BaseObject part)
        {
            MeshAnimator ma = composite as MeshAnimator;
            if (ma == null)
                return;

            // A missing or non-MeshAnimator child is null here and nothing is removed.
            MeshAnimator child = ma.getPart(myPartName) as MeshAnimator;
            if (child == null)
                return;
            ma.removePart(child);
            child.destroy();
        }
    }

    public class StopCommand : KeyFrameCommand
    {
        public StopCommand()
            : base("stop")
        { }

        /// <summary>
        /// Always stops the part's animation; the particle handling below runs only when the entity
        /// has a ParticlesComponent.
        /// </summary>
        protected override void doCommand(BaseObject composite, BaseObject part)
        {
            MeshAnimator ma = part as MeshAnimator;
            if (ma == null)
                return;

            ma.getEntity().get<AnimationComponent>(AnimationComponent.index).Stop(null, SequenceSwitchType.Normal);
            // Every particle object is stopped, even after one with a destroy stop action has been
            // found. The flag only decides whether the part is then removed from the composite and
            // destroyed.
            bool destroyObject = false;
            ParticlesComponent lc = part.getEntity().get<ParticlesComponent>(ParticlesComponent.index);
            if (lc != null)
            {
                ItemList<ParticlesObject> particles = lc.EnsureParticles();
                for (int i = 0; i < particles.Count(); ++i)
                {
                    ParticlesObject pObj = particles.Get(i);
                    pObj.stop();
                    if (pObj.isStopActionDestroy())
                        destroyObject = true;
                }
                if (destroyObject)
                {
                    composite.removePart(part);
                    part.destroy();
                }
            }
        }
    }

    public class SetFPSCommand : KeyFrameCommand
    {
        private int myTargetFPS;

        public SetFPSCommand()
                : base("setfps")
        {
        }

        /// <summary>
        /// Sets the FPS directly. The parameterless constructor leaves it at 0 until unSerialize,
        /// which defaults it to 30 when "targetfps" is absent.
        /// </summary>
        public SetFPSCommand(int fps)
            : base("setfps")
        {
            myTargetFPS = fps;
        }

        public override void unSerialize(JsonSerializer serializer)
        {
            base.unSerialize(serializer);
            myTargetFPS = serializer.getInt("targetfps", 30);
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);
            serializer.add("targetfps", myTargetFPS);
        }

        protected override void doCommand(BaseObject composite, BaseObject part)
        {
            MeshAnimator mai = part as MeshAnimator;
            if (mai == null)
                return;

            mai.setCurrentSequenceFPS(myTargetFPS);
        }
    }

    public class VisibleCommand : KeyFrameCommand
    {
        private readonly bool myVisible;

        /// <summary>
        /// The name follows the flag, so a saved visible command reloads through the "visible"
        /// factory and a hidden one through "invisible".
        /// </summary>
        public VisibleCommand(bool visible) : base(visible ? "visible" : "invisible")
        {
            myVisible = visible;
        }

        protected override void doCommand(BaseObject composite, BaseObject part)
        {
            MeshAnimator mai = part as MeshAnimator;
            if (mai == null)
                return;

            mai.Visible = myVisible;
        }
    }

    public class PlayParticleCommand : KeyFrameCommand
    {
        private readonly bool myPlay;
        private Str myParticleName;

        public PlayParticleCommand(bool play) : base(play ? "playParticle" : "stopParticle")
        {
            myPlay = play;
        }

        public override void unSerialize(JsonSerializer serializer)
        {
            base.unSerialize(serializer);
            myParticleName = serializer.getStr("particleName");
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);
            serializer.add("particleName", myParticleName);
        }

        /// <summary>
        /// Acts first on each direct child that is a MeshAnimator, with mai as the child's owner,
        /// and then on mai itself, with composite as its owner. Children that are not animators are
        /// skipped.
        /// </summary>
        protected override void doCommand(BaseObject composite, BaseObject part)
        {
            MeshAnimator mai = part as MeshAnimator;
            if (mai == null)
                return;

            IReadOnlyList<SequencePart> parts = mai.getParts();
            for (int i = 0; i < parts.Count; i++)
            {
                MeshAnimator childMai = parts[i].mySequencePart as MeshAnimator;
                if (childMai == null)
                    continue;
                stopParticles(mai, childMai);
            }
            stopParticles(composite, mai);
        }

        /// <summary>
        /// Plays the particle object named myParticleName when myPlay is true and stops it
        /// otherwise. A stop whose action is destroy detaches part from composite. Nothing happens
        /// when the entity has no ParticlesComponent or no object by that name.
        /// </summary>
        private void stopParticles(BaseObject composite, MeshAnimator part)
        {
            ParticlesComponent particlesC = part.getEntity().get<ParticlesComponent>(ParticlesComponent.index);
            if (particlesC != null)
            {
                ParticlesObject particlesObject = particlesC.FindParticles(myParticleName);
                if (particlesObject != null)
                {
                    if (myPlay)
                    {
                        particlesObject.play();
                    }
                    else
                    {
                        particlesObject.stop();
                        if (particlesObject.isStopActionDestroy())
                            composite.removePart(part);
                    }
                }
            }
        }
    }

    public class CreateByTemplateCommand : KeyFrameCommand
    {
        private Str myPartName;
        private ItemList<KeyFrameCommand> myCommands;

        public CreateByTemplateCommand()
            : base("createByTemplate")
        { }

        public override void unSerialize(JsonSerializer serializer)
        {
            base.unSerialize(serializer);

            myPartName = serializer.getStr("partName");
            myCommands = KeyFrameCommand.loadCommandsFromJson(serializer, "commands");
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);

            serializer.add("partName", myPartName);
            KeyFrameCommand.saveCommandsFromJson(serializer, "commands", myCommands);
        }

        protected override void doCommand(BaseObject composite, BaseObject part)
        {
            // The part named myPartName must exist in composite, because its transform, name and
            // HSBA are copied.
            BaseObject templatePart = composite.getPart(myPartName);
            Transform transform = templatePart.transform;
            Vector3 pos = transform.position;

            var modelName = templatePart.getName();

            // A new entity is created from the template's name. Scale and Z angle come from the
            // template's local transform, while position is its world position: x and y pass
            // through NIMathUtils.roundXdigits with 2, and z is copied as is. ApplyChanges runs
            // after all three are set.
            var entity = EntityUtils.createEntityForAnimator(modelName, -1);
            var etr = entity.get<EntityTransform>(EntityTransform.index);
            var tS = transform.localScale;
            etr.SetScale(tS.x, tS.y);
            etr.SetXYAngle(transform.localEulerAngles.z);
            etr.SetPosition(new Vector3(NIMathUtils.roundXdigits(pos.x, 2), NIMathUtils.roundXdigits(pos.y, 2), pos.z));
            etr.ApplyChanges();

            // HSBA is copied and updateShader is called before playback starts.
            AnimationComponent dt = entity.get<AnimationComponent>(AnimationComponent.index);
            etr.GetBaseObject().HSBA = templatePart.HSBA;
            etr.GetBaseObject().updateShader();
            dt.Play();

            var mac = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index);
            var mai = mac.GetMeshAnimator();
            // Nested commands run against the new animator as both composite and part, not against
            // the template's composite.
            KeyFrameCommand.doCommands(mai, mai, myCommands);
            // When the copy's animation ends, it is paused and hidden at once, but removing the
            // entity is scheduled through gameplayProcessor with 0 instead of being done inside
            // the hook. The isAlive check skips an entity that is already gone when the job runs.
            mai.setEndAnimationHook(() =>
            {
                dt.SetPaused(true);
                mac.GetMeshAnimator().Visible = false;
                GameContext.gameplayProcessor.Schedule(0, new JobCallback(() =>
                {
                    if (entity.isAlive())
                    {
                        GameContext.entityEngine.removeEntity(entity);
                    }
                }), "destroyEntity");
            });
        }
    }

    public class CreateObjectCommand : KeyFrameCommand
    {
        private Str myResName;
        private float myXOffset;
        private float myYOffset;
        private float myZOffset;
        private float myScaleX = 1f;
        private float myScaleY = 1f;

        public CreateObjectCommand()
            : base("createObject")
        { }

        /// <summary>
        /// Offsets default to 0 and scales to 1 when absent; serialize writes all six fields, even
        /// at their defaults.
        /// </summary>
        public override void unSerialize(JsonSerializer serializer)
        {
            base.unSerialize(serializer);

            myResName = serializer.getStr("resName");
            myXOffset = serializer.getFloat("XOffset", 0f);
            myYOffset = serializer.getFloat("YOffset", 0f);
            myZOffset = serializer.getFloat("ZOffset", 0f);
            myScaleX = serializer.getFloat("scaleX", 1f);
            myScaleY = serializer.getFloat("scaleY", 1f);
        }

        /// <summary>
        /// Saves the name, the X/Y/Z offsets and the scale.
        /// </summary>
        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);

            serializer.add("resName", myResName);
            serializer.add("XOffset", myXOffset);
            serializer.add("YOffset", myYOffset);
            serializer.add("ZOffset", myZOffset);
            serializer.add("scaleX", myScaleX);
            serializer.add("scaleY", myScaleY);
        }

        /// <summary>
        /// Creates a new animator from myResName and starts its default sequence. It places the
        /// animator at the composite's world position plus the offsets, sets its local scale and
        /// copies the composite's layer. The animator is destroyed when its animation ends.
        /// </summary>
        protected override void doCommand(BaseObject composite, BaseObject part)
        {
            MeshAnimator createdObject = AnimatorRegistry.createFromJson<MeshAnimator>(myResName, true);
            createdObject.setSequence(createdObject.getDefaultSequence(), SequenceSwitchType.New);

            Vector3 position = composite.transform.position;
            createdObject.transform.position = new Vector3(position.x + myXOffset, position.y + myYOffset, position.z + myZOffset);

            createdObject.transform.localScale = new Vector3(myScaleX, myScaleY);

            int layer = composite.getEntity().get<EntityTransform>(EntityTransform.index).GetLayer();
            createdObject.getEntity().get<EntityTransform>(EntityTransform.index).SetLayer(layer);

            createdObject.setEndAnimationHook(() => { createdObject.destroy(); });
        }
    }

    public class DestroyCommand : KeyFrameCommand
    {
        public DestroyCommand() : base("destroy") { }

        protected override void doCommand(BaseObject composite, BaseObject part)
        {

        }
    }

    public class ParticleCommand : KeyFrameCommand
    {
        private float myXOffset;
        private float myYOffset;
        private float myZOffset;
        private float myXAngle;
        private float myYAngle;
        private float myZAngle;
        private Str myTextureName;
        private Str myParticleSystemName;
        private Str myTextureSequence;
        private bool myReset = true;
        private bool myCopyShaderFromPart;

        public ParticleCommand() : base("particle")
        { }

        /// <summary>
        /// The particle system path is derived here from the texture name, so "spark" gives
        /// "ParticleSystems/spark". Only textureName is saved, so the path is rebuilt on each load.
        /// reset defaults to true and copyShaderFromPart to false.
        /// </summary>
        public override void unSerialize(JsonSerializer serializer)
        {
            base.unSerialize(serializer);

            myXOffset = serializer.getFloat("XOffset", 0f);
            myYOffset = serializer.getFloat("YOffset", 0f);
            myZOffset = serializer.getFloat("ZOffset", 0f);
            myXAngle = serializer.getFloat("XAngle", 0f);
            myYAngle = serializer.getFloat("YAngle", 0f);
            myZAngle = serializer.getFloat("ZAngle", 0f);
            myTextureName = serializer.getStr("textureName");
            myParticleSystemName = Str.create("ParticleSystems/" + myTextureName);
            myTextureSequence = serializer.getStr("textureSequence");
            myReset = serializer.getBool("reset", true);
            myCopyShaderFromPart = serializer.getBool("copyShaderFromPart", false);
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);

            serializer.add("XOffset", myXOffset);
            serializer.add("YOffset", myYOffset);
            serializer.add("ZOffset", myZOffset);
            serializer.add("XAngle", myXAngle);
            serializer.add("YAngle", myYAngle);
            serializer.add("ZAngle", myZAngle);
            serializer.add("textureName", myTextureName);
            serializer.add("textureSequence", myTextureSequence);
            serializer.add("reset", myReset);
            // Written only when true, which matches its false default on load.
            if (myCopyShaderFromPart)
                serializer.add("copyShaderFromPart", myCopyShaderFromPart);
        }

        /// <summary>
        /// Needs a ParticlesComponent on the composite's entity, otherwise nothing happens. The
        /// particle object is looked up by texture name and reused across runs.
        /// </summary>
        protected override void doCommand(BaseObject composite, BaseObject part)
        {
            ParticlesComponent particlesC = composite.getEntity().get<ParticlesComponent>(ParticlesComponent.index);
            if (particlesC != null)
            {
                ParticlesObject particlesObject = particlesC.FindParticles(myTextureName);
                // When an object already exists, reset stops it before the play call at the end so
                // that it restarts. Without reset, play is called on it as it is.
                if (particlesObject == null)
                {
                    // First run for this texture. Any existing part named str_particle is removed
                    // and destroyed so that only the new object holds that name. The new object is
                    // attached at the offset and registered under the texture name so later runs
                    // find it.
                    particlesObject = ParticlesEffects.createParticlesObject(myParticleSystemName);
                    BaseObject temp = composite.getPart(SystemStrings.str_particle);
                    if (temp != null)
                    {
                        composite.removePart(temp);
                        temp.destroy();
                    }
                    composite.addPart(SystemStrings.str_particle, particlesObject, new Vector3(myXOffset, myYOffset, myZOffset));

                    particlesC.AddParticles(myTextureName, particlesObject);
                    // Shader parameters come from the key frame's part when copyShaderFromPart is
                    // set and from the composite otherwise; this is done only when the object is
                    // created.
                    if (myCopyShaderFromPart)
                        particlesObject.rendererHolder.copyShaderParameters(part.rendererHolder);
                    else
                        particlesObject.rendererHolder.copyShaderParameters(composite.rendererHolder);
                }
                else if (myReset)
                    particlesObject.stop();

                // Darkening is applied only while the composite is darkened; nothing here clears
                // it otherwise.
                if (composite.isDarken)
                {
                    particlesObject.setDarken(true, true);
                    particlesObject.updateShader();
                }

                // Scale follows the part's entity transform, while local position and rotation are
                // reset from the command on every run. Quaternion.Euler takes the angles in
                // degrees.
                var entity = part.getEntity();

                var entityPosition = entity.get<EntityTransform>(EntityTransform.index);
                particlesObject.transform.localScale = entityPosition.GetScale();

                particlesObject.transform.localPosition = new Vector3(myXOffset, myYOffset, myZOffset);
                particlesObject.transform.localRotation = Quaternion.Euler(myXAngle, myYAngle, myZAngle);

                particlesObject.play();
            }
        }
    }
}
