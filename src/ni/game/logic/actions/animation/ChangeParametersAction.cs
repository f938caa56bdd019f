/*
 * Changes an entity's visual parameters — sequence FPS, scale, rotation angle, position offset,
 * and the HSBA and RGBT colour values on its mesh animator — either at once or tweened over a
 * duration. loadFromJson records in an is...Changed flag whether each parameter's key was present,
 * and process touches only flagged parameters. saveToJson writes back only those keys, converting
 * colour values from the animator's units back to editor units. With a non-zero duration, process
 * builds one Tween whose per-tick callback recomputes every flagged parameter from start values
 * captured beforehand. It also hooks the animator's destruction to stop that tween, and calls
 * complete when the tween ends, or at once when forceComplete is set.
 */
using App;
using App.Processing;
using Components;
using ni.game.based;
using ni.utils;
using ni.utils.color;
using UnityEngine;
using ni.events;
using ni.utils.str;
using ni.serialization;
using ni.game.logic.features;
using Event = ni.events.AbstractEvent;

using ni.tween;
using ni.tween.ease;
using ni.animation.mesh;
using Entity = Core.Entity;

namespace ni.game.logic.actions.animation
{
    public class ChangeParametersAction : ActionBase
    {
        /// <summary>
        /// Target frames per second for the current sequence.
        /// </summary>
        private int myFPS;
        private float myScaleX;
        private float myScaleY;
        private float myAngle;
        /// <summary>
        /// Hue, saturation, lightness and alpha are held in the animator's units after conversion
        /// from the editor's integer values.
        /// </summary>
        private float myHue;
        private float mySaturation;
        private float myLightness;
        private float myAlpha;
        /// <summary>
        /// Tint components, applied together as the RGBT vector.
        /// </summary>
        private float myRedTint;
        private float myGreenTint;
        private float myBlueTint;
        private float myAlphaTint;
        /// <summary>
        /// Offsets are added to the current position rather than replacing it.
        /// </summary>
        private float myXOffset;
        private float myYOffset;
        private float myZOffset;
        /// <summary>
        /// Multiplier for both scales, used only when neither scaleX nor scaleY is flagged.
        /// </summary>
        private float myScalePercentage;

        /// <summary>
        /// Each flag is the result of the matching getter in loadFromJson and gates both saving and
        /// applying its parameter; isOffsetChanged and isRGBTChanged each cover a group of keys.
        /// </summary>
        private bool isFPSChanged;
        private bool isScaleXChanged;
        private bool isScaleYChanged;
        private bool isAngleChanged;
        private bool isHueChanged;
        private bool isSaturationChanged;
        private bool isLightnessChanged;
        private bool isAlphaChanged;
        private bool isRGBTChanged;
        private bool isOffsetChanged;
        private bool isScalePercentageChanged;

        /// <summary>
        /// Name of an easing function resolved by getTweenFunction; loads as the exponential
        /// ease-out name when absent.
        /// </summary>
        private string myTween;
        /// <summary>
        /// Tween duration in milliseconds; 0 applies everything at once.
        /// </summary>
        private int myDuration;
        /// <summary>
        /// When true, a target scale takes a negative sign if the current scale on that axis is
        /// negative, preserving a flip.
        /// </summary>
        private bool myKeepFlip;
        /// <summary>
        /// When true, complete is called as soon as the tween starts instead of when it ends.
        /// </summary>
        private bool isForceComplete = false;

        /// <summary>
        /// Passed to the Tween constructor as its last argument.
        /// </summary>
        private bool useGameplayTime = true;

        public override ActionBase createInstance()
        {
            return new ChangeParametersAction();
        }

