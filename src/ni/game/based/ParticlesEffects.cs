/*
 * Builds Unity particle systems from JSON descriptions and writes particle systems back into the
 * same JSON shape, and also offers a few hand-tuned presets built directly in code.
 * createParticlesObject and the weather and lightning presets each make a fresh ParticlesObject,
 * then fill it by passing a JsonSerializer to unSerialize. unSerialize and serialize mirror each
 * other module by module, and both use the MinMaxCurve and MinMaxGradient helpers so that curves
 * and gradients share one nested layout. The only shared state is a name-keyed cache of parsed
 * JSON, which createParticlesObject alone uses. The other presets set module properties straight
 * on the new system.
 */
namespace ni.game.based
{
    using System.Collections.Generic;
    using UnityEngine;
    using ni.animation.mesh;
    using ni.animation;
    using ni.serialization;
    using ni.utils;
    using ni.utils.material;
    using ni.utils.str;
    using static UnityEngine.ParticleSystem;
    using Vector3 = UnityEngine.Vector3;
    using Object = UnityEngine.Object;
    using Color = UnityEngine.Color;
    using ni.game.logic;
    using App;


    /// <summary>
    /// Everything here is static. Each factory returns a new ParticlesObject that the caller then
    /// owns. The class keeps no record of the objects it builds.
    /// </summary>
    public static class ParticlesEffects
    {




        /// <summary>
        /// Holds parsed particle definitions keyed by the name passed to createParticlesObject, so
        /// each file is parsed once and reused on later calls. Entries are only ever added here;
        /// nothing in this class removes them. rain, snow and autoLightning load their files
        /// directly and do not go through this map.
        /// </summary>
        private static readonly Dictionary<Str, JsonSerializer> myParticleSystems = new Dictionary<Str, JsonSerializer>();





        /// <summary>
        /// Builds a particle object from the named definition. The steps run in a set order: first
        /// the cached JSON lookup, then a fresh object, then unSerialize to set every module. After
        /// that come the optional texture, the optional shader, and updateShader. The tint colour
        /// is applied last, and only when the JSON names a shader.
        /// </summary>
        public static ParticlesObject createParticlesObject(Str particleSystemName)
        {

            // TryGetValue followed by Add means a name misses the cache only once. Every later
            // call for the same name reuses the JsonSerializer already stored, instead of reading
            // the text file again.
            if (!myParticleSystems.TryGetValue(particleSystemName, out var jsonParticleSystem))
            {
                // The name is used as-is as the path of the common text file. The result is stored
                // before anything else uses it, so the cache entry exists even if a later step
                // throws.
                jsonParticleSystem = JsonSerializer.createFromCommonTextFile(particleSystemName, true);
                myParticleSystems.Add(particleSystemName, jsonParticleSystem);
            }

            // Each call builds a brand new object, even when the JSON is cached. Two calls with
            // the same name give two separate systems whose settings are the same.
            var particlesObject = ParticlesObjectClass.build("particle");
            // All module settings come from the JSON before any texture or shader work. The later
            // steps then only change the material and leave the simulation settings alone.
            unSerialize(particlesObject, jsonParticleSystem);

            // textureName is a top-level key, the one serialize writes from the renderer
            // material's main texture. When it is missing or empty, setTexture is skipped and the
            // object keeps whatever texture it was built with.
            var textureName = jsonParticleSystem.getString("textureName", "");
            if (!string.IsNullOrEmpty(textureName))
            {
                // The bare texture name is prefixed with a fixed folder. For example, "spark"
                // becomes "Animation/particleTextures/spark".
                var texturePath = Str.create("Animation/particleTextures/" + textureName);
                if (!Str.isNullOrEmpty(texturePath))
                {
                    particlesObject.setTexture(texturePath, 5, 10);
                }
            }

            // hasShaderName is computed once and checked twice. It decides both whether the shader
            // is replaced and, after updateShader, whether the tint colour is set.
            var shaderName = jsonParticleSystem.getString("shaderName", "");
            var hasShaderName = !string.IsNullOrEmpty(shaderName);
            if (hasShaderName)
            {
                // Shader.Find looks the shader up by its full Unity shader name, such as "Legacy
                // Shaders/Particles/Additive". The result goes straight to setShader without a
                // check.
                var shader = Shader.Find(shaderName);
                particlesObject.setShader(shader);
            }

            // updateShader runs whether or not a shader was set above. So an object whose JSON has
            // no shaderName still goes through it with the shader it was built with.
            particlesObject.updateShader();

            if (hasShaderName)
            {
                // The tint is read as a hex string and set through _sys_setColor after
                // updateShader. So the colour lands on the material as it stands once updateShader
                // has run. With no shaderName, no tint is read, even if the JSON holds one.
                var tintColor = jsonParticleSystem.getString("tintColor", "").fromHex();
                particlesObject.rendererHolder._sys_setColor(MaterialUtils._TintColor, tintColor);
            }

            return particlesObject;
        }



