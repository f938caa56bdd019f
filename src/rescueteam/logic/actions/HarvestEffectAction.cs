/*
 * Flies a harvested resource entity up and then along an arc to the matching resource icon in the
 * level's main UI window. process finds the target icon from the entity's role, fades the entity's
 * shadow, and starts a fly-up tween. When the fly-up completes, an arc motion tween and a scale
 * tween start. process returns false and calls complete only when the arc motion ends. If the
 * entity is missing or dead, or the icon is not found, it completes at once and returns true.
 */
using App;
using App.Processing;
using Components;
using Core;
using ni.game.based;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.animation.mesh;
using ni.serialization;
using ni.tween;
using ni.tween.ease;
using ni.utils;
using ni.utils.str;
using UnityEngine;
using Entity = Core.Entity;


namespace rescueteam.logic.actions
{
    public class HarvestEffectAction : ActionBase
    {
        private static readonly Str str_motionTween = Str.create("motionTween");
        private static readonly Str str_flyUpTween = Str.create("flyUpTween");
        private static readonly Str str_scaleTween = Str.create("scaleTween");
        private static readonly Str str_alphaTween = Str.create("alphaTween");
        private static readonly Str str_shopIcon = Str.create("ShopRes");


        public override ActionBase createInstance ()
        {
            return new HarvestEffectAction();
        }

        protected override bool process (FeatureBase feature, Entity entity, ActionHandler complete)
        {
            base.process(feature, entity, complete);
            if ( entity == null || !entity.isAlive() )
            {
                GameContext.GetLogger(LogLevel.error)?.Log("red", "HarvestEffectAction action called for entity == null");

                complete();
                return true;
            }

            // icons
            Str iconResourceName = getResourceName(EntityUtils.getRole(entity));
            // The icon is looked up deep in the main UI window by the resource name followed by
            // "Icon". For example, a role containing "food" searches for
            // RescueTeamStrings.str_food plus "Icon".
            var finishIcon = GameContext.GetBootManager().getLevelMainUIWindow().findChildByNameAndTypeDeep<MeshAnimator>(iconResourceName + "Icon");

            if (finishIcon == null)
            {
                complete();
                return true;
            }

            EntityTransform appearanceComponent = entity.GetComponent<EntityTransform>( EntityTransform.index );
            Transform objectTransform = appearanceComponent.GetBaseObject().transform;
            // From here the tweens move objectTransform directly, and the entity transform's auto
            // update stays off. This action does not turn it back on.
            appearanceComponent.SetAutoUpdate(false);

            MeshAnimatorComponent meshComponent = entity.GetComponent<MeshAnimatorComponent>( MeshAnimatorComponent.index );
            var buildingAnimator = meshComponent.GetMeshAnimator().getBaseAnimator();
            var shadow = meshComponent.GetMeshAnimator().getShadow();

            // If the mesh animator has no base animator, the mesh animator's own frame is used for
            // the pivot correction.
            if(buildingAnimator == null)
                buildingAnimator = meshComponent.GetMeshAnimator();

            // The target is the icon's world position shifted by the pivot difference of the two
            // current frames, with z lowered by 100. The arc motion below lowers z by another 100.
            var finishPosition = finishIcon.transform.position + getDeltaCorrector(buildingAnimator , finishIcon);
            finishPosition.z -= 100;

            // Fly up
            if (shadow != null)
            {
                Entity shadowEntity = shadow.getEntity();

                // The shadow first shrinks and fades over 0.8 with an exponential ease. When that
                // completes, its alpha fades from its current value to 0 over 0.3.
                ITween scaleAndAlpaEffectTween = TweenEffects.scaleAndAlpaEffect(shadow, 1f, 0.5f, shadow.getAlpha(), 0.2f, true, 0.8f, EaseExponential.easeOut);
                EntityUtils.addTweenToTweenComponent (shadowEntity, str_scaleTween, scaleAndAlpaEffectTween, false);
                TweenEngine.addTween(scaleAndAlpaEffectTween);

                scaleAndAlpaEffectTween.setTweenCompletedDelegate
                    (
                     () =>
                     {
                         ITween hideShadow = TweenEffects.alphaEffect(shadow, true, shadow.getAlpha(), 0, 0.3f);
                         EntityUtils.addTweenToTweenComponent (shadowEntity, str_alphaTween, hideShadow, false);
                         TweenEngine.addTween(hideShadow);
                     }
                    );
            }

            // The fly-up is given the target's z, so the entity already sits at that depth before
            // the arc starts.
            Tween backTween = TweenEffects.flyUpEffectForResource(objectTransform, shadow, finishPosition.z);

            EntityUtils.addTweenToTweenComponent (entity, str_flyUpTween, backTween, false);

            TweenEngine.addTween(backTween);

            backTween.setTweenCompletedDelegate
                (
                 () =>
                 {
                     // Motion
                     ITween moveEffectTween = TweenEffects.arcMotionEffect
                         (
                          objectTransform,
                          new Vector3(finishPosition.x, finishPosition.y, finishPosition.z - 100),
                          true,
                          1
                         );

                     // This is the only place where the action's complete handler is called on the
                     // normal path.
                     moveEffectTween.setTweenCompletedDelegate
                         (
                          () => { complete(); }
                         );

                     EntityUtils.addTweenToTweenComponent (entity, str_motionTween, moveEffectTween, false);


                     TweenEngine.addTween(moveEffectTween);


                     // Scale
                     ITween scaleTween = TweenEffects.scaleEffect
                         (
                          objectTransform,
                          objectTransform.localScale.x,
                          finishIcon.transform.localScale.x,
                          true,
                          0.5f,
                          EaseLinear.easeNone
                         );

                     EntityUtils.addTweenToTweenComponent (entity, str_scaleTween, scaleTween, false);

                     TweenEngine.addTween(scaleTween);
                 }
                );


            return false;
        }

        /// <summary>
        /// For each animator, this takes the offset from the current frame's pivot to the frame's
        /// centre, then returns the finish offset minus the base offset. Example: a base frame of
        /// size (100, 60) with pivot (50, 0) gives (0, 30), and an icon frame of size (40, 40) with
        /// pivot (20, 20) gives (0, 0), so the correction is (0, -30).
        /// </summary>
        private static Vector3 getDeltaCorrector (MeshAnimator baseAnimator, MeshAnimator finishIcon)
        {
            Frame baseFrame = baseAnimator.getCurrentFrame();
            Frame finishFrame = finishIcon.getCurrentFrame();

            var baseDeltaCorrector = (baseFrame.mySize / 2) - baseFrame.myPivot;
            var finishDeltaCorrector = (finishFrame.mySize / 2) - finishFrame.myPivot;

            return finishDeltaCorrector - baseDeltaCorrector;
        }

        /// <summary>
        /// The shop resource role maps to the shop icon name. Other roles are matched by substring,
        /// case-sensitively, with "gold" checked first, so a role containing both "gold" and "food"
        /// maps to gold. Any role matching neither also falls back to gold.
        /// </summary>
        private Str getResourceName (Str role)
        {
            if (role == SystemStrings.str_shopResource)
                return str_shopIcon;

            if (role.String.Contains("gold"))
                return RescueTeamStrings.str_gold;

            if (role.String.Contains("food"))
                return RescueTeamStrings.str_food;

            return RescueTeamStrings.str_gold;
        }
    }
}
