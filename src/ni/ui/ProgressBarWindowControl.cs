/*
 * Draws a three-part horizontal progress bar and keeps pools of reusable bar controls keyed by
 * resource name. The left and right end pieces keep their own width. The middle piece is stretched
 * along x to the fill fraction, and the right end is moved to follow it. When an instance is
 * created it measures its child meshes once, and every later resize works from those cached edges
 * and widths. The static side builds controls from window files and parents idle ones under one
 * holder object, which is created inactive. It pools them on a stack per resource name:
 * getFromPool hands one out and pushToPool resets it and takes it back.
 */
using App;
using Collections;
using Components;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.serialization;
using ni.tween;
using ni.utils;
using ni.utils.str;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ni.ui
{
    public class ProgressBarWindowControl : UIWindowBase
    {
        /// <summary>
        /// Shared counter that gives each new instance a zIndex; it counts 1 to 50 and then wraps
        /// to 0, so the 51st instance created gets 0.
        /// </summary>
        private static int z_index = 0;
        public float zIndex;

        public static readonly float PROGRESSBAR_Z = -35 * (100f / ConfigConstants.LayersNumber());

        /// <summary>
        /// One stack per resource name; getPool creates a missing stack on first use.
        /// </summary>
        private static readonly HashMap<Str, Stack<ProgressBarWindowControl>> myProgressBarControlPools = new HashMap<Str, Stack<ProgressBarWindowControl>>(true, "");
        /// <summary>
        /// Initialized by calling the lazy getter, which fills _progressBarControlsHolder below;
        /// that field has no initializer of its own, so the value set here is not overwritten
        /// afterwards.
        /// </summary>
        private static readonly BaseObject ProgressBarControlsHolder = getOrCreateProgressBarControlsHolder();
        private static BaseObject _progressBarControlsHolder;

        private MeshAnimator myProgressbarBack;
        private MeshAnimator myProgressbarLeftEnd;
        /// <summary>
        /// Local x of the left end's right edge, where the middle piece starts.
        /// </summary>
        private float myProgressbarLeftEndRightPointX;

        private MeshAnimator myProgressbarMiddle;
        private Vector3 myProgressbarMiddleLocalPosition;
        /// <summary>
        /// Scale x at which the middle piece exactly fills the gap between the two end pieces.
        /// </summary>
        private float myProgressbarMiddleMaxScale;
        private float myMaxWidthMiddle;
        private float myOriginalWidthMiddle;

        private MeshAnimator myProgressbarRightEnd;
        private Vector3 myProgressbarRightEndLocalPosition;
        private float myProgressbarRightEndLeftPointX;

        private Str myResourceName = null;

        private float myMinValue;
        private float myMaxValue;
        private float myCurrentValue;

        public Str resourceName
        {
            get
            {
                return myResourceName;
            }
            set
            {
                myResourceName = value;
            }
        }

        public override void onObjectCreated()
        {
            // Bumps the shared counter before base setup so this instance gets its own slot in the
            // 0 to 50 cycle.
            z_index++;
            if (z_index > 50)
                z_index = 0;

            zIndex = z_index;

            base.onObjectCreated();

            myProgressbarBack = findChildByNameAndTypeDeep<MeshAnimator>("ProgressbarBack");
            myProgressbarLeftEnd = findChildByNameAndTypeDeep<MeshAnimator>("ProgressbarPart0");
            // The edge is the piece's local position plus its mesh bound, so it is measured in the
            // bar's own space.
            myProgressbarLeftEndRightPointX = myProgressbarLeftEnd.transform.localPosition.x + myProgressbarLeftEnd.calculateFrameAABB().max.x;

            myProgressbarRightEnd = findChildByNameAndTypeDeep<MeshAnimator>("ProgressbarPart2");
            myProgressbarRightEndLocalPosition = myProgressbarRightEnd.transform.localPosition;
            // Right end's left edge, measured in the same way from its bound minimum.
            myProgressbarRightEndLeftPointX = myProgressbarRightEndLocalPosition.x + myProgressbarRightEnd.calculateFrameAABB().min.x;

            myProgressbarMiddle = findChildByNameAndTypeDeep<MeshAnimator>("ProgressbarPart1");
            myProgressbarMiddleLocalPosition = myProgressbarMiddle.transform.localPosition;
            myOriginalWidthMiddle = myProgressbarMiddle.calculateFrameAABB().size.x;
            // Example: left edge at 10, right edge at 110 and a middle mesh 20 wide give a max
            // width of 100 and a max scale of 5.
            myMaxWidthMiddle = myProgressbarRightEndLeftPointX - myProgressbarLeftEndRightPointX;
            myProgressbarMiddleMaxScale = myMaxWidthMiddle / myOriginalWidthMiddle;

            // Draws the fill for whatever min, max and current values the instance holds at this
            // point.
            resizeBar((myCurrentValue - myMinValue) / (myMaxValue - myMinValue));
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);
            serializer.add("minValue", myMinValue);
            serializer.add("maxValue", myMaxValue);
            serializer.add("currentValue", myCurrentValue);
        }

        protected override void _unSerializeImpl(JsonSerializer serializer)
        {
            myMinValue = serializer.getFloat("minValue", 0);
            myMaxValue = serializer.getFloat("maxValue", 1);
            myCurrentValue = serializer.getFloat("currentValue", 0);

            base._unSerializeImpl(serializer);
        }

        public float getNormalizedCurrentValue()
        {
            // Maps the current value into 0 to 1; for example, with min 0, max 10 and current 4 it
            // returns 0.4.
            return (myCurrentValue - myMinValue) / (myMaxValue - myMinValue);
        }

        public void setValue(float value, bool forceUpdateMesh = false)
        {
            // Out-of-range input is pinned to the limits; with min 0 and max 10, a call with 15
            // stores 10.
            value = Mathf.Clamp(value, myMinValue, myMaxValue);

            // An unchanged value skips the mesh work unless forceUpdateMesh asks for a redraw
            // anyway.
            if (myCurrentValue != value)
            {
                myCurrentValue = value;
            }
            else if (!forceUpdateMesh)
            {
                return;
            }

            resizeBar(getNormalizedCurrentValue());
        }

        private void resizeBar(float value)
        {
            // Takes a 0 to 1 fraction. Only x is rescaled, so the y and z scale stay as they are.
            Vector3 scale = myProgressbarMiddle.transform.localScale;
            scale = scale.setX(myProgressbarMiddleMaxScale * value);
            myProgressbarMiddle.transform.localScale = scale;

            float currentWidthMiddle = myOriginalWidthMiddle * scale.x;
            // Places the middle's origin at the center of its span, which lines the piece up when
            // its mesh is centered on its origin. Example: fraction 0.5 with max scale 5 gives
            // scale 2.5 and width 50, so the center goes at 10 plus 25, which is 35.
            myProgressbarMiddle.transform.localPosition = new Vector3(myProgressbarLeftEndRightPointX + (currentWidthMiddle / 2f), myProgressbarMiddleLocalPosition.y, myProgressbarMiddleLocalPosition.z);
            // Puts the right end's left edge where the fill ends; with the same numbers that is at
            // 60, so the position is 60 minus the piece's bound minimum.
            myProgressbarRightEnd.transform.localPosition = new Vector3(myProgressbarLeftEndRightPointX + currentWidthMiddle - myProgressbarRightEnd.calculateFrameAABB().min.x, myProgressbarRightEndLocalPosition.y, myProgressbarRightEndLocalPosition.z);
        }

        public override float getAlpha()
        {
            // Alpha is read from the back piece alone; setAlpha keeps all four pieces equal to it.
            return myProgressbarBack.HSBA.w;
        }

        public override void setAlpha(float i)
        {
            myProgressbarBack.setAlpha(i);
            myProgressbarLeftEnd.setAlpha(i);
            myProgressbarMiddle.setAlpha(i);
            myProgressbarRightEnd.setAlpha(i);

            // The shaders are refreshed only after all four alphas are set, so the new value
            // becomes visible.
            myProgressbarBack.updateShader();
            myProgressbarLeftEnd.updateShader();
            myProgressbarMiddle.updateShader();
            myProgressbarRightEnd.updateShader();
        }

        private static ProgressBarWindowControl createProgressBarControl(Str resourceName)
        {
            // Builds the control, loads its layout from Data/Windows under the same name, and
            // records the name so pushToPool can find the matching stack.
            ProgressBarWindowControl progressBarControl = GameContext.windowManager.createAsControl<ProgressBarWindowControl>(resourceName.String);
            progressBarControl.loadFromFile(Str.create("Data/Windows/" + resourceName.String));
            progressBarControl.resourceName = resourceName;
            // New controls start under the hidden holder, not in a visible window.
            getOrCreateProgressBarControlsHolder().addChild(progressBarControl, Vector3.zero, false);
            return progressBarControl;
        }

        /// <summary>
        /// Lazily builds the holder the first time it is needed. It is made inactive and parked
        /// with the window manager, so pooled controls under it stay hidden.
        /// </summary>
        private static BaseObject getOrCreateProgressBarControlsHolder()
        {
            if (_progressBarControlsHolder == null)
            {
                _progressBarControlsHolder = BaseObjectClass.build("ProgressBarControlsHolder", true);
                _progressBarControlsHolder.setActive(false);
                WindowManager.park(_progressBarControlsHolder);
            }
            return _progressBarControlsHolder;
        }

        public static void setProgressBarControlsHolderPosition(float x, float y)
        {
            BaseObject progressBarControlsHolder = getOrCreateProgressBarControlsHolder();
            var pos = progressBarControlsHolder.transform.localPosition;
            // Moves only x and y; the holder keeps its z.
            progressBarControlsHolder.transform.localPosition = new Vector3(x, y, pos.z);
        }

        public static void growPool(int size, Str resourceName)
        {
            Stack<ProgressBarWindowControl> pool = getPool(resourceName);
            // Tops the pool up to size; if the pool already holds that many or more, nothing is
            // created.
            for (int i = pool.Count; i < size; i++)
            {
                ProgressBarWindowControl progressBarControl = createProgressBarControl(resourceName);
                progressBarControl.setActive(false);
                pool.Push(progressBarControl);
            }
        }

        public static ProgressBarWindowControl getFromPool(Str resourceName)
        {
            Stack<ProgressBarWindowControl> pool = getPool(resourceName);

            // An empty pool is not an error: a fresh control is built and returned, and it was
            // never in the pool.
            if (pool.Count == 0)
            {
                return createProgressBarControl(resourceName);
            }

            return pool.Pop();
        }

        public static void pushToPool(ProgressBarWindowControl progressBarWindowControl)
        {
            // Kills running tweens first so none can change alpha, value or scale after the reset
            // below.
            EntityUtils.destroyAllTweensFromTweenComponent(progressBarWindowControl.getEntity());
            progressBarWindowControl.setAlpha(1f);
            // Forced so the mesh is redrawn at zero even when the stored value is already 0.
            progressBarWindowControl.setValue(0, true);

            // Parenting the control back under the inactive holder takes it out of whatever window
            // used it.
            ProgressBarControlsHolder.addChild(progressBarWindowControl, Vector3.zero, false);

            EntityTransform data = progressBarWindowControl.TransformDataComponent;
            // Undoes any scaling applied while the control was in use; ApplyChanges commits it.
            data.SetScale(1, 1);
            data.ApplyChanges();

            // The control goes back to the stack for its own resource name, so it must keep the
            // name it was created with.
            getPool(progressBarWindowControl.resourceName).Push(progressBarWindowControl);
        }

        private static Stack<ProgressBarWindowControl> getPool(Str resourceName)
        {
            // A missing key is taken to read as null here, which triggers creation of the stack.
            Stack<ProgressBarWindowControl> pool = myProgressBarControlPools[resourceName];
            if (pool == null)
            {
                pool = new Stack<ProgressBarWindowControl>();
                myProgressBarControlPools.Put(resourceName, pool);
            }
            return pool;
        }
    }
}