        /// <summary>
        /// Copies module settings from the JSON onto the object's ParticleSystem. The Unity module
        /// structs are views onto the system, so each assignment to a local copy such as main or
        /// shape takes effect at once. Each optional module is switched off first and switched on
        /// only when its sub-object is present. So a missing section always leaves that module
        /// disabled, whatever the prefab had.
        /// </summary>
        public static void unSerialize(ParticlesObject po, JsonSerializer serializer)
        {

            var particleSystem = po.ParticleSystem;
            // The renderer is a separate component on the same GameObject. It is fetched by type
            // rather than through a module property.
            var renderer = particleSystem.GetComponent<ParticleSystemRenderer>();

            ///////// RendererModule ///////////////////

            JsonSerializer renderModuleSerializer = serializer.getObject("RendererModule");
            // Unlike the other modules, a missing RendererModule leaves the renderer exactly as it
            // was. It is neither disabled nor changed.
            if (renderModuleSerializer != null)
            {
                // The enabled flag is read first and controls the rest of the block. A disabled
                // renderer keeps its previous render mode and trail material.
                renderer.enabled = renderModuleSerializer.getBool("enabled");
                if (renderer.enabled)
                {
                    // renderMode is stored as the enum's name. Billboard is passed as the default
                    // to getEnum.
                    renderer.renderMode = renderModuleSerializer.getEnum("renderMode", ParticleSystemRenderMode.Billboard);

                    // A new trail material is built on every call. It uses the additive legacy
                    // particle shader, a white colour, and the DefaultParticle texture loaded
                    // through the resource manager. It is used only for the trail material, not
                    // for the particles' main material.
                    var mat = new Material(Shader.Find("Legacy Shaders/Particles/Additive"));
                    mat.SetColor(MaterialUtils._Color, new Color(1f, 1f, 1f, 1f));
                    mat.SetTexture(MaterialUtils._MainTex, GameContext.resourceManager.Load<Texture>(Str.create("Textures/utils/DefaultParticle")).Asset());
                    // The material is set here only when the renderer is enabled. autoLightning
                    // later replaces it with its own trail material.
                    renderer.trailMaterial = mat;
                }
            }

            ///////// MainModule ///////////////////
            var main = particleSystem.main;

            // startColor is the one main-module value that is guarded. When the key is missing,
            // the system keeps its current start colour instead of going through
            // unSerializeMinMaxGradient.
            if (serializer.hasKey("startColor"))
                main.startColor = unSerializeMinMaxGradient(serializer, "startColor");

            // Main-module values sit at the top level of the JSON, not in a sub-object, and are
            // read without presence checks. The reads below rely on getFloat, getInt and getBool
            // to handle missing keys themselves.
            main.duration = serializer.getFloat("duration");
            main.simulationSpeed = serializer.getFloat("simulationSpeed");
            main.maxParticles = serializer.getInt("maxParticles");
            main.prewarm = serializer.getBool("prewarm");
            main.loop = serializer.getBool("loop");
            // Enum fields are stored as names by serialize through ToString. Each getEnum call
            // passes the value to use as its default: Automatic culling, Hierarchy scaling, Local
            // simulation space and no stop action.
            main.cullingMode = serializer.getEnum("cullingMode", ParticleSystemCullingMode.Automatic);
            main.scalingMode = serializer.getEnum("scalingMode", ParticleSystemScalingMode.Hierarchy);
            main.simulationSpace = serializer.getEnum("simulationSpace", ParticleSystemSimulationSpace.Local);
            main.stopAction = serializer.getEnum("stopAction", ParticleSystemStopAction.None);
            main.startSize3D = serializer.getBool("startSize3D");
            main.startRotation3D = serializer.getBool("startRotation3D");

            // Each of these is a nested object in the MinMaxCurve layout described at
            // unSerializeMinMaxCurve. They are read without checking that the key exists.
            main.startSpeed = unSerializeMinMaxCurve(serializer, "startSpeed");
            main.startLifetime = unSerializeMinMaxCurve(serializer, "startLifetime");
            main.gravityModifier = unSerializeMinMaxCurve(serializer, "gravityModifier");
            main.startSizeX = unSerializeMinMaxCurve(serializer, "startSizeX");
            main.startSizeY = unSerializeMinMaxCurve(serializer, "startSizeY");
            main.startSizeZ = unSerializeMinMaxCurve(serializer, "startSizeZ");
            main.startRotationX = unSerializeMinMaxCurve(serializer, "startRotationX");
            main.startRotationY = unSerializeMinMaxCurve(serializer, "startRotationY");
            main.startRotationZ = unSerializeMinMaxCurve(serializer, "startRotationZ");

            ///////// VelocityOverLifetimeModule ///////////////////
            var velocityOverLifetime = particleSystem.velocityOverLifetime;
            // Switched off first, so the module stays off whenever the JSON has no
            // VelocityOverLifetimeModule object.
            velocityOverLifetime.enabled = false;

            JsonSerializer velocityOverLifetimeModuleSerializer = serializer.getObject("VelocityOverLifetimeModule");
            if (velocityOverLifetimeModuleSerializer != null)
            {

                velocityOverLifetime.enabled = true;

                // The curves are assigned first and the per-axis multipliers after them. So each
                // multiplier is the last value written for its axis's scale.
                velocityOverLifetime.x = unSerializeMinMaxCurve(velocityOverLifetimeModuleSerializer, "x");
                velocityOverLifetime.y = unSerializeMinMaxCurve(velocityOverLifetimeModuleSerializer, "y");
                velocityOverLifetime.z = unSerializeMinMaxCurve(velocityOverLifetimeModuleSerializer, "z");
                velocityOverLifetime.radial = unSerializeMinMaxCurve(velocityOverLifetimeModuleSerializer, "radial");
                velocityOverLifetime.orbitalX = unSerializeMinMaxCurve(velocityOverLifetimeModuleSerializer, "orbitalX");
                velocityOverLifetime.orbitalY = unSerializeMinMaxCurve(velocityOverLifetimeModuleSerializer, "orbitalY");
                velocityOverLifetime.orbitalZ = unSerializeMinMaxCurve(velocityOverLifetimeModuleSerializer, "orbitalZ");
                velocityOverLifetime.speedModifier = unSerializeMinMaxCurve(velocityOverLifetimeModuleSerializer, "speedModifier");
                velocityOverLifetime.orbitalOffsetX = unSerializeMinMaxCurve(velocityOverLifetimeModuleSerializer, "orbitalOffsetX");
                velocityOverLifetime.orbitalOffsetY = unSerializeMinMaxCurve(velocityOverLifetimeModuleSerializer, "orbitalOffsetY");
                velocityOverLifetime.orbitalOffsetZ = unSerializeMinMaxCurve(velocityOverLifetimeModuleSerializer, "orbitalOffsetZ");
                // radialMultiplier through orbitalOffsetZMultiplier are plain floats in the module
                // object. They match the keys serialize writes in the same module.
                velocityOverLifetime.radialMultiplier = velocityOverLifetimeModuleSerializer.getFloat("radialMultiplier");
                velocityOverLifetime.xMultiplier = velocityOverLifetimeModuleSerializer.getFloat("xMultiplier");
                velocityOverLifetime.yMultiplier = velocityOverLifetimeModuleSerializer.getFloat("yMultiplier");
                velocityOverLifetime.zMultiplier = velocityOverLifetimeModuleSerializer.getFloat("zMultiplier");
                velocityOverLifetime.orbitalXMultiplier = velocityOverLifetimeModuleSerializer.getFloat("orbitalXMultiplier");
                velocityOverLifetime.orbitalYMultiplier = velocityOverLifetimeModuleSerializer.getFloat("orbitalYMultiplier");
                velocityOverLifetime.orbitalZMultiplier = velocityOverLifetimeModuleSerializer.getFloat("orbitalZMultiplier");
                velocityOverLifetime.speedModifierMultiplier = velocityOverLifetimeModuleSerializer.getFloat("speedModifierMultiplier");
                velocityOverLifetime.orbitalOffsetXMultiplier = velocityOverLifetimeModuleSerializer.getFloat("orbitalOffsetXMultiplier");
                velocityOverLifetime.orbitalOffsetYMultiplier = velocityOverLifetimeModuleSerializer.getFloat("orbitalOffsetYMultiplier");
                velocityOverLifetime.orbitalOffsetZMultiplier = velocityOverLifetimeModuleSerializer.getFloat("orbitalOffsetZMultiplier");

            }

            ///////// EmissionModule ///////////////////
            var emission = particleSystem.emission;
            // Emission is disabled unless an EmissionModule object is present. With it off, the
            // system spawns no particles, whatever the main-module settings say.
            emission.enabled = false;

            JsonSerializer emissionModuleSerializer = serializer.getObject("EmissionModule");
            if (emissionModuleSerializer != null)
            {
                emission.enabled = true;

                // burstCount only sets how many burst slots the module has. The bursts' own times
                // and counts are neither read nor written in this class.
                emission.burstCount = emissionModuleSerializer.getInt("burstCount");
                emission.rateOverDistanceMultiplier = emissionModuleSerializer.getFloat("rateOverDistanceMultiplier");
                emission.rateOverTimeMultiplier = emissionModuleSerializer.getFloat("rateOverTimeMultiplier");
                // The writer keeps the distance curve under this key; a plain number there has none.
                if (emissionModuleSerializer.getJSONNode("rateOverTimeMultiplier") is ni.utils.json.JSONObject)
                    emission.rateOverDistance = unSerializeMinMaxCurve(emissionModuleSerializer, "rateOverTimeMultiplier");
                // rateOverTime is assigned after rateOverTimeMultiplier. So the curve read here,
                // with its own constant or multiplier, is what remains in effect.
                emission.rateOverTime = unSerializeMinMaxCurve(emissionModuleSerializer, "rateOverTime");

            }

            ///////// ShapeModule ///////////////////
            var shape = particleSystem.shape;
            // The shape module is disabled unless a ShapeModule object is present.
            shape.enabled = false;

            JsonSerializer shapeModuleSerializer = serializer.getObject("ShapeModule");
            if (shapeModuleSerializer != null)
            {
                shape.enabled = true;

                // The shape type itself is not read. These radius, arc and spread values apply to
                // whatever shape type the system already has.
                shape.angle = shapeModuleSerializer.getFloat("angle");
                shape.arc = shapeModuleSerializer.getFloat("arc");
                shape.length = shapeModuleSerializer.getFloat("length");
                shape.radius = shapeModuleSerializer.getFloat("radius");
                shape.arcSpread = shapeModuleSerializer.getFloat("arcSpread");
                shape.donutRadius = shapeModuleSerializer.getFloat("donutRadius");
                shape.normalOffset = shapeModuleSerializer.getFloat("normalOffset");
                shape.radiusSpread = shapeModuleSerializer.getFloat("radiusSpread");
                shape.radiusThickness = shapeModuleSerializer.getFloat("radiusThickness");
                shape.alignToDirection = shapeModuleSerializer.getBool("alignToDirection");
                shape.arcSpeedMultiplier = shapeModuleSerializer.getFloat("arcSpeedMultiplier");
                shape.radiusSpeedMultiplier = shapeModuleSerializer.getFloat("radiusSpeedMultiplier");
                shape.randomDirectionAmount = shapeModuleSerializer.getFloat("randomDirectionAmount");
                shape.randomPositionAmount = shapeModuleSerializer.getFloat("randomPositionAmount");
                shape.sphericalDirectionAmount = shapeModuleSerializer.getFloat("sphericalDirectionAmount");
                shape.arcSpeed = unSerializeMinMaxCurve(shapeModuleSerializer, "arcSpeed");
                shape.radiusSpeed = unSerializeMinMaxCurve(shapeModuleSerializer, "radiusSpeed");
                shape.meshSpawnSpeed = unSerializeMinMaxCurve(shapeModuleSerializer, "meshSpawnSpeed");
                // position and rotation are always passed through stringToVector3, using an empty
                // string when the key is missing. Rotation is a Vector3 of Euler angles in
                // degrees.
                shape.position = shapeModuleSerializer.getString("position", "").stringToVector3();
                shape.rotation = shapeModuleSerializer.getString("rotation", "").stringToVector3();

                // scale is only assigned when its string is non-empty. An absent or empty key
                // leaves the shape's existing scale as it was.
                var scale = shapeModuleSerializer.getString("scale", "");
                if (!string.IsNullOrEmpty(scale))
                    shape.scale = scale.stringToVector3();

                shape.boxThickness = shapeModuleSerializer.getString("boxThickness", "").stringToVector3();

            }

            ///////// NoiseModule ///////////////////
            var noise = particleSystem.noise;
            // The noise module is disabled unless a NoiseModule object is present.
            noise.enabled = false;

            JsonSerializer noiseModuleSerializer = serializer.getObject("NoiseModule");
            if (noiseModuleSerializer != null)
            {
                noise.enabled = true;

                // Scalar noise settings come first and curves after. Some multipliers, such as
                // strengthMultiplier and the remap and strength axis multipliers, are written
                // after their curves, so they set the final scale on those axes.
                noise.frequency = noiseModuleSerializer.getFloat("frequency");
                noise.damping = noiseModuleSerializer.getBool("damping");
                noise.remapEnabled = noiseModuleSerializer.getBool("remapEnabled");
                noise.separateAxes = noiseModuleSerializer.getBool("separateAxes");
                noise.remapMultiplier = noiseModuleSerializer.getFloat("remapMultiplier");
                noise.octaveCount = noiseModuleSerializer.getInt("octaveCount");
                noise.octaveMultiplier = noiseModuleSerializer.getFloat("octaveMultiplier");
                noise.octaveScale = noiseModuleSerializer.getFloat("octaveScale");

                noise.remap = unSerializeMinMaxCurve(noiseModuleSerializer, "remap");
                noise.positionAmount = unSerializeMinMaxCurve(noiseModuleSerializer, "positionAmount");
                // quality is stored by name, with Low passed as the default to getEnum.
                noise.quality = noiseModuleSerializer.getEnum("quality", ParticleSystemNoiseQuality.Low);
                noise.strength = unSerializeMinMaxCurve(noiseModuleSerializer, "strength");
                noise.remapX = unSerializeMinMaxCurve(noiseModuleSerializer, "remapX");
                noise.remapY = unSerializeMinMaxCurve(noiseModuleSerializer, "remapY");
                noise.remapZ = unSerializeMinMaxCurve(noiseModuleSerializer, "remapZ");
                noise.rotationAmount = unSerializeMinMaxCurve(noiseModuleSerializer, "rotationAmount");
                noise.scrollSpeed = unSerializeMinMaxCurve(noiseModuleSerializer, "scrollSpeed");
                noise.sizeAmount = unSerializeMinMaxCurve(noiseModuleSerializer, "sizeAmount");
                noise.strengthMultiplier = noiseModuleSerializer.getFloat("strengthMultiplier");
                noise.strengthX = unSerializeMinMaxCurve(noiseModuleSerializer, "strengthX");
                noise.strengthY = unSerializeMinMaxCurve(noiseModuleSerializer, "strengthY");
                noise.strengthZ = unSerializeMinMaxCurve(noiseModuleSerializer, "strengthZ");
                noise.remapXMultiplier = noiseModuleSerializer.getFloat("remapXMultiplier");
                noise.remapYMultiplier = noiseModuleSerializer.getFloat("remapYMultiplier");
                noise.remapZMultiplier = noiseModuleSerializer.getFloat("remapZMultiplier");
                noise.scrollSpeedMultiplier = noiseModuleSerializer.getFloat("scrollSpeedMultiplier");
                noise.strengthXMultiplier = noiseModuleSerializer.getFloat("strengthXMultiplier");
                noise.strengthYMultiplier = noiseModuleSerializer.getFloat("strengthYMultiplier");
                noise.strengthZMultiplier = noiseModuleSerializer.getFloat("strengthZMultiplier");

            }

            ///////// TrailModule ///////////////////
            var trails = particleSystem.trails;
            // Trails are disabled unless a TrailModule object is present. The renderer's trail
            // material, set earlier in this method, is only used while this module is on.
            trails.enabled = false;

            JsonSerializer trailModuleSerializer = serializer.getObject("TrailModule");
            if (trailModuleSerializer != null)
            {
                trails.enabled = true;

                // mode defaults to PerParticle and textureMode to Stretch when read through
                // getEnum. Both are written by name in serialize.
                trails.mode = trailModuleSerializer.getEnum("mode", ParticleSystemTrailMode.PerParticle);
                trails.ratio = trailModuleSerializer.getFloat("ratio");
                trails.lifetimeMultiplier = trailModuleSerializer.getFloat("lifetimeMultiplier");
                trails.ribbonCount = trailModuleSerializer.getInt("ribbonCount");
                trails.shadowBias = trailModuleSerializer.getFloat("shadowBias");
                trails.textureMode = trailModuleSerializer.getEnum("textureMode", ParticleSystemTrailTextureMode.Stretch);
                trails.worldSpace = trailModuleSerializer.getBool("worldSpace");
                trails.dieWithParticles = trailModuleSerializer.getBool("dieWithParticles");
                trails.generateLightingData = trailModuleSerializer.getBool("generateLightingData");
                trails.inheritParticleColor = trailModuleSerializer.getBool("inheritParticleColor");
                trails.minVertexDistance = trailModuleSerializer.getFloat("minVertexDistance");
                trails.sizeAffectsLifetime = trailModuleSerializer.getBool("sizeAffectsLifetime");
                trails.sizeAffectsWidth = trailModuleSerializer.getBool("sizeAffectsWidth");
                trails.attachRibbonsToTransform = trailModuleSerializer.getBool("attachRibbonsToTransform");
                trails.splitSubEmitterRibbons = trailModuleSerializer.getBool("splitSubEmitterRibbons");
                trails.widthOverTrailMultiplier = trailModuleSerializer.getFloat("widthOverTrailMultiplier");

                // lifetime and widthOverTrail are curves, and the two colours are gradients. These
                // are read through the same helpers as the main-module curves.
                trails.lifetime = unSerializeMinMaxCurve(trailModuleSerializer, "lifetime");
                trails.widthOverTrail = unSerializeMinMaxCurve(trailModuleSerializer, "widthOverTrail");
                trails.colorOverLifetime = unSerializeMinMaxGradient(trailModuleSerializer, "colorOverLifetime");
                trails.colorOverTrail = unSerializeMinMaxGradient(trailModuleSerializer, "colorOverTrail");

            }

            ///////// SizeOverLifetimeModule ///////////////////
            var sizeOverLifetime = particleSystem.sizeOverLifetime;
            // Size over lifetime is disabled unless its module object is present.
            sizeOverLifetime.enabled = false;

            JsonSerializer sizeOverLifetimeModuleSerializer = serializer.getObject("SizeOverLifetimeModule");
            if (sizeOverLifetimeModuleSerializer != null)
            {
                sizeOverLifetime.enabled = true;

                // separateAxes chooses whether Unity uses size alone or the x, y and z curves. All
                // four curves are read either way, so the JSON must hold all of them.
                sizeOverLifetime.separateAxes = sizeOverLifetimeModuleSerializer.getBool("separateAxes");
                sizeOverLifetime.sizeMultiplier = sizeOverLifetimeModuleSerializer.getFloat("sizeMultiplier");
                sizeOverLifetime.xMultiplier = sizeOverLifetimeModuleSerializer.getFloat("xMultiplier");
                sizeOverLifetime.yMultiplier = sizeOverLifetimeModuleSerializer.getFloat("yMultiplier");
                sizeOverLifetime.zMultiplier = sizeOverLifetimeModuleSerializer.getFloat("zMultiplier");

                sizeOverLifetime.size = unSerializeMinMaxCurve(sizeOverLifetimeModuleSerializer, "size");
                sizeOverLifetime.x = unSerializeMinMaxCurve(sizeOverLifetimeModuleSerializer, "x");
                sizeOverLifetime.y = unSerializeMinMaxCurve(sizeOverLifetimeModuleSerializer, "y");
                sizeOverLifetime.z = unSerializeMinMaxCurve(sizeOverLifetimeModuleSerializer, "z");

            }

            ///////// ColorOverLifetimeModule ///////////////////
            var colorOverLifetime = particleSystem.colorOverLifetime;
            // Colour over lifetime is disabled unless its module object is present. When it is on,
            // its single gradient is read from the key "color".
            colorOverLifetime.enabled = false;

            JsonSerializer colorOverLifetimeModuleSerializer = serializer.getObject("ColorOverLifetimeModule");
            if (colorOverLifetimeModuleSerializer != null)
            {
                colorOverLifetime.enabled = true;

                colorOverLifetime.color = unSerializeMinMaxGradient(colorOverLifetimeModuleSerializer, "color");
            }


            ///////// RotationOverLifetimeModule ///////////////////
            var rotationOverLifetime = particleSystem.rotationOverLifetime;
            // Rotation over lifetime is disabled unless its module object is present. The
            // multipliers come before the curves here, so the curves assigned afterwards decide
            // the final values.
            rotationOverLifetime.enabled = false;

            JsonSerializer rotationOverLifetimeModuleSerializer = serializer.getObject("RotationOverLifetimeModule");
            if (rotationOverLifetimeModuleSerializer != null)
            {
                rotationOverLifetime.enabled = true;

                rotationOverLifetime.separateAxes = rotationOverLifetimeModuleSerializer.getBool("separateAxes");

                rotationOverLifetime.xMultiplier = rotationOverLifetimeModuleSerializer.getFloat("xMultiplier");
                rotationOverLifetime.yMultiplier = rotationOverLifetimeModuleSerializer.getFloat("yMultiplier");
                rotationOverLifetime.zMultiplier = rotationOverLifetimeModuleSerializer.getFloat("zMultiplier");

                rotationOverLifetime.x = unSerializeMinMaxCurve(rotationOverLifetimeModuleSerializer, "x");
                rotationOverLifetime.y = unSerializeMinMaxCurve(rotationOverLifetimeModuleSerializer, "y");
                rotationOverLifetime.z = unSerializeMinMaxCurve(rotationOverLifetimeModuleSerializer, "z");

            }


            ///////// ForceOverLifetimeModule ///////////////////
            var forceOverLifetime = particleSystem.forceOverLifetime;
            // Force over lifetime is disabled unless its module object is present.
            forceOverLifetime.enabled = false;
            JsonSerializer forceOverLifetimeModuleSerializer = serializer.getObject("ForceOverLifetimeModule");
            if (forceOverLifetimeModuleSerializer != null)
            {
                forceOverLifetime.enabled = true;

                forceOverLifetime.randomized = forceOverLifetimeModuleSerializer.getBool("randomized");
                // space selects whether the x, y and z forces are applied in local or world axes.
                // It is stored by name, with Local passed as the default.
                forceOverLifetime.space = forceOverLifetimeModuleSerializer.getEnum("space", ParticleSystemSimulationSpace.Local);
                forceOverLifetime.xMultiplier = forceOverLifetimeModuleSerializer.getFloat("xMultiplier");
                forceOverLifetime.yMultiplier = forceOverLifetimeModuleSerializer.getFloat("yMultiplier");
                forceOverLifetime.zMultiplier = forceOverLifetimeModuleSerializer.getFloat("zMultiplier");

                forceOverLifetime.x = unSerializeMinMaxCurve(forceOverLifetimeModuleSerializer, "x");
                forceOverLifetime.y = unSerializeMinMaxCurve(forceOverLifetimeModuleSerializer, "y");
                forceOverLifetime.z = unSerializeMinMaxCurve(forceOverLifetimeModuleSerializer, "z");

            }

            ///////// TextureSheetAnimationModule ///////////////////
            var textureSheetAnimation = particleSystem.textureSheetAnimation;
            // Texture sheet animation is disabled unless its module object is present.
            textureSheetAnimation.enabled = false;

            JsonSerializer textureSheetAnimationModuleSerializer = serializer.getObject("TextureSheetAnimationModule");
            if (textureSheetAnimationModuleSerializer != null)
            {
                textureSheetAnimation.enabled = true;

                // mode and animation are read by name, with Grid and WholeSheet passed as
                // defaults. With WholeSheet, rowIndex is read but only matters in single-row
                // animation.
                textureSheetAnimation.mode = textureSheetAnimationModuleSerializer.getEnum("mode", ParticleSystemAnimationMode.Grid);
                textureSheetAnimation.animation = textureSheetAnimationModuleSerializer.getEnum("animation", ParticleSystemAnimationType.WholeSheet);
                textureSheetAnimation.fps = textureSheetAnimationModuleSerializer.getFloat("fps");
                textureSheetAnimation.cycleCount = textureSheetAnimationModuleSerializer.getInt("cycleCount");
                textureSheetAnimation.rowIndex = textureSheetAnimationModuleSerializer.getInt("rowIndex");
                textureSheetAnimation.timeMode = textureSheetAnimationModuleSerializer.getEnum("timeMode", ParticleSystemAnimationTimeMode.Lifetime);
                textureSheetAnimation.numTilesX = textureSheetAnimationModuleSerializer.getInt("numTilesX");
                textureSheetAnimation.numTilesY = textureSheetAnimationModuleSerializer.getInt("numTilesY");
                textureSheetAnimation.startFrameMultiplier = textureSheetAnimationModuleSerializer.getFloat("startFrameMultiplier");
                // uvChannelMask is stored as the integer value of the UVChannelFlags bit set, and
                // cast back here. This mirrors the cast to int in serialize.
                textureSheetAnimation.uvChannelMask = (UnityEngine.Rendering.UVChannelFlags)textureSheetAnimationModuleSerializer.getInt("uvChannelMask");
                textureSheetAnimation.frameOverTimeMultiplier = textureSheetAnimationModuleSerializer.getFloat("frameOverTimeMultiplier");
                // speedRange is split into two floats. speedRangeX becomes the vector's x and
                // speedRangeY its y, the same pair serialize writes from speedRange.x and
                // speedRange.y.
                textureSheetAnimation.speedRange = new Vector2(textureSheetAnimationModuleSerializer.getFloat("speedRangeX"), textureSheetAnimationModuleSerializer.getFloat("speedRangeY"));

                // startFrame is read last as a MinMaxCurve, after startFrameMultiplier. So the
                // curve's own values replace the multiplier set just above.
                textureSheetAnimation.startFrame = unSerializeMinMaxCurve(textureSheetAnimationModuleSerializer, "startFrame");
            }
        }








