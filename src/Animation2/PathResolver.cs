/*
 * Serializable holder for a MeshAnimator set by SetAnimator and returned by GetAnimator, which
 * yields null until it is set; apply does nothing.
 */
using System;
using ni.animation.mesh;

namespace Animation2
{
    [Serializable]
    public class PathResolver
    {
        #region Private Fields

        private MeshAnimator myObject;
        #endregion

        #region Public Methods

        public void SetAnimator(MeshAnimator animator)
        {
            myObject = animator;
        }

        public MeshAnimator GetAnimator()
        {
            return myObject;
        }

        public void apply() {}
        #endregion
    }
}
