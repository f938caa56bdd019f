/*
 * Base class for indicators drawn above an entity. Each indicator is a mesh animation placed
 * inside a container part of the parent's animator; the part's key is the dot name plus a moving
 * or immobile suffix. Subclasses create myIndicatorMA and then call initialize, which finds or
 * builds the container, adds the animation, cancels out the container's scale and rotation, and
 * spreads all siblings evenly along X. A newly built moving container also gets an endless
 * up-and-down tween. remove takes the animation out, destroys it and re-spreads the remaining
 * siblings.
 */
using Components;
using Core;
using Spots;
using ni.animation.mesh;
using ni.tween;
using ni.tween.ease;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;
using Dot = ni.game.spots.Dot;
using ni.events;
using ni.game.based;
using Entity = Core.Entity;

namespace ni.game.logic.Indicators
{
    public class Indicator
    {
        protected Entity myParentEntity;
        /// <summary>
        /// Animator of the parent entity. Containers are stored as its parts, so all indicators on
        /// the same dot and with the same mobility share one container.
        /// </summary>
        protected MeshAnimator myParentMA;
        protected Str myDotName;
        public MeshAnimator myIndicatorMA;

        /// <summary>
        /// These are suffixes for container keys. A dot named top gives topmoving or topimmobile,
        /// so moving and immobile indicators never share a container.
        /// </summary>
        static public readonly Str str_moving = Str.create("moving");
        static public readonly Str str_immobile = Str.create("immobile");
        const float indicatorStep = 0.4f;
        const int indicatorLayer = 25;

        /// <summary>
        /// Chooses the container key and whether a new container bobs. It must stay the same
        /// between initialize and remove so that both find the same container.
        /// </summary>
        public virtual bool IsMoving { get; }

        public Indicator(Entity parent, Str dotName)
        {
            myParentEntity = parent;
            myParentMA = parent.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            myDotName = dotName;
        }

        /// <summary>
        /// Requires myIndicatorMA to be set first. The animation is added at the container's
        /// origin, and sortContainer then overwrites its X.
        /// </summary>
        protected virtual void initialize()
        {
            var container = getIndicatorContainer();
            container.addChild(myIndicatorMA, Vector3.zero, false);
            myIndicatorMA.TransformDataComponent.SetAutoUpdate(true);
            performAngleAndScaleProcessing(myIndicatorMA, container.TransformDataComponent);
            sortContainer(container);
        }

        /// <summary>
        /// Returns the existing part for the key. Only when the part is missing does it build,
        /// place and possibly animate a new one, so the first indicator on a dot fixes the
        /// container's position.
        /// </summary>
        private BaseObject getIndicatorContainer()
        {
            Str indicatorContainerKey;
            if(IsMoving)
            {
                indicatorContainerKey = Str.create(myDotName.String + str_moving.String);
            }
            else
            {
                indicatorContainerKey = Str.create(myDotName.String + str_immobile.String);
            }
            var indicatorContainer = myParentMA.getPart(indicatorContainerKey);
            if(indicatorContainer == null)
            {
                indicatorContainer = ni.ui.NIContainerClass.build(indicatorContainerKey.String, 0f, 0f);
                var resultPosition = getIndicatorPosition(myParentEntity, myDotName);
                myParentMA.addPart(indicatorContainerKey, indicatorContainer, resultPosition, PartTypeEnum.indicator, ignoreParentSequenceAndCameraChanges: true);
                if (IsMoving)
                {
                    setupMovingTween(myParentEntity, indicatorContainer, resultPosition, indicatorContainerKey);
                }
                var indicatorContainerScale = indicatorContainer.TransformDataComponent;
                // The container copies only the sign of the parent's X scale: a positive scale
                // gives 1, and zero or negative gives -1.
                indicatorContainerScale.SetScaleX((myParentMA.TransformDataComponent.GetScaleX() > 0) ? 1 : -1);
                indicatorContainerScale.SetAutoUpdate(true);
                indicatorContainerScale.ApplyChanges();
            }
            return indicatorContainer;
        }

        /// <summary>
        /// Spreads children evenly around 0. With n children, child i gets x = (i - (n - 1) / 2) *
        /// 0.4, so three children sit at -0.4, 0 and 0.4, and two sit at -0.2 and 0.2. Only X
        /// changes, and an empty container is left alone.
        /// </summary>
        private void sortContainer(BaseObject indicatorContainer)
        {
            var allItems = indicatorContainer.getChildren();
            if (allItems.GetCount() > 0)
            {
                float center = (allItems.GetCount() - 1) / 2.0f;
                for (int i = 0; i < allItems.GetCount(); i++)
                {
                    var x = (i - center) * indicatorStep;
                    BaseObject item = allItems.GetItem(i);
                    item.TransformDataComponent.SetX(x);
                }
            }
        }