        /// <summary>
        /// Writes the given system into the JSON layout that unSerialize reads. It starts with
        /// top-level texture and tint keys, then the renderer, then the main module as flat keys.
        /// Each other module goes into a named sub-object only when that module is enabled. Because
        /// unSerialize turns off any module whose object is missing, writing nothing for a disabled
        /// module is enough to keep it off after a reload.
        /// </summary>
        public static void serialize(ParticleSystem particleSystem, JsonSerializer serializer)
        {

            // The texture and tint are read from the renderer's sharedMaterial, the asset shared
            // by every renderer that uses it, not a per-renderer copy.
            var renderer = particleSystem.GetComponent<ParticleSystemRenderer>();
            // Only the texture's name is stored, not its path. createParticlesObject later adds
            // its fixed folder prefix to this name when it loads the texture.
            serializer.add("textureName", renderer.sharedMaterial.GetTexture(MaterialUtils._MainTex).name);
            var tintColor = renderer.sharedMaterial.GetColor(MaterialUtils._TintColor);
            // The tint is written as a hex string through toHex. It is the value
            // createParticlesObject reads back with fromHex when a shaderName is present.
            serializer.add("tintColor", tintColor.toHex());

            ///////// RendererModule ///////////////////
            {
                // The renderer object is always written, with its enabled flag. So unSerialize
                // always finds it for systems that went through this method.
                JsonSerializer rendererModuleSerializer = serializer.addObject("RendererModule");
                rendererModuleSerializer.add("enabled", renderer.enabled);
                if (renderer.enabled)
                {
                    rendererModuleSerializer.add("renderMode", renderer.renderMode.ToString());
                    if (renderer.trailMaterial != null)
                    {
                        rendererModuleSerializer.add("trailMaterial", renderer.trailMaterial.name);
                    }
                }

            }

            //////// MainModule ///////////////////
            {
                // The main module has no sub-object. Its values are written as top-level keys next
                // to textureName and tintColor, which is where unSerialize looks for them.
                var main = particleSystem.main;
                // startColor is always written here, so on reload the hasKey check in unSerialize
                // passes and the colour is restored.
                serializeMinMaxGradient(serializer, "startColor", main.startColor);
                serializer.add("duration", main.duration);
                serializer.add("prewarm", main.prewarm);
                serializer.add("loop", main.loop);
                serializer.add("cullingMode", main.cullingMode.ToString());
                serializer.add("flipRotation", main.flipRotation);
                serializer.add("maxParticles", main.maxParticles);
                serializer.add("scalingMode", main.scalingMode.ToString());
                serializer.add("simulationSpeed", main.simulationSpeed);
                serializeMinMaxCurve(serializer, "startLifetime", main.startLifetime);
                serializeMinMaxCurve(serializer, "gravityModifier", main.gravityModifier);
                serializeMinMaxCurve(serializer, "startSpeed", main.startSpeed);
                serializer.add("simulationSpace", ParticleSystemSimulationSpace.Local.ToString());
                serializer.add("stopAction", ParticleSystemStopAction.Callback.ToString());
                serializer.add("startSize3D", main.startSize3D);
                serializeMinMaxCurve(serializer, "startSizeX", main.startSizeX);
                serializeMinMaxCurve(serializer, "startSizeY", main.startSizeY);
                serializeMinMaxCurve(serializer, "startSizeZ", main.startSizeZ);
                serializer.add("startRotation3D", main.startRotation3D);
                serializeMinMaxCurve(serializer, "startRotationX", main.startRotationX);
                serializeMinMaxCurve(serializer, "startRotationY", main.startRotationY);
                serializeMinMaxCurve(serializer, "startRotationZ", main.startRotationZ);
            }



            ///////// VelocityOverLifetimeModule ///////////////////
            {
                var velocityOverLifetime = particleSystem.velocityOverLifetime;
                // Each optional module below follows the same pattern. Only an enabled module
                // creates its sub-object, and the keys inside match the ones unSerialize reads for
                // that module.
                if (velocityOverLifetime.enabled)
                {
                    JsonSerializer velocityOverLifetimeModuleSerializer = serializer.addObject("VelocityOverLifetimeModule");

                    serializeMinMaxCurve(velocityOverLifetimeModuleSerializer, "x", velocityOverLifetime.x);
                    serializeMinMaxCurve(velocityOverLifetimeModuleSerializer, "y", velocityOverLifetime.y);
                    serializeMinMaxCurve(velocityOverLifetimeModuleSerializer, "z", velocityOverLifetime.z);

                    serializeMinMaxCurve(velocityOverLifetimeModuleSerializer, "radial", velocityOverLifetime.radial);

                    serializeMinMaxCurve(velocityOverLifetimeModuleSerializer, "orbitalX", velocityOverLifetime.orbitalX);
                    serializeMinMaxCurve(velocityOverLifetimeModuleSerializer, "orbitalY", velocityOverLifetime.orbitalY);
                    serializeMinMaxCurve(velocityOverLifetimeModuleSerializer, "orbitalZ", velocityOverLifetime.orbitalZ);

                    serializeMinMaxCurve(velocityOverLifetimeModuleSerializer, "speedModifier", velocityOverLifetime.speedModifier);

                    serializeMinMaxCurve(velocityOverLifetimeModuleSerializer, "orbitalOffsetX", velocityOverLifetime.orbitalOffsetX);
                    serializeMinMaxCurve(velocityOverLifetimeModuleSerializer, "orbitalOffsetY", velocityOverLifetime.orbitalOffsetY);
                    serializeMinMaxCurve(velocityOverLifetimeModuleSerializer, "orbitalOffsetZ", velocityOverLifetime.orbitalOffsetZ);

                    velocityOverLifetimeModuleSerializer.add("radialMultiplier", velocityOverLifetime.radialMultiplier);
                    velocityOverLifetimeModuleSerializer.add("xMultiplier", velocityOverLifetime.xMultiplier);
                    velocityOverLifetimeModuleSerializer.add("yMultiplier", velocityOverLifetime.yMultiplier);
                    velocityOverLifetimeModuleSerializer.add("zMultiplier", velocityOverLifetime.zMultiplier);
                    velocityOverLifetimeModuleSerializer.add("orbitalXMultiplier", velocityOverLifetime.orbitalXMultiplier);
                    velocityOverLifetimeModuleSerializer.add("orbitalYMultiplier", velocityOverLifetime.orbitalYMultiplier);
                    velocityOverLifetimeModuleSerializer.add("orbitalZMultiplier", velocityOverLifetime.orbitalZMultiplier);
                    velocityOverLifetimeModuleSerializer.add("speedModifierMultiplier", velocityOverLifetime.speedModifierMultiplier);
                    velocityOverLifetimeModuleSerializer.add("orbitalOffsetXMultiplier", velocityOverLifetime.orbitalOffsetXMultiplier);
                    velocityOverLifetimeModuleSerializer.add("orbitalOffsetYMultiplier", velocityOverLifetime.orbitalOffsetYMultiplier);
                    velocityOverLifetimeModuleSerializer.add("orbitalOffsetZMultiplier", velocityOverLifetime.orbitalOffsetZMultiplier);
                }
            }

            ///////// EmissionModule ///////////////////
            {
                var emission = particleSystem.emission;
                // Emission is written only while enabled. A system with emission off reloads with
                // emission off and spawns nothing.
                if (emission.enabled)
                {
                    JsonSerializer emissionModuleSerializer = serializer.addObject("EmissionModule");

                    emissionModuleSerializer.add("burstCount", emission.burstCount);
                    emissionModuleSerializer.add("rateOverDistanceMultiplier", emission.rateOverDistanceMultiplier);
                    emissionModuleSerializer.add("rateOverTimeMultiplier", emission.rateOverTimeMultiplier);

                    serializeMinMaxCurve(emissionModuleSerializer, "rateOverTimeMultiplier", emission.rateOverDistance);
                    serializeMinMaxCurve(emissionModuleSerializer, "rateOverTime", emission.rateOverTime);
                }
            }

            ///////// ShapeModule ///////////////////
            var shape = particleSystem.shape;
            // The shape's vectors are turned into strings with fromVector3, the format
            // stringToVector3 parses on the way back.
            if (shape.enabled)
            {
                JsonSerializer shapeModuleSerializer = serializer.addObject("ShapeModule");
                shapeModuleSerializer.add("angle", shape.angle);
                shapeModuleSerializer.add("arc", shape.arc);
                shapeModuleSerializer.add("length", shape.length);
                shapeModuleSerializer.add("radius", shape.radius);
                shapeModuleSerializer.add("arcSpread", shape.arcSpread);
                shapeModuleSerializer.add("donutRadius", shape.donutRadius);
                shapeModuleSerializer.add("normalOffset", shape.normalOffset);
                shapeModuleSerializer.add("radiusSpread", shape.radiusSpread);
                shapeModuleSerializer.add("radiusThickness", shape.radiusThickness);
                shapeModuleSerializer.add("alignToDirection", shape.alignToDirection);
                shapeModuleSerializer.add("arcSpeedMultiplier", shape.arcSpeedMultiplier);
                shapeModuleSerializer.add("radiusSpeedMultiplier", shape.radiusSpeedMultiplier);
                shapeModuleSerializer.add("randomDirectionAmount", shape.randomDirectionAmount);
                shapeModuleSerializer.add("randomPositionAmount", shape.randomPositionAmount);
                shapeModuleSerializer.add("sphericalDirectionAmount", shape.sphericalDirectionAmount);
                shapeModuleSerializer.add("position", shape.position.fromVector3());
                shapeModuleSerializer.add("rotation", shape.rotation.fromVector3());
                // scale is always written when the shape module is on. So the non-empty check in
                // unSerialize normally finds a value.
                shapeModuleSerializer.add("scale", shape.scale.fromVector3());
                shapeModuleSerializer.add("boxThickness", shape.boxThickness.fromVector3());
                serializeMinMaxCurve(shapeModuleSerializer, "arcSpeed", shape.arcSpeed);
                serializeMinMaxCurve(shapeModuleSerializer, "radiusSpeed", shape.radiusSpeed);
                serializeMinMaxCurve(shapeModuleSerializer, "meshSpawnSpeed", shape.meshSpawnSpeed);
            }


            ///////// NoiseModule ///////////////////
            var noise = particleSystem.noise;
            // The noise keys here match unSerialize one for one. quality goes out as its enum
            // name.
            if (noise.enabled)
            {
                JsonSerializer noiseModuleSerializer = serializer.addObject("NoiseModule");
                noiseModuleSerializer.add("frequency", noise.frequency);
                noiseModuleSerializer.add("damping", noise.damping);
                noiseModuleSerializer.add("remapEnabled", noise.remapEnabled);
                noiseModuleSerializer.add("separateAxes", noise.separateAxes);
                noiseModuleSerializer.add("remapMultiplier", noise.remapMultiplier);
                noiseModuleSerializer.add("octaveCount", noise.octaveCount);
                noiseModuleSerializer.add("octaveMultiplier", noise.octaveMultiplier);
                noiseModuleSerializer.add("octaveScale", noise.octaveScale);
                serializeMinMaxCurve(noiseModuleSerializer, "remap", noise.remap);
                serializeMinMaxCurve(noiseModuleSerializer, "positionAmount", noise.positionAmount);
                noiseModuleSerializer.add("quality", noise.quality.ToString());
                serializeMinMaxCurve(noiseModuleSerializer, "strength", noise.strength);
                serializeMinMaxCurve(noiseModuleSerializer, "remapX", noise.remapX);
                serializeMinMaxCurve(noiseModuleSerializer, "remapY", noise.remapY);
                serializeMinMaxCurve(noiseModuleSerializer, "remapZ", noise.remapZ);
                serializeMinMaxCurve(noiseModuleSerializer, "rotationAmount", noise.rotationAmount);
                serializeMinMaxCurve(noiseModuleSerializer, "scrollSpeed", noise.scrollSpeed);
                serializeMinMaxCurve(noiseModuleSerializer, "sizeAmount", noise.sizeAmount);
                noiseModuleSerializer.add("strengthMultiplier", noise.strengthMultiplier);
                serializeMinMaxCurve(noiseModuleSerializer, "strengthX", noise.strengthX);
                serializeMinMaxCurve(noiseModuleSerializer, "strengthY", noise.strengthY);
                serializeMinMaxCurve(noiseModuleSerializer, "strengthZ", noise.strengthZ);
                noiseModuleSerializer.add("remapXMultiplier", noise.remapXMultiplier);
                noiseModuleSerializer.add("remapYMultiplier", noise.remapYMultiplier);
                noiseModuleSerializer.add("remapZMultiplier", noise.remapZMultiplier);
                noiseModuleSerializer.add("scrollSpeedMultiplier", noise.scrollSpeedMultiplier);
                noiseModuleSerializer.add("strengthXMultiplier", noise.strengthXMultiplier);
                noiseModuleSerializer.add("strengthYMultiplier", noise.strengthYMultiplier);
                noiseModuleSerializer.add("strengthZMultiplier", noise.strengthZMultiplier);
            }

            ///////// TrailModule ///////////////////
            var trails = particleSystem.trails;
            // The trail module writes mode and textureMode by name, and its two colour fields
            // through the MinMaxGradient layout.
            if (trails.enabled)
            {
                JsonSerializer trailModuleSerializer = serializer.addObject("TrailModule");
                trailModuleSerializer.add("mode", trails.mode.ToString());
                trailModuleSerializer.add("ratio", trails.ratio);
                trailModuleSerializer.add("lifetimeMultiplier", trails.lifetimeMultiplier);
                trailModuleSerializer.add("ribbonCount", trails.ribbonCount);
                trailModuleSerializer.add("shadowBias", trails.shadowBias);
                trailModuleSerializer.add("textureMode", trails.textureMode.ToString());
                trailModuleSerializer.add("worldSpace", trails.worldSpace);
                trailModuleSerializer.add("dieWithParticles", trails.dieWithParticles);
                trailModuleSerializer.add("generateLightingData", trails.generateLightingData);
                trailModuleSerializer.add("inheritParticleColor", trails.inheritParticleColor);
                trailModuleSerializer.add("minVertexDistance", trails.minVertexDistance);
                trailModuleSerializer.add("sizeAffectsLifetime", trails.sizeAffectsLifetime);
                trailModuleSerializer.add("sizeAffectsWidth", trails.sizeAffectsWidth);
                trailModuleSerializer.add("attachRibbonsToTransform", trails.attachRibbonsToTransform);
                trailModuleSerializer.add("splitSubEmitterRibbons", trails.splitSubEmitterRibbons);
                trailModuleSerializer.add("widthOverTrailMultiplier", trails.widthOverTrailMultiplier);
                serializeMinMaxCurve(trailModuleSerializer, "lifetime", trails.lifetime);
                serializeMinMaxCurve(trailModuleSerializer, "widthOverTrail", trails.widthOverTrail);
                serializeMinMaxGradient(trailModuleSerializer, "colorOverLifetime", trails.colorOverLifetime);
                serializeMinMaxGradient(trailModuleSerializer, "colorOverTrail", trails.colorOverTrail);
            }


            ///////// SizeOverLifetimeModule ///////////////////
            var sizeOverLifetime = particleSystem.sizeOverLifetime;
            // Size over lifetime keeps all four curves, whatever separateAxes is set to.
            // unSerialize reads all four back in the same way.
            if (sizeOverLifetime.enabled)
            {
                JsonSerializer sizeOverLifetimeModuleSerializer = serializer.addObject("SizeOverLifetimeModule");

                sizeOverLifetimeModuleSerializer.add("separateAxes", sizeOverLifetime.separateAxes);
                sizeOverLifetimeModuleSerializer.add("sizeMultiplier", sizeOverLifetime.sizeMultiplier);
                sizeOverLifetimeModuleSerializer.add("xMultiplier", sizeOverLifetime.xMultiplier);
                sizeOverLifetimeModuleSerializer.add("yMultiplier", sizeOverLifetime.yMultiplier);
                sizeOverLifetimeModuleSerializer.add("zMultiplier", sizeOverLifetime.zMultiplier);

                serializeMinMaxCurve(sizeOverLifetimeModuleSerializer, "size", sizeOverLifetime.size);
                serializeMinMaxCurve(sizeOverLifetimeModuleSerializer, "x", sizeOverLifetime.x);
                serializeMinMaxCurve(sizeOverLifetimeModuleSerializer, "y", sizeOverLifetime.y);
                serializeMinMaxCurve(sizeOverLifetimeModuleSerializer, "z", sizeOverLifetime.z);
            }



            ///////// ColorOverLifetimeModule ///////////////////
            var colorOverLifetime = particleSystem.colorOverLifetime;
            // Only the single colour gradient is stored, under "color".
            if (colorOverLifetime.enabled)
            {
                JsonSerializer colorOverLifetimeModuleSerializer = serializer.addObject("ColorOverLifetimeModule");

                serializeMinMaxGradient(colorOverLifetimeModuleSerializer, "color", colorOverLifetime.color);

            }


            ///////// RotationOverLifetimeModule ///////////////////
            var rotationOverLifetime = particleSystem.rotationOverLifetime;
            if (rotationOverLifetime.enabled)
            {
                JsonSerializer rotationOverLifetimeModuleSerializer = serializer.addObject("RotationOverLifetimeModule");

                rotationOverLifetimeModuleSerializer.add("separateAxes", rotationOverLifetime.separateAxes);

                rotationOverLifetimeModuleSerializer.add("xMultiplier", rotationOverLifetime.xMultiplier);
                rotationOverLifetimeModuleSerializer.add("yMultiplier", rotationOverLifetime.yMultiplier);
                rotationOverLifetimeModuleSerializer.add("zMultiplier", rotationOverLifetime.zMultiplier);

                serializeMinMaxCurve(rotationOverLifetimeModuleSerializer, "x", rotationOverLifetime.x);
                serializeMinMaxCurve(rotationOverLifetimeModuleSerializer, "y", rotationOverLifetime.y);
                serializeMinMaxCurve(rotationOverLifetimeModuleSerializer, "z", rotationOverLifetime.z);
            }


            ///////// CollisionModule ///////////////////
            var collision = particleSystem.collision;
            if (collision.enabled)
            {
                Debug.LogError("collisionModule not implemented yet");
            }

            ///////// LightsModule ///////////////////
            var lights = particleSystem.lights;
            if (lights.enabled)
            {
                Debug.LogError("LightsModule not implemented yet");
            }

            ///////// TriggerModule ///////////////////
            var trigger = particleSystem.trigger;
            if (trigger.enabled)
            {
                Debug.LogError("TriggerModule not implemented yet");
            }

            ///////// ExternalForcesModule ///////////////////
            var externalForces = particleSystem.externalForces;
            if (externalForces.enabled)
            {
                Debug.LogError("ExternalForcesModule not implemented yet");
            }

            ///////// InheritVelocityModule ///////////////////
            var inheritVelocity = particleSystem.inheritVelocity;
            if (inheritVelocity.enabled)
            {
                Debug.LogError("InheritVelocityModule not implemented yet");
            }

            ///////// SubEmittersModule ///////////////////
            var subEmitters = particleSystem.subEmitters;
            if (subEmitters.enabled)
            {
                Debug.LogError("SubEmittersModule not implemented yet");
            }

            ///////// ColorBySpeedModule ///////////////////
            var colorBySpeed = particleSystem.colorBySpeed;
            if (colorBySpeed.enabled)
            {
                Debug.LogError("ColorBySpeedModule not implemented yet");
            }

            ///////// ForceOverLifetimeModule ///////////////////
            var forceOverLifetime = particleSystem.forceOverLifetime;
            // Force over lifetime is written after several other module checks, but the order of
            // keys does not matter, because unSerialize finds each module object by name.
            if (forceOverLifetime.enabled)
            {
                JsonSerializer forceOverLifetimeModuleSerializer = serializer.addObject("ForceOverLifetimeModule");

                forceOverLifetimeModuleSerializer.add("randomized", forceOverLifetime.randomized);
                forceOverLifetimeModuleSerializer.add("space", forceOverLifetime.space.ToString());
                forceOverLifetimeModuleSerializer.add("xMultiplier", forceOverLifetime.xMultiplier);
                forceOverLifetimeModuleSerializer.add("yMultiplier", forceOverLifetime.yMultiplier);
                forceOverLifetimeModuleSerializer.add("zMultiplier", forceOverLifetime.zMultiplier);

                serializeMinMaxCurve(forceOverLifetimeModuleSerializer, "x", forceOverLifetime.x);
                serializeMinMaxCurve(forceOverLifetimeModuleSerializer, "y", forceOverLifetime.y);
                serializeMinMaxCurve(forceOverLifetimeModuleSerializer, "z", forceOverLifetime.z);
            }

            ///////// RotationBySpeedModule ///////////////////
            var rotationBySpeed = particleSystem.rotationBySpeed;
            if (rotationBySpeed.enabled)
            {
                Debug.LogError("RotationBySpeedModule not implemented yet");
            }


            ///////// SizeBySpeedModule ///////////////////
            var sizeBySpeed = particleSystem.sizeBySpeed;
            if (sizeBySpeed.enabled)
            {
                Debug.LogError("SizeBySpeedModule not implemented yet");
            }




            ///////// TextureSheetAnimationModule ///////////////////
            var textureSheetAnimation = particleSystem.textureSheetAnimation;
            // The texture sheet settings are written with enums as names and uvChannelMask as an
            // int. The sprite list used in Sprites mode is not written.
            if (textureSheetAnimation.enabled)
            {
                JsonSerializer textureSheetAnimationModuleSerializer = serializer.addObject("TextureSheetAnimationModule");

                textureSheetAnimationModuleSerializer.add("mode", textureSheetAnimation.mode.ToString());
                textureSheetAnimationModuleSerializer.add("animation", textureSheetAnimation.animation.ToString());
                textureSheetAnimationModuleSerializer.add("fps", textureSheetAnimation.fps);
                textureSheetAnimationModuleSerializer.add("cycleCount", textureSheetAnimation.cycleCount);
                textureSheetAnimationModuleSerializer.add("rowIndex", textureSheetAnimation.rowIndex);
                textureSheetAnimationModuleSerializer.add("timeMode", textureSheetAnimation.timeMode.ToString());
                textureSheetAnimationModuleSerializer.add("numTilesX", textureSheetAnimation.numTilesX);
                textureSheetAnimationModuleSerializer.add("numTilesY", textureSheetAnimation.numTilesY);
                textureSheetAnimationModuleSerializer.add("startFrameMultiplier", textureSheetAnimation.startFrameMultiplier);
                textureSheetAnimationModuleSerializer.add("uvChannelMask", (int)textureSheetAnimation.uvChannelMask);
                textureSheetAnimationModuleSerializer.add("frameOverTimeMultiplier", textureSheetAnimation.frameOverTimeMultiplier);
                // speedRange is split into the two float keys that unSerialize joins back into a
                // Vector2.
                textureSheetAnimationModuleSerializer.add("speedRangeX", textureSheetAnimation.speedRange.x);
                textureSheetAnimationModuleSerializer.add("speedRangeY", textureSheetAnimation.speedRange.y);

                serializeMinMaxCurve(textureSheetAnimationModuleSerializer, "startFrame", textureSheetAnimation.startFrame);
            }

            ///////// LimitVelocityOverLifetimeModule ///////////////////
            var limitVelocityOverLifetime = particleSystem.limitVelocityOverLifetime;
            if (limitVelocityOverLifetime.enabled)
            {
                Debug.LogError("LimitVelocityOverLifetimeModule not implemented yet");
            }

        }





