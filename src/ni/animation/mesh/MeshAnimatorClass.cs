/*
 * Builds a mesh animator by name from the registry and then runs its creation step. When the
 * lookup returns null, an error animator takes its place, and the name is logged at debug level if
 * a logger is available.
 */
using ni;
using ni.utils;
using ni.utils.str;
using UnityEngine;


namespace ni.animation.mesh
{
    public abstract class MeshAnimatorClass : MeshAnimator
    {
        public static MeshAnimator build( Str animatorName, bool gameplayTime = false )
        {
            var animator = AnimatorRegistry.createFromJson<MeshAnimator>(animatorName, gameplayTime);
            // The fallback path also reaches construct, so callers always receive an initialised
            // animator.
            if ( animator == null )
            {
                animator = createErrorAnimator<MeshAnimator>(animatorName, null) ;
                var l = App.GameContext.GetLogger( App.LogLevel.debug );
                if(l != null)
                    l.Log( "Не найден объект=" + animatorName );
            }
            construct( animator );
            return animator;
        }

        public static void construct( MeshAnimator meshAnimator )
        {
            // building atlast of variants is not used, in mesh animator, as it is  in legacy animation
            meshAnimator.onObjectCreated();
        }
    }
}