        /// <summary>
        /// Returns the container's offset relative to the parent. X and Y come from the named dot;
        /// if the dot is absent, X is 0 and Y is the absolute top of the parent's frame bounds. Z
        /// is what CalculateZ gives for layer 25 at the resulting world height, minus the parent's
        /// local Z.
        /// </summary>
        static private Vector3 getIndicatorPosition(Entity parentEntity, Str indicatorDotName)
        {
            Vector3 resultPosition = Vector3.zero;
            var parentTdc = parentEntity.get<EntityTransform>(EntityTransform.index);
            var parentTransform = parentTdc.GetBaseObject().transform;
            Dot dot = DotsComponent.FindDot(parentEntity, indicatorDotName);
            if (dot != null)
            {
                float dz = EntityTransform.CalculateZ(indicatorLayer, parentTransform.position.y + dot.myPosition.y) - parentTransform.localPosition.z;
                resultPosition = new Vector3(dot.myPosition.x, dot.myPosition.y, dz);
            }
            else
            {
                var bounds = parentTdc.GetBaseObject().calculateFrameAABB();
                float dx = 0.0f;
                float dy = Mathf.Abs(bounds.max.y);
                float dz = EntityTransform.CalculateZ(indicatorLayer, parentTransform.position.y + dy) - parentTransform.localPosition.z;
                resultPosition = new Vector3(dx, dy, dz);
            }
            return resultPosition;
        }

        /// <summary>
        /// Goes through the virtual overload, so any subclass override of remove(bool) also runs.
        /// </summary>
        public virtual void remove()
        {
            remove(true);
        }

        /// <summary>
        /// Looks up the container with the same key that initialize used. The animation is
        /// destroyed only if it is still alive. Passing false skips re-spreading, which leaves the
        /// remaining siblings at their old X.
        /// </summary>
        public virtual void remove(bool withSortContainer)
        {
            BaseObject indicatorContainer = getIndicatorContainer();
            indicatorContainer.removeChild(myIndicatorMA);
            if (myIndicatorMA.isAlive())
            {
                myIndicatorMA.destroy();
            }

            if (withSortContainer)
            {
                sortContainer(indicatorContainer);
            }
        }

        /// <summary>
        /// Does nothing here. Subclasses refresh their look by overriding it.
        /// </summary>
        public virtual void update()
        { }

        /// <summary>
        /// Gives the indicator the inverse of the container's scale, always with a positive sign: a
        /// scale of 2 gives 0.5, and a scale of -1 gives 1. The angle is the container's angle
        /// negated when both scales share a sign. It is kept as is when exactly one scale is
        /// negative, because a single mirror reverses the turning direction.
        /// </summary>
        private static void performAngleAndScaleProcessing(MeshAnimator indicatorMA, EntityTransform parentTdc)
        {
            var indicatorTdc = indicatorMA.TransformDataComponent;
            indicatorTdc.SetConstantScale(true);
            float scaleX = parentTdc.GetScaleX();
            float scaleY = parentTdc.GetScaleY();
            bool isScalingX = scaleX > 0;
            bool isScalingY = scaleY > 0;
            indicatorTdc.SetScale((isScalingX) ? 1.0F / scaleX : -1.0F / scaleX,
                                  (isScalingY) ? 1.0F / scaleY : -1.0F / scaleY );

            if (isScalingX  & isScalingY)
            {
                indicatorTdc.SetXYAngle(-parentTdc.GetXYAngle());
            }
            else if (!isScalingX  & isScalingY)
            {
                indicatorTdc.SetXYAngle(parentTdc.GetXYAngle());
            }
            else if (isScalingX)
            {
                indicatorTdc.SetXYAngle(parentTdc.GetXYAngle());
            }
            else
            {
                indicatorTdc.SetXYAngle(-parentTdc.GetXYAngle());
            }
            indicatorTdc.ApplyChanges();
        }

        /// <summary>
        /// Bobs the container between its resting position and 0.16 above it, in a repeating rise,
        /// pause, fall, pause cycle. The step time is 1.35 scaled by 1 + 0.1 * randomBinomial(). If
        /// randomBinomial returns 0, each move takes 1.35 and each pause 1.485.
        /// </summary>
        static private void setupMovingTween(Entity parentEntity, BaseObject item, Vector3 resultPosition, Str containerKey)
        {
            var parentTd = parentEntity.get<EntityTransform>(EntityTransform.index);
            var parentTransform = parentTd.GetBaseObject().transform;
            var min = (Vector2)resultPosition;
            var max = new Vector2(resultPosition.x, resultPosition.y + 0.16f);
            float movingParameter = 1.35f * (1f + NIMathUtils.randomBinomial() * 0.1f);
            var tween1 = TweenEffects.moveEffectXYForIndicators(item.TransformDataComponent, parentTransform, min, max, true, movingParameter, EaseQuadratic.easeIn);
            var tween2 = TweenEffects.moveEffectXYForIndicators(item.TransformDataComponent, parentTransform, max, min, true, movingParameter, EaseQuadratic.easeIn);
            var tween3 = new TweenDelay(movingParameter * 1.1f);
            var movingTween = new TweenChain(new ITween[] { tween1, tween3, tween2, tween3 }, true).repeatable(true);
            TweenEngine.addTween(movingTween);
            var tweenComponent = parentEntity.get<TweenRegistry>(TweenRegistry.index);
            // When the container is destroyed, this handler drops the registry entry under the
            // container key. If the entity has no TweenRegistry, the tween lives only in
            // TweenEngine.
            item.addDestroyHandler(() => { tweenComponent?.destroyTween(containerKey, false); });
            if (tweenComponent != null)
            {
                tweenComponent.AddTween(containerKey, movingTween);
            }
        }
    }
}