        /// <summary>
        /// Rebuilds a MinMaxCurve from the object stored under key. It reads the mode first and
        /// then only the fields serialize wrote for that mode: a keyframe list for Curve, "value"
        /// for Constant, and "min" and "max" for TwoConstants.
        /// </summary>
        private static MinMaxCurve unSerializeMinMaxCurve(JsonSerializer serializer, string key)
        {
            JsonSerializer serializerCustom = serializer.getObject(key);
            // The mode is read by name, with Constant passed as the default to getEnum.
            ParticleSystemCurveMode mode = serializerCustom.getEnum("mode", ParticleSystemCurveMode.Constant);
            switch (mode)
            {
                case ParticleSystemCurveMode.Curve:
                    {
                        // A new AnimationCurve is built, and its wrap modes are set before any
                        // keys are added. Wrap modes control how the curve is evaluated outside
                        // the time span of its first and last keys.
                        var animationCurve = new AnimationCurve();
                        animationCurve.preWrapMode = serializerCustom.getEnum("preWrapMode", WrapMode.Default);
                        animationCurve.postWrapMode = serializerCustom.getEnum("postWrapMode", WrapMode.Default);
                        // Each item in "frames" becomes one keyframe. An empty array gives a curve
                        // with no keys.
                        JsonSerializer.Array jsonArray = serializerCustom.getJsonSerializerArray("frames");
                        for (int i = 0; i < jsonArray.size(); i++)
                        {
                            var jsonFrame = jsonArray.getItem(i);
                            // The six-argument Keyframe constructor takes time, value, in and out
                            // tangents, and in and out weights, in that order. Each value is read
                            // by name, so the order the keys appear in the JSON does not matter.
                            Keyframe keyFrame = new Keyframe(jsonFrame.getFloat("time"), jsonFrame.getFloat("value"), jsonFrame.getFloat("inTangent"), jsonFrame.getFloat("outTangent"), jsonFrame.getFloat("inWeight"), jsonFrame.getFloat("outWeight"));
                            // weightedMode is not among the constructor's arguments, so it is set
                            // on the keyframe before AddKey copies it in.
                            keyFrame.weightedMode = jsonFrame.getEnum("weightedMode", WeightedMode.None);
                            animationCurve.AddKey(keyFrame);
                        }
                        // A multiplier of 1 keeps the keyframe values exactly as stored. For
                        // example, a key with value 3 evaluates to 3.
                        return new MinMaxCurve(1f, animationCurve);
                    }

                case ParticleSystemCurveMode.Constant:
                    // With a single value, the curve returns that constant every time it is
                    // sampled.
                    return new MinMaxCurve(serializerCustom.getFloat("value"));

                case ParticleSystemCurveMode.TwoConstants:
                    // MinMaxCurve(min, max) makes a TwoConstants curve. Each particle gets a
                    // random value in that range, for example anywhere from 1 to 4 for min 1 and
                    // max 4.
                    return new MinMaxCurve(serializerCustom.getFloat("min"), serializerCustom.getFloat("max"));

                case ParticleSystemCurveMode.TwoCurves:
                    Debug.LogError("ParticleSystemCurveMode.TwoCurves - not implemented yet");
                    break;

            }
            // Modes that do not return above end here. The float 0 converts implicitly into a
            // constant curve of 0.
            return 0f;
        }


