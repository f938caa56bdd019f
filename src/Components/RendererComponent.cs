/*
 * Links an entity to a BaseObject and saves and loads its render settings as JSON:
 * useAlphaWithCollider, HSBA color, RGB tint, hue changes, blending modes and tiling. Serialize
 * writes a key only when its value differs from the default that unSerialize falls back to, so
 * absent keys round-trip to the same state. HSBA values are converted between Unity and editor
 * units through ColorUtil in both directions. Both methods do nothing beyond the base call when
 * baseObject or its rendererHolder is missing, the same condition IsValid checks.
 */
using System;
using App;
using Core;
using ni.algo.graph;
using ni.serialization;
using ni.utils.math;
using ni.utils.str;
using Spots;

namespace Components
{
    public class RendererComponent : ComponentKey
    {
        public static readonly int index = Animation2.TypeRegistry.getInfo(typeof(RendererComponent)).getIndex();

        /// <summary>
        /// Render target; reading and writing need both it and its rendererHolder to be set.
        /// </summary>
        public ni.game.based.BaseObject baseObject;

        public override void Reset()
        {
            baseObject = null;
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);
            if (baseObject == null || baseObject.rendererHolder == null)
            {
                return;
            }

            // Written only when false, since the read side falls back to true.
            if (!baseObject.rendererHolder.useAlphaWithCollider)
            {
                serializer.add("useAlphaWithCollider", false);
            }

            // Hue, saturation and lightness are written when non-zero, and alpha only when below
            // 1; each is converted to editor units on the way out.
            var hsba = baseObject.HSBA;
            if (hsba.x != 0.0f)
            {
                serializer.add("hue", ni.utils.color.ColorUtil.unityHueToEditorHue(hsba.x));
            }

            if (hsba.y != 0.0f)
            {
                serializer.add("saturation",
                    ni.utils.color.ColorUtil.unitySaturationToEditorSaturation(hsba.y));
            }

            if (hsba.z != 0.0f)
            {
                serializer.add("lightness",
                    ni.utils.color.ColorUtil.unityLightnessToEditorLightness(hsba.z));
            }

            if (hsba.w < 1.0f)
            {
                serializer.add("alpha", ni.utils.color.ColorUtil.unityAlphaToEditorAlpha(hsba.w));
            }

            // Red, green and blue tints are omitted at 1 and the alpha tint at 0, matching the
            // read defaults.
            var rgbt = baseObject.RGBT;
            if (rgbt.x != 1.0f)
            {
                serializer.add("redTint", rgbt.x);
            }

            if (rgbt.y != 1.0f)
            {
                serializer.add("greenTint", rgbt.y);
            }

            if (rgbt.z != 1.0f)
            {
                serializer.add("blueTint", rgbt.z);
            }

            if (rgbt.w != 0.0f)
            {
                serializer.add("alphaTint", rgbt.w);
            }

            // A non-null list is written even when it is empty, and each item serializes itself
            // into its own array entry.
            var hueChanges = baseObject.HueChangeList;
            if (hueChanges != null)
            {
                var array = serializer.addArray("hueChanges");

                for (var index = 0; index < hueChanges.Count; index++)
                {
                    var item = array.addItem();
                    hueChanges[index].serialize(item);
                }
            }

            if (baseObject.isBlending)
            {
                serializer.add("isBlending", true);
            }

            // Fixed defaults for the source and destination modes are omitted; the read side uses
            // the same values, 5 and 1.
            if (baseObject.SrcMode != 5)
            {
                serializer.add("srcMode", baseObject.SrcMode);
            }

            if (baseObject.DstMode != 1)
            {
                serializer.add("dstMode", baseObject.DstMode);
            }

            // Scales are written only inside a tiled setup and only when not 1.
            if (baseObject.rendererHolder.isTiled())
            {
                serializer.add("useTiling", true);

                var scaleX = baseObject.rendererHolder.getTilingScaleX();
                var scaleY = baseObject.rendererHolder.getTilingScaleY();
                if (scaleX != 1.0f)
                {
                    serializer.add("tilingScaleX", scaleX);
                }

                if (scaleY != 1.0f)
                {
                    serializer.add("tilingScaleY", scaleY);
                }
            }
        }