        protected override void saveToJson(JsonSerializer actionJson)
        {
            base.saveToJson(actionJson);

            // Only flagged keys are written, so reloading the output sets the same flags.
            if (this.isFPSChanged)
            {
                actionJson.add("fps", this.myFPS);
            }

            if (this.isScaleXChanged)
            {
                actionJson.add("scaleX", this.myScaleX);
            }

            if (this.isScaleYChanged)
            {
                actionJson.add("scaleY", this.myScaleY);
            }

            if (this.isAngleChanged)
            {
                actionJson.add("angle", this.myAngle);
            }

            if (this.isOffsetChanged)
            {
                actionJson.add("xOffset", this.myXOffset);
                actionJson.add("yOffset", this.myYOffset);
                actionJson.add("zOffset", this.myZOffset);
            }

            if (this.isScalePercentageChanged)
            {
                actionJson.add("scalePercentage", this.myScalePercentage);
            }

            // Converted back to editor units, the inverse of the conversion done in loadFromJson.
            if (this.isHueChanged)
            {
                actionJson.add("hue", ColorUtil.unityHueToEditorHue(this.myHue));
            }

            if (this.isSaturationChanged)
            {
                actionJson.add("saturation", ColorUtil.unitySaturationToEditorSaturation(this.mySaturation));
            }

            if (this.isLightnessChanged)
            {
                actionJson.add("lightness", ColorUtil.unityLightnessToEditorLightness(this.myLightness));
            }

            if (this.isAlphaChanged)
            {
                actionJson.add("alpha", ColorUtil.unityAlphaToEditorAlpha(this.myAlpha));
            }

            if (this.isRGBTChanged)
            {
                actionJson.add("redTint", this.myRedTint);
                actionJson.add("greenTint", this.myGreenTint);
                actionJson.add("blueTint", this.myBlueTint);
                actionJson.add("alphaTint", this.myAlphaTint);
            }

            // Tween settings are written even when no parameter is flagged.
            actionJson.add("tween", this.myTween);
            actionJson.add("duration", this.myDuration);

            actionJson.add("keepFlip", this.myKeepFlip);
            actionJson.add("forceComplete", this.isForceComplete);
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);

            // The getters return a flag and fill the field through out; where a third argument is
            // given, it is passed as the default.
            this.isFPSChanged = json.getInt("fps", out this.myFPS);
            this.isScaleXChanged = json._getFloat("scaleX", out this.myScaleX, 1f);
            this.isScaleYChanged = json._getFloat("scaleY", out this.myScaleY, 1f);
            this.isAngleChanged = json._getFloat("angle", out this.myAngle);
            // In each grouped flag the getter call stands left of ||, so it still runs and fills
            // its field after an earlier key has set the flag; any one present key turns on the
            // whole group.
            this.isOffsetChanged = json._getFloat("xOffset", out this.myXOffset);
            this.isOffsetChanged = json._getFloat("yOffset", out this.myYOffset) || this.isOffsetChanged;
            this.isOffsetChanged = json._getFloat("zOffset", out this.myZOffset) || this.isOffsetChanged;
            this.isScalePercentageChanged = json._getFloat("scalePercentage", out this.myScalePercentage, 1f);

            int hue;
            this.isHueChanged = json.getInt("hue", out hue);
            // The conversion runs even when the key is absent, using whatever getInt left in hue.
            this.myHue = ColorUtil.editorHueToUnityHue(hue);

            int tempSaturation;
            this.isSaturationChanged = json.getInt("saturation", out tempSaturation);
            this.mySaturation = ColorUtil.editorSaturationToUnitySaturation(tempSaturation);

            int lightness;
            this.isLightnessChanged = json.getInt("lightness", out lightness);
            this.myLightness = ColorUtil.editorLightnessToUnityLightness(lightness);

            int alpha;
            // Alpha defaults to 100 in editor units.
            this.isAlphaChanged = json.getInt("alpha", out alpha, 100);
            this.myAlpha = ColorUtil.editorAlphaToUnityAlpha(alpha);

            this.isRGBTChanged = json._getFloat("redTint", out this.myRedTint, 1f);
            this.isRGBTChanged = json._getFloat("greenTint", out this.myGreenTint, 1f) || this.isRGBTChanged;
            this.isRGBTChanged = json._getFloat("blueTint", out this.myBlueTint, 1f) || this.isRGBTChanged;
            // alphaTint has no explicit default, while the other three tints default to 1.
            this.isRGBTChanged = json._getFloat("alphaTint", out this.myAlphaTint) || this.isRGBTChanged;