        /// <summary>
        /// Writes a MinMaxCurve as a sub-object under key. It always records the mode name, then
        /// only the fields that mode uses, which is the layout unSerializeMinMaxCurve reads.
        /// </summary>
        private static void serializeMinMaxCurve(JsonSerializer serializer, string key, MinMaxCurve minMaxCurve)
        {
            JsonSerializer serializerCustom = serializer.addObject(key);
            // The mode is written first and by name, so the reader can pick a branch before it
            // looks at any other field.
            serializerCustom.add("mode", minMaxCurve.mode.ToString());
            switch (minMaxCurve.mode)
            {
                case ParticleSystemCurveMode.Curve:
                    {
                        AnimationCurve animationCurve = minMaxCurve.curve;
                        serializerCustom.add("preWrapMode", animationCurve.preWrapMode.ToString());
                        serializerCustom.add("postWrapMode", animationCurve.postWrapMode.ToString());
                        // Each keyframe becomes one item in the "frames" array, in the same order
                        // as animationCurve.keys, which Unity keeps sorted by time.
                        var jsonArray = serializerCustom.addArray("frames");
                        for (int i = 0; i < animationCurve.length; i++)
                        {
                            JsonSerializer serializerFrame = jsonArray.addItem();
                            // The keys property returns a copy of the array each time it is read.
                            // Here that copy is taken once for every keyframe in the loop.
                            Keyframe keyFrame = animationCurve.keys[i];
                            serializerFrame.add("value", keyFrame.value);
                            serializerFrame.add("time", keyFrame.time);
                            serializerFrame.add("inTangent", keyFrame.inTangent);
                            serializerFrame.add("outTangent", keyFrame.outTangent);
                            serializerFrame.add("inWeight", keyFrame.inWeight);
                            serializerFrame.add("outWeight", keyFrame.outWeight);
                            serializerFrame.add("weightedMode", keyFrame.weightedMode.ToString());
                        }
                    }
                    return;

                case ParticleSystemCurveMode.Constant:
                    // In Constant mode only the constant is stored, under "value", the key the
                    // reader uses for that mode.
                    serializerCustom.add("value", minMaxCurve.constant);
                    return;

                case ParticleSystemCurveMode.TwoConstants:
                    // TwoConstants stores its range as "min" and "max", which the reader passes
                    // back to the two-float constructor.
                    serializerCustom.add("min", minMaxCurve.constantMin);
                    serializerCustom.add("max", minMaxCurve.constantMax);
                    return;

                case ParticleSystemCurveMode.TwoCurves:
                    Debug.LogError("ParticleSystemCurveMode.TwoCurves - not implemented yet");
                    break;

            }


        }