        public override void unSerialize(JsonSerializer serializer)
        {
            base.unSerialize(serializer);
            if (baseObject == null || baseObject.rendererHolder == null)
            {
                return;
            }

            // Every setting is assigned from the data or its default, so values already on the
            // object are overwritten rather than merged.
            baseObject.rendererHolder.useAlphaWithCollider = serializer.getBool("useAlphaWithCollider", true);

            var hueInInt =
                serializer.getInt("hue", 0);
            var saturationInInt =
                serializer.getInt("saturation", 0);
            var lightnessInInt =
                serializer.getInt("lightness", 0);
            // Alpha falls back to 100 in editor units, while the other three fall back to 0 before
            // conversion.
            var alphaInInt =
                serializer.getInt("alpha", 100);

            var hue = ni.utils.color.ColorUtil.editorHueToUnityHue(hueInInt);
            var saturation = ni.utils.color.ColorUtil.editorSaturationToUnitySaturation(saturationInInt);
            var lightness = ni.utils.color.ColorUtil.editorLightnessToUnityLightness(lightnessInInt);
            var alpha = ni.utils.color.ColorUtil.editorAlphaToUnityAlpha(alphaInInt);

            baseObject.HSBA = new UnityEngine.Vector4(hue, saturation, lightness, alpha);

            var redTint = serializer.getFloat("redTint", 1.0f);
            var greenTint = serializer.getFloat("greenTint", 1.0f);
            var blueTint = serializer.getFloat("blueTint", 1.0f);
            var alphaTint = serializer.getFloat("alphaTint", 0.0f);

            baseObject.RGBT = new UnityEngine.Vector4(redTint, greenTint, blueTint, alphaTint);

            var jsonSerializerArray = serializer.getJsonSerializerArray("hueChanges");
            // The list is cleared first, and each saved entry is then added again through
            // addHueChange.
            baseObject.HueChangeList = null;
            if (jsonSerializerArray != null && jsonSerializerArray.size() > 0)
            {
                for (var index = 0; index < jsonSerializerArray.size(); index++)
                {
                    var item = jsonSerializerArray.getItem(index);
                    var hueChange = new ni.animation.HueChange();
                    hueChange.unSerialize(item);
                    baseObject.addHueChange(hueChange);
                }
            }

            baseObject.isBlending = serializer.getBool("isBlending", false);

            baseObject.SrcMode = serializer.getInt("srcMode", 5);
            baseObject.DstMode = serializer.getInt("dstMode", 1);
            // Tiling is applied only when the flag is present and true; otherwise the holder's
            // tiling is left as it was.
            if (serializer.getBool("useTiling"))
            {
                var scaleX = serializer.getFloat("tilingScaleX", 1);
                var scaleY = serializer.getFloat("tilingScaleY", 1);
                baseObject.rendererHolder.tiling(scaleX, scaleY);
            }

            // Runs after every field is set, so the shader picks up the whole loaded state at
            // once.
            baseObject.updateShader();
        }

        /// <summary>
        /// Compares each pair of hue changes with Equals and logs one error with the owner's
        /// blackboard name at the first match; it then stops checking.
        /// </summary>
        private void CheckDuplicateHueChanges()
        {
            var hueChangeList = baseObject.HueChangeList;
            for (var i = 0; i < hueChangeList.Count; i++)
            {
                for (var j = i + 1; j < hueChangeList.Count; j++)
                {
                    if (hueChangeList[i].Equals(hueChangeList[j]))
                    {
                        GameContext.GetLogger(LogLevel.error)?.Log("red",
                            "Duplicate HueChange parameters. Entity name: " +
                            base.GetOwner().getComponent<BlackboardComponent>(BlackboardComponent.index).GetName()?.ToString(),
                            Array.Empty<object>());
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// True only when the component, its baseObject and that object's rendererHolder are all
        /// non-null.
        /// </summary>
        public static bool IsValid(RendererComponent component)
        {
            if (component == null || component.baseObject == null || component.baseObject.rendererHolder == null)
            {
                return false;
            }

            return true;
        }
    }
}