            // Names that getTweenFunction does not know fall back to linear easing.
            this.myTween = json.getString("tween", "EaseExponential.easeOut");
            this.myDuration = json.getInt("duration");

            this.myKeepFlip = json.getBool("keepFlip");
            this.isForceComplete = json.getBool("forceComplete");
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red",
                "Process ChangeParametersAction, entity: " + EntityUtils.getEntityNameForLog(entity) +
                ", objName=\"" + this.myObjName.String + "\", feature:" + feature.getName().String);
            base.process(feature, entity, complete);
            // Invalid entity: completes immediately so the action chain goes on.
            if (!EntityUtils.isEntityValid(entity))
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red",
                    "ChangeParametersAction error : entity is null or dead or marked as destroyed, entity : " +
                    EntityUtils.getEntityNameForLog(entity));
                complete();
                return true;
            }

            if (checkAllConditions(entity))
            {
                // Both components are used without null checks below.
                EntityTransform tdc = entity.GetComponent<EntityTransform>(EntityTransform.index);

                MeshAnimatorComponent meshAnimatorComponent =
                    entity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
                MeshAnimator meshAnimator = meshAnimatorComponent.GetMeshAnimator();
                // Starting colour values, kept so that unflagged channels are written back
                // unchanged.
                Vector4 oldHSBA = meshAnimator.HSBA;
                Vector4 newRGBT = new Vector4(this.myRedTint, this.myGreenTint, this.myBlueTint, this.myAlphaTint);

                // Tweened path: all start values and deltas are captured once here, and the
                // closure below reads them on every tick.
                if (this.myDuration != 0)
                {
                    float oldScaleX = tdc.GetScaleX();
                    float oldScaleY = tdc.GetScaleY();
                    // getResultScaleX and getResultScaleY include the keepFlip sign, so the delta
                    // heads toward the signed target; for example, an old scale of -2 with target
                    // 1 and keepFlip gives -1 and a delta of 1.
                    float deltaScaleX = getResultScaleX(tdc) - oldScaleX;
                    float deltaScaleY = getResultScaleY(tdc) - oldScaleY;
                    float deltaAngle = this.myAngle - tdc.GetXYAngle();
                    float deltaFPS = this.myFPS - meshAnimator.getCurrentSequenceFPS();

                    float deltaHue = this.myHue - oldHSBA.x;
                    float deltaSaturation = this.mySaturation - oldHSBA.y;
                    float deltaLightness = this.myLightness - oldHSBA.z;
                    float deltaAlpha = this.myAlpha - oldHSBA.w;

                    float oldX = tdc.GetX();
                    float oldY = tdc.GetY();
                    float oldZ = tdc.GetZ();

                    Vector4 deltaRGBT = newRGBT - meshAnimator.RGBT;

                    // Each formula below gives the starting value at value 1 and the target at
                    // value 0, so the tween runs from 1 down to 0. For example, an angle of 90
                    // from 30 gives deltaAngle 60, and 90 - 60 × 0.5 = 60 halfway.
                    ITween tween = new Tween(this.myDuration / 1000f, 1f, 0f, this.getTweenFunction(this.myTween),
                        delegate(float value)
                        {
                            var percent = value;
                            if (this.isFPSChanged)
                            {
                                // Same shape as the angle formula, with the FPS product truncated
                                // to an int.
                                var newFPS = this.myFPS - (int) (deltaFPS * percent);
                                meshAnimator.setCurrentSequenceFPS(newFPS);
                            }

                            // When only one axis is flagged, the other axis keeps its captured
                            // start value rather than reading the live transform.
                            if (this.isScaleXChanged && this.isScaleYChanged)
                            {
                                var newScaleX = oldScaleX + deltaScaleX * (1f - percent);
                                var newScaleY = oldScaleY + deltaScaleY * (1f - percent);
                                tdc.SetScale(newScaleX, newScaleY);
                            }
                            else if (this.isScaleXChanged)
                            {
                                var newScaleX = oldScaleX + deltaScaleX * (1f - percent);
                                tdc.SetScale(newScaleX, oldScaleY);
                            }
                            else if (this.isScaleYChanged)
                            {
                                var newScaleY = oldScaleY + deltaScaleY * (1f - percent);
                                tdc.SetScale(oldScaleX, newScaleY);
                            }
                            else if (this.isScalePercentageChanged)
                            {
                                // Scale percentage is not interpolated: each tick sets the
                                // captured scale times the full percentage.
                                tdc.SetScale(oldScaleX * this.myScalePercentage, oldScaleY * this.myScalePercentage);
                            }

                            if (this.isAngleChanged)
                            {
                                var newAngle = this.myAngle - deltaAngle * percent;
                                tdc.SetXYAngle(newAngle);
                            }

                            if (this.isOffsetChanged)
                            {
                                // Offsets grow from zero to their full amount on top of the
                                // captured position; for example, xOffset 10 at value 0.25 puts X
                                // 7.5 past its start.
                                tdc.SetPositionXYZ(oldX + this.myXOffset * (1f - percent), oldY + this.myYOffset * (1f - percent),
                                    oldZ + this.myZOffset * (1f - percent));
                            }

                            // The shader is refreshed at most once per tick, and only when a
                            // colour value was written.
                            var somethingChanged = false;
                            if (this.isHueChanged
                                || this.isSaturationChanged
                                || this.isLightnessChanged
                                || this.isAlphaChanged)
                            {
                                var newHue = this.myHue - deltaHue * percent;
                                var newSaturation = this.mySaturation - deltaSaturation * percent;
                                var newLightness = this.myLightness - deltaLightness * percent;
                                var newAlpha = this.myAlpha - deltaAlpha * percent;

                                meshAnimator.HSBA = new Vector4(
                                    this.isHueChanged ? newHue : oldHSBA.x,
                                    this.isSaturationChanged ? newSaturation : oldHSBA.y,
                                    this.isLightnessChanged ? newLightness : oldHSBA.z,
                                    this.isAlphaChanged ? newAlpha : oldHSBA.w);
                                somethingChanged = true;
                            }

                            if (this.isRGBTChanged)
                            {
                                meshAnimator.RGBT = newRGBT - deltaRGBT * percent;

                                somethingChanged = true;
                            }

                            if (somethingChanged)
                            {
                                meshAnimator.updateShader();
                            }
                        }, this.useGameplayTime);

                    // With forceComplete, complete is called right after the tween is added, so
                    // this delegate skips it to avoid a second call.
                    tween.setTweenCompletedDelegate(delegate
                    {
                        if (!this.isForceComplete)
                        {
                            complete();
                        }
                    });

                    // If the animator is destroyed first, an unfinished tween is finalised and
                    // destroyed so its callback stops writing to the animator.
                    meshAnimator.addDestroyHandler(new HookHandler(delegate
                    {
                        if (!tween.isCompleted())
                        {
                            tween.finalise(false);
                            tween.destroy(false);
                        }
                    }));
                    // rewind is called before the tween is added to the TweenEngine.
                    tween.rewind();
                    TweenEngine.addTween(tween);
                    // With forceComplete, completion is reported now; otherwise it is left to the
                    // tween's completion delegate and process falls through to return false.
                    if (isForceComplete)
                    {
                        complete();
                        return true;
                    }
                }
                else
                {
                    // Immediate path: sets the same targets the tween would reach at value 0.
                    if (this.isFPSChanged)
                    {
                        meshAnimator.setCurrentSequenceFPS(this.myFPS);
                    }

                    if (this.isScaleXChanged || this.isScaleYChanged)
                    {
                        // An unflagged axis keeps its current scale, since the matching
                        // getResultScale method returns it unchanged.
                        tdc.SetScale(getResultScaleX(tdc), getResultScaleY(tdc));
                    }
                    else if (this.isScalePercentageChanged)
                    {
                        // The percentage multiplies the current scale, so repeated runs compound;
                        // for example, 0.5 applied twice gives a quarter.
                        tdc.SetScale(tdc.GetScaleX() * this.myScalePercentage, tdc.GetScaleY() * this.myScalePercentage);
                    }

                    if (this.isAngleChanged)
                    {
                        tdc.SetXYAngle(this.myAngle);
                    }

                    if (this.isOffsetChanged)
                    {
                        // Offsets are relative and are added to the current position.
                        tdc.SetPositionXYZ(tdc.GetX() + this.myXOffset, tdc.GetY() + this.myYOffset, tdc.GetZ() + this.myZOffset);
                    }

                    var somethingChanged = false;
                    if (this.isHueChanged
                        || this.isSaturationChanged
                        || this.isLightnessChanged
                        || this.isAlphaChanged)
                    {
                        meshAnimator.HSBA = new Vector4(
                            this.isHueChanged ? this.myHue : oldHSBA.x,
                            this.isSaturationChanged ? this.mySaturation : oldHSBA.y,
                            this.isLightnessChanged ? this.myLightness : oldHSBA.z,
                            this.isAlphaChanged ? this.myAlpha : oldHSBA.w);
                        somethingChanged = true;
                    }

                    if (this.isRGBTChanged)
                    {
                        meshAnimator.RGBT = newRGBT;

                        somethingChanged = true;
                    }

                    if (somethingChanged)
                    {
                        meshAnimator.updateShader();
                    }

                    complete();
                    return true;
                }
            }
            else
            {
                // Conditions failed: nothing changes and complete runs at once.
                complete();
                return true;
            }


            // Reached only from the tweened path without forceComplete.
            return false;
        }


        /// <summary>
        /// Maps nine stored easing names to their delegates; null or any other name gives
        /// EaseLinear.easeNone.
        /// </summary>
        private TweenEaseFunc getTweenFunction(string tweenString)
        {
            if (tweenString != null)
            {
                switch (tweenString)
                {
                    case "EaseExponential.easeIn":
                        return EaseExponential.easeIn;
                    case "EaseExponential.easeOut":
                        return EaseExponential.easeOut;
                    case "EaseExponential.easeInOut":
                        return EaseExponential.easeInOut;
                    case "EaseExponential.easeOutIn":
                        return EaseExponential.easeOutIn;
                    case "EaseQuadratic.easeIn":
                        return EaseQuadratic.easeIn;
                    case "EaseQuadratic.easeOut":
                        return EaseQuadratic.easeOut;
                    case "EaseQuadratic.easeInOut":
                        return EaseQuadratic.easeInOut;
                    case "EaseQuadratic.easeOutIn":
                        return EaseQuadratic.easeOutIn;
                    case "EaseLinear.easeNone":
                        return EaseLinear.easeNone;
                }
            }

            return EaseLinear.easeNone;
        }


        /// <summary>
        /// Target X scale: myScaleX when flagged, negated when keepFlip is on and the current X
        /// scale is negative; otherwise the current X scale.
        /// </summary>
        private float getResultScaleX(EntityTransform tdc)
        {
            if (this.isScaleXChanged)
            {
                if (this.myKeepFlip && tdc.GetScaleX() < 0.0f)
                {
                    return -this.myScaleX;
                }

                return this.myScaleX;
            }

            return tdc.GetScaleX();
        }

        /// <summary>
        /// Same rule as getResultScaleX, applied to the Y axis.
        /// </summary>
        private float getResultScaleY(EntityTransform tdc)
        {
            if (this.isScaleYChanged)
            {
                if (this.myKeepFlip && tdc.GetScaleY() < 0.0f)
                {
                    return -this.myScaleY;
                }

                return this.myScaleY;
            }

            return tdc.GetScaleY();
        }
    }
}