        /// <summary>
        /// Writes a gradient as two arrays into the given object. "alphaKeys" holds time and alpha
        /// pairs, and "colorKeys" holds time and hex colour pairs. unSerializeGradient reads these
        /// arrays back.
        /// </summary>
        private static void serializeGradient(JsonSerializer serializerGradient, Gradient gradient)
        {

            // Alpha keys are stored separately from colour keys, because a Unity gradient keeps
            // them as two independent lists with their own times.
            var serializerAlphaKeys = serializerGradient.addArray("alphaKeys");
            GradientAlphaKey[] gradientAlphaKeys = gradient.alphaKeys;
            for (int i = 0; i < gradientAlphaKeys.Length; ++i)
            {
                JsonSerializer serializerGradientAlphaKey = serializerAlphaKeys.addItem();
                serializerGradientAlphaKey.add("time", gradientAlphaKeys[i].time);
                serializerGradientAlphaKey.add("alpha", gradientAlphaKeys[i].alpha);
            }

            var serializerColorKeys = serializerGradient.addArray("colorKeys");
            GradientColorKey[] gradientColorKeys = gradient.colorKeys;
            for (int i = 0; i < gradientColorKeys.Length; ++i)
            {
                JsonSerializer serializerGradientColorKey = serializerColorKeys.addItem();
                serializerGradientColorKey.add("time", gradientColorKeys[i].time);
                // Colour keys store the colour as hex through toHex. Alpha is kept only in the
                // alpha array.
                serializerGradientColorKey.add("color", gradientColorKeys[i].color.toHex());
            }
        }





