// Stand-in for Unity's UnityEngine.ParticleSystem (Unity can't be had here): holds the settings of
// its modules and whether it plays; simulates and draws nothing. As in Unity, a module is a struct
// whose setters write through to the system, so `var main = ps.main; main.loop = false;` is kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        private Dictionary<string, ParticleSystemModuleValues> myModules = new Dictionary<string, ParticleSystemModuleValues>();
        // Unity's playOnAwake is on by default, so a new system plays.
        private bool myIsPlaying = true;

        public bool isPlaying
        {
            // Only Play and Stop change this value. In Unity it also becomes false once a
            // non-looping system has finished and its last particle has died.
            get { return myIsPlaying; }
        }

        public void Play()
        {
            // Only this system starts. Unity's Play also plays child particle systems by default,
            // and this stub takes no argument to choose that.
            myIsPlaying = true;
        }

        public void Stop()
        {
            // Only this system stops. Unity's Stop also stops child systems by default, and this
            // stub takes no argument to choose that.
            myIsPlaying = false;
        }

        /// <summary>
        /// As in Unity, a ParticleSystem added to an object brings its ParticleSystemRenderer. The
        /// For GameObject.AddComponent to call when the component is added.
        /// </summary>
        internal void onAdded()
        {
            if (GetComponent<ParticleSystemRenderer>() == null) gameObject.AddComponent<ParticleSystemRenderer>();
        }

        private ParticleSystemModuleValues module(string name)
        {
            ParticleSystemModuleValues values;
            if (!myModules.TryGetValue(name, out values))
            {
                values = new ParticleSystemModuleValues();
                myModules.Add(name, values);
            }
            return values;
        }

        public MainModule main
        {
            get { return new MainModule(module("main")); }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(module("emission")); }
        }

        public ShapeModule shape
        {
            get { return new ShapeModule(module("shape")); }
        }

        public VelocityOverLifetimeModule velocityOverLifetime
        {
            get { return new VelocityOverLifetimeModule(module("velocityOverLifetime")); }
        }

        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime
        {
            get { return new LimitVelocityOverLifetimeModule(module("limitVelocityOverLifetime")); }
        }

        public InheritVelocityModule inheritVelocity
        {
            get { return new InheritVelocityModule(module("inheritVelocity")); }
        }

        public ForceOverLifetimeModule forceOverLifetime
        {
            get { return new ForceOverLifetimeModule(module("forceOverLifetime")); }
        }

        public ColorOverLifetimeModule colorOverLifetime
        {
            get { return new ColorOverLifetimeModule(module("colorOverLifetime")); }
        }

        public ColorBySpeedModule colorBySpeed
        {
            get { return new ColorBySpeedModule(module("colorBySpeed")); }
        }

        public SizeOverLifetimeModule sizeOverLifetime
        {
            get { return new SizeOverLifetimeModule(module("sizeOverLifetime")); }
        }

        public SizeBySpeedModule sizeBySpeed
        {
            get { return new SizeBySpeedModule(module("sizeBySpeed")); }
        }

        public RotationOverLifetimeModule rotationOverLifetime
        {
            get { return new RotationOverLifetimeModule(module("rotationOverLifetime")); }
        }

        public RotationBySpeedModule rotationBySpeed
        {
            get { return new RotationBySpeedModule(module("rotationBySpeed")); }
        }

        public ExternalForcesModule externalForces
        {
            get { return new ExternalForcesModule(module("externalForces")); }
        }

        public NoiseModule noise
        {
            get { return new NoiseModule(module("noise")); }
        }

        public CollisionModule collision
        {
            get { return new CollisionModule(module("collision")); }
        }

        public TriggerModule trigger
        {
            get { return new TriggerModule(module("trigger")); }
        }

        public SubEmittersModule subEmitters
        {
            get { return new SubEmittersModule(module("subEmitters")); }
        }

        public TextureSheetAnimationModule textureSheetAnimation
        {
            get { return new TextureSheetAnimationModule(module("textureSheetAnimation")); }
        }

        public LightsModule lights
        {
            get { return new LightsModule(module("lights")); }
        }

        public TrailModule trails
        {
            get { return new TrailModule(module("trails")); }
        }

        /// <summary>A copy has its own settings, copied from this system's.</summary>
        internal override Component cloneComponent()
        {
            ParticleSystem copy = (ParticleSystem) base.cloneComponent();
            copy.myModules = new Dictionary<string, ParticleSystemModuleValues>();
            foreach (KeyValuePair<string, ParticleSystemModuleValues> entry in myModules) copy.myModules.Add(entry.Key, entry.Value.copy());
            return copy;
        }
    }
}