        /// <summary>
        /// Rebuilds a Gradient from the arrays serializeGradient writes. The key arrays are sized
        /// from the JSON arrays, so a gradient with three alpha keys and two colour keys comes back
        /// with three and two keys.
        /// </summary>
        private static Gradient unSerializeGradient(JsonSerializer serializerGradient)
        {
            var serializerAlphaKeys = serializerGradient.getJsonSerializerArray("alphaKeys");
            // The array length comes from the JSON size. An empty "alphaKeys" array gives a
            // zero-length key array.
            GradientAlphaKey[] gradientAlphaKeys = new GradientAlphaKey[serializerAlphaKeys.size()];
            for (int i = 0; i < serializerAlphaKeys.size(); i++)
            {
                JsonSerializer serializerGradientAlphaKey = serializerAlphaKeys.getItem(i);
                // GradientAlphaKey takes alpha first and time second, the opposite of the order of
                // the JSON fields.
                gradientAlphaKeys[i] = new GradientAlphaKey(serializerGradientAlphaKey.getFloat("alpha"), serializerGradientAlphaKey.getFloat("time"));
            }

            var serializerColorKeys = serializerGradient.getJsonSerializerArray("colorKeys");
            GradientColorKey[] gradientColorKeys = new GradientColorKey[serializerColorKeys.size()];
            for (int i = 0; i < gradientColorKeys.Length; ++i)
            {
                JsonSerializer serializerGradientColorKey = serializerColorKeys.getItem(i);
                // Each colour comes from a hex string through fromHex. An absent "color" passes an
                // empty string to fromHex.
                gradientColorKeys[i] = new GradientColorKey(serializerGradientColorKey.getString("color", "").fromHex(), serializerGradientColorKey.getFloat("time"));
            }

            // Both key lists are given through the alphaKeys and colorKeys properties of a new
            // Gradient.
            return new Gradient()
            {
                alphaKeys = gradientAlphaKeys,
                colorKeys = gradientColorKeys,
            };

        }

        /// <summary>
        /// Writes a MinMaxGradient under key. It records the mode name and then the fields for that
        /// mode. Gradient mode writes its key arrays straight into this object, while TwoGradients
        /// nests them under "min" and "max".
        /// </summary>
        private static void serializeMinMaxGradient(JsonSerializer serializer, string key, MinMaxGradient minMaxGradient)
        {
            JsonSerializer serializeMinMaxGradient = serializer.addObject(key);
            // The mode is written before the switch, so even a mode with no extra fields keeps its
            // name in the JSON.
            serializeMinMaxGradient.add("mode", minMaxGradient.mode.ToString());

            {
                switch (minMaxGradient.mode)
                {
                    // A single colour is stored as one hex string under "color".
                    case ParticleSystemGradientMode.Color:
                        serializeMinMaxGradient.add("color", minMaxGradient.color.toHex());
                        return;
                    case ParticleSystemGradientMode.Gradient:
                        // In Gradient mode, the alphaKeys and colorKeys arrays sit directly in
                        // this object. unSerializeMinMaxGradient passes the same object to
                        // unSerializeGradient.
                        serializeGradient(serializeMinMaxGradient, minMaxGradient.gradient);
                        return;
                    case ParticleSystemGradientMode.TwoColors:
                        serializeMinMaxGradient.add("colorMin", minMaxGradient.colorMin.toHex());
                        serializeMinMaxGradient.add("colorMax", minMaxGradient.colorMax.toHex());
                        return;
                    case ParticleSystemGradientMode.TwoGradients:
                        {
                            // Each of the two gradients gets its own sub-object, so their
                            // alphaKeys and colorKeys arrays do not collide.
                            var serializeMin = serializeMinMaxGradient.addObject("min");
                            serializeGradient(serializeMin, minMaxGradient.gradientMin);

                            var serializeMax = serializeMinMaxGradient.addObject("max");
                            serializeGradient(serializeMax, minMaxGradient.gradientMax);
                            return;
                        }
                    // RandomColor writes nothing beyond the mode.
                    case ParticleSystemGradientMode.RandomColor:
                        return;
                }


            }
        }

        /// <summary>
        /// Rebuilds a MinMaxGradient from its sub-object under key. It reads the mode first and
        /// then only the fields serializeMinMaxGradient wrote for that mode.
        /// </summary>
        private static MinMaxGradient unSerializeMinMaxGradient(JsonSerializer serializer, string key)
        {
            JsonSerializer serializerCustom = serializer.getObject(key);

            // The mode is set first on a default MinMaxGradient, with Color passed as getEnum's
            // default. The switch then fills in the matching colour or gradient fields.
            var minMaxGradient = new MinMaxGradient()
            {
                mode = serializerCustom.getEnum("mode", ParticleSystemGradientMode.Color)
            };
            {
                switch (minMaxGradient.mode)
                {
                    case ParticleSystemGradientMode.Color:
                        // In Color mode the single colour is read from hex. An absent "color" key
                        // passes an empty string to fromHex.
                        minMaxGradient.color = serializerCustom.getString("color", "").fromHex();
                        break;

                    case ParticleSystemGradientMode.Gradient:
                        // The same object holds the key arrays, matching the flat layout written
                        // in Gradient mode.
                        minMaxGradient.gradient = unSerializeGradient(serializerCustom);
                        break;

                    case ParticleSystemGradientMode.TwoColors:
                        minMaxGradient.colorMin = serializerCustom.getString("colorMin", "").fromHex();
                        minMaxGradient.colorMax = serializerCustom.getString("colorMax", "").fromHex();
                        break;

                    case ParticleSystemGradientMode.TwoGradients:
                        {
                            // TwoGradients reads the "min" and "max" sub-objects and decodes each
                            // one as its own gradient.
                            JsonSerializer jsonGradientMin = serializerCustom.getObject("min");
                            minMaxGradient.gradientMin = unSerializeGradient(jsonGradientMin);

                            JsonSerializer jsonGradientMax = serializerCustom.getObject("max");
                            minMaxGradient.gradientMax = unSerializeGradient(jsonGradientMax);

                        }
                        break;

                    // RandomColor sets nothing beyond the mode. Its colour and gradient fields
                    // stay at their defaults.
                    case ParticleSystemGradientMode.RandomColor:
                        break;

                }



            }

            // The struct is returned by value. Callers assign it to a module property, which
            // copies it into the particle system.
            return minMaxGradient;
        }





        /// <summary>
        /// Makes a short, non-looping upward burst of about ten small particles that fall back
        /// under light gravity and fade out in their second half. Every setting is made in code on
        /// the freshly built object; no JSON is loaded.
        /// </summary>
        public static ParticlesObject upwardSpray(Str textureName, Str textureSequence)
        {
            var particlesObject = ParticlesObjectClass.build("particle");

            // Euler(-90, 90, 0) turns the system's local +Z axis onto +Y, so particles emitted
            // along the system's forward axis head upward relative to the parent.
            particlesObject.transform.localRotation = Quaternion.Euler(-90, 90, 0);

            particlesObject.setTextureFromMA(textureName, textureSequence, 0, 5, 10);

            var main = particlesObject.ParticleSystem.main;
            // One cycle lasts 0.1 seconds, and loop is false. At 100 particles per second this
            // emits about 0.1 × 100 = 10 particles, which also fits the cap of 10 set below.
            main.duration = 0.1f;
            main.gravityModifier = 0.4f;
            main.loop = false;
            main.startLifetime = 1.1f;
            main.startSize = 0.1f;
            main.startSpeed = 2f;
            // maxParticles caps the number of live particles at 10, so the burst can never grow
            // beyond that, even if emission timing produces more.
            main.maxParticles = 10;
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            main.stopAction = ParticleSystemStopAction.Callback;

            var emission = particlesObject.ParticleSystem.emission;
            // Assigning a float sets a constant rate of 100 per second. The emission module is not
            // switched on here, so this relies on it already being enabled on the built object.
            emission.rateOverTime = 100f;

            var shape = particlesObject.ParticleSystem.shape;
            // The tiny radius makes the emitter act almost like a single point, so every particle
            // starts from about the same spot.
            shape.radius = 0.0001f;

            var sizeOverLifetime = particlesObject.ParticleSystem.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            // MinMaxCurve(0.5f, 1f) is a TwoConstants curve. Each particle gets a random size
            // factor between 0.5 and 1, applied on top of the start size of 0.1.
            sizeOverLifetime.size = new MinMaxCurve(0.5f, 1f);

            var colorOverLifetime = particlesObject.ParticleSystem.colorOverLifetime;
            colorOverLifetime.enabled = true;
            Gradient gradient = new Gradient();
            // There is one white colour key, and the alpha keys sit at 1, 1 and 0 at times 0, 0.5
            // and 1. So particles stay fully opaque for the first half of their life, then fade
            // linearly to transparent. At three quarters of their life the alpha is 0.5.
            gradient.SetKeys(new GradientColorKey[] { new GradientColorKey(Color.white, 0f) }, new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 0.5f), new GradientAlphaKey(0f, 1f) });
            colorOverLifetime.color = gradient;

            return particlesObject;
        }






        /// <summary>
        /// Makes a looping trail of stationary particles that fade in and out. It emits by time and
        /// by distance moved, so a moving parent leaves particles behind. Like upwardSpray,
        /// everything is set in code.
        /// </summary>
        public static ParticlesObject tail(Str textureName, Str textureSequence)
        {
            var particlesObject = ParticlesObjectClass.build("particle");

            // Euler(-90, 0, 0) tilts the system so its local +Z points along the parent's +Y. The
            // circle shape below then lies in the parent's horizontal plane.
            particlesObject.transform.localRotation = Quaternion.Euler(-90, 0, 0);

            particlesObject.setTextureFromMA(textureName, textureSequence, 0, 5, 10);

            var main = particlesObject.ParticleSystem.main;
            main.duration = 0.1f;
            // Looping with a 0.1 second duration, the system keeps emitting until it is stopped.
            // With startSpeed 0, particles stay where they spawn.
            main.loop = true;
            main.startDelay = 0;
            main.startLifetime = 0.5f;
            main.startSpeed = 0f;
            main.startSize = 0.4f;
            main.gravityModifier = 0f;
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            // Each particle lives 0.5 seconds, so 25 per second from time alone keeps about 12 or
            // 13 alive at once. The cap of 1000 only matters when fast movement adds many
            // particles through rateOverDistance.
            main.maxParticles = 1000;
            main.stopAction = ParticleSystemStopAction.None;
            var emission = particlesObject.ParticleSystem.emission;
            // rateOverDistance adds 5 particles per unit the emitter moves. For example, moving 4
            // units in a frame adds about 20 particles on top of the time-based rate.
            emission.rateOverTime = 25f;
            emission.rateOverDistance = 5f;

            var shape = particlesObject.ParticleSystem.shape;
            // Particles spawn on a circle of radius 0.2. An arcSpread of 1 leaves the arc with no
            // intermediate spawn points.
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = 0.2f;
            shape.arcSpread = 1f;

            var sizeOverLifetime = particlesObject.ParticleSystem.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            // MinMaxCurve(3f, 1f) passes 3 as min and 1 as max. Each particle gets a size factor
            // somewhere between 1 and 3 times the start size of 0.4.
            sizeOverLifetime.size = new MinMaxCurve(3f, 1f);

            var colorOverLifetime = particlesObject.ParticleSystem.colorOverLifetime;
            colorOverLifetime.enabled = true;
            Gradient gradient = new Gradient();
            // The alpha keys are 0, 1 and 0 at times 0, 0.5 and 1. A particle fades in over its
            // first 0.25 seconds and out over its last 0.25 seconds, peaking at the midpoint.
            gradient.SetKeys(new GradientColorKey[] { new GradientColorKey(Color.white, 0f) }, new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.5f), new GradientAlphaKey(0f, 1f) });
            colorOverLifetime.color = gradient;

            return particlesObject;
        }



        /// <summary>
        /// Builds a rain system from the ps_rain definition, then overrides the texture, speed,
        /// size, rotation and emission rate from the arguments before starting playback.
        /// startRotationZ is taken in degrees and intensity is particles per second.
        /// </summary>
        public static ParticlesObject rain(Str textureName, Str textureSequence, float startSizeX, float startSizeY, float startRotationZ, float intensity, float startSpeed)
        {
            var particlesObject = ParticlesObjectClass.build("particle");



            // The rain file is loaded directly with createFromCommonTextFile instead of going
            // through the myParticleSystems cache.
            var jsonSerializer = JsonSerializer.createFromCommonTextFile(Str.create("ParticleSystems/ps_rain"), true);
            unSerialize(particlesObject, jsonSerializer);

            // The texture is set after unSerialize. Nothing in unSerialize touches this texture
            // call, so the order keeps the file's module settings and then adds the requested
            // sprite.
            particlesObject.setTextureFromMA(textureName, textureSequence, 0, 5, 10);

            var main = particlesObject.ParticleSystem.main;
            // These assignments come after unSerialize so they replace the values read from
            // ps_rain. Each float becomes a constant MinMaxCurve.
            main.startSpeed = startSpeed;
            main.startSizeX = startSizeX;
            main.startSizeY = startSizeY;
            // Unity's start rotation is in radians, so the angle is converted from degrees. For
            // example, 90 becomes about 1.571 and 15 becomes about 0.262.
            main.startRotationZ = startRotationZ * Mathf.Deg2Rad;

            var emission = particlesObject.ParticleSystem.emission;
            // intensity replaces the file's emission curve with a constant rate. For example, 200
            // gives 200 drops per second, as long as ps_rain enables the emission module.
            emission.rateOverTime = intensity;

            // Playback starts only after every override is in place, so the first particles
            // already use the requested settings.
            particlesObject.play();
            return particlesObject;
        }






        /// <summary>
        /// Builds a snow system from the ps_snow definition. Like rain, it overrides texture,
        /// speed, size and rotation and then starts playing, but it keeps the file's emission rate
        /// and randomises each flake's size.
        /// </summary>
        public static ParticlesObject snow(Str textureName, Str textureSequence, float startSizeX, float startSizeY, float startRotationZ, float intensity, float startSpeed)
        {
            var particlesObject = ParticlesObjectClass.build("particle");


            // Like rain, snow reads its file directly rather than through the myParticleSystems
            // cache.
            var jsonSerializer = JsonSerializer.createFromCommonTextFile(Str.create("ParticleSystems/ps_snow"), true);
            unSerialize(particlesObject, jsonSerializer);

            particlesObject.setTextureFromMA(textureName, textureSequence, 0, 5, 10);

            var main = particlesObject.ParticleSystem.main;
            main.startSpeed = startSpeed;
            // MinMaxCurve(a, a / 2) is a TwoConstants range, so each flake's size on that axis is
            // random between full and half the given value. For example, 0.2 gives flakes from 0.1
            // to 0.2 wide.
            main.startSizeX = new MinMaxCurve(startSizeX, startSizeX / 2);
            main.startSizeY = new MinMaxCurve(startSizeY, startSizeY / 2);
            // Converted from degrees to radians, as in rain. For example, 45 becomes about 0.785.
            main.startRotationZ = startRotationZ * Mathf.Deg2Rad;

            // No emission override is made here, so the flake rate is whatever ps_snow sets.
            particlesObject.play();
            return particlesObject;
        }





        /// <summary>
        /// Builds a lightning effect from ps_lightning in which only trails are visible. The
        /// particle quads are hidden, and the trails are drawn with a material whose UV rectangle
        /// is taken from the first frame of the given animation sequence.
        /// </summary>
        public static ParticlesObject autoLightning(Str textureName, Str textureSequence)
        {
            var particlesObject = ParticlesObjectClass.build("particle");

            // Loaded directly, not cached. unSerialize sets the renderer and trail modules from
            // the file before the material is replaced below.
            var jsonSerializer = JsonSerializer.createFromCommonTextFile(Str.create("ParticleSystems/ps_lightning"), true);
            unSerialize(particlesObject, jsonSerializer);

            particlesObject.setTextureFromMA(textureName, textureSequence, 0, 5, 1);



            var particleSystemRenderer = particlesObject.ParticleSystem.GetComponent<ParticleSystemRenderer>();
            // With renderMode None, the particles themselves are not drawn. Only their trails
            // render, using the trail material assigned next.
            particleSystemRenderer.renderMode = ParticleSystemRenderMode.None;
            // The material is allocated with one shader and then switched straight to
            // shaderUVParticles, which is the shader the trails render with.
            var trailMaterial = MaterialUtils.allocMaterial("trailMaterial", MaterialUtils.shaderHSBA);
            trailMaterial.shader = MaterialUtils.shaderUVParticles;
            particleSystemRenderer.trailMaterial = trailMaterial;
            // The texture name is used as a key into the animator registry. From there it yields
            // the atlas path and the named sequence's frame list.
            var frameData = AnimatorRegistry.getJson(textureName);

            var atlasPath = frameData.getStr("atlas");
            var atlasTexLoader = GameContext.resourceManager.Load<Texture>(atlasPath);
            // The atlas texture is loaded through the resource manager and bound as the trail
            // material's main texture. The UV values below choose a region within it.
            trailMaterial.SetTexture(MaterialUtils._MainTex, atlasTexLoader.Asset());

            // Only frame 0 of the sequence is used, so the trails show one still image, not an
            // animation.
            var json = AnimatorRegistry.getSequenceSerializer(frameData, textureSequence);
            var frame = AnimatorRegistry.readFrame(json.getJsonSerializerArray("frames"), 0);
            // The UV rectangle runs from the frame's origin to origin plus size. For example, a
            // frame at (0.25, 0.5) with size (0.25, 0.25) gives X from 0.25 to 0.5 and Y from 0.5
            // to 0.75.
            trailMaterial.SetFloat(MaterialUtils._UVX0, frame.myUV.x);
            trailMaterial.SetFloat(MaterialUtils._UVY0, frame.myUV.y);
            trailMaterial.SetFloat(MaterialUtils._UVX1, frame.myUV.x + frame.myUVSize.x);
            trailMaterial.SetFloat(MaterialUtils._UVY1, frame.myUV.y + frame.myUVSize.y);
            trailMaterial.SetInt(MaterialUtils._MyDstMode, 1);
            trailMaterial.SetVector(MaterialUtils._HSLAAdjust, new Vector4(0, 0, 100f, 1f));


            return particlesObject;
        }




        /// <summary>
        /// Makes a short, non-looping puff of about fifteen tiny particles that sink slowly and
        /// grow. The texture comes from the boot manager's particle texture, so the caller does not
        /// choose a sprite.
        /// </summary>
        public static ParticlesObject trailParticleSystem()
        {
            var particlesObject = ParticlesObjectClass.build("particle");

            // This uses the same rotation as upwardSpray, so emission along the system's forward
            // axis points up relative to the parent.
            particlesObject.transform.localRotation = Quaternion.Euler(-90, 90, 0);

            // The sprite is the boot manager's particleTexture, with the str_idle0 sequence.
            particlesObject.setTextureFromMA(GameContext.GetBootManager().particleTexture, SystemStrings.str_idle0, 0, 5, 10);

            var main = particlesObject.ParticleSystem.main;
            // One 0.3 second cycle at 50 particles per second emits about 0.3 × 50 = 15 particles,
            // well under the cap of 1000.
            main.duration = 0.3f;
            main.gravityModifier = 0.2f;
            main.loop = false;
            main.startLifetime = 1.1f;
            main.startSize = 0.1f;
            main.startSpeed = 1f;
            main.maxParticles = 1000;
            main.simulationSpace = ParticleSystemSimulationSpace.Local;

            var emission = particlesObject.ParticleSystem.emission;
            // A constant rate of 50 per second. As in upwardSpray, emission is not switched on
            // here, so the built object's default state decides whether it is active.
            emission.rateOverTime = 50f;

            var shape = particlesObject.ParticleSystem.shape;
            shape.radius = 0.0001f;

            var sizeOverLifetime = particlesObject.ParticleSystem.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            // Each particle gets a random size factor between 0.5 and 1, applied to the 0.1 start
            // size. No colour-over-lifetime fade is set here.
            sizeOverLifetime.size = new MinMaxCurve(0.5f, 1f);

            return particlesObject;
        }
    }
}
