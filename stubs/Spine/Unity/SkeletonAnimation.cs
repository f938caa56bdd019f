// Stand-in for Spine's Spine.Unity.SkeletonAnimation (the Spine runtime can't be had here): keeps
// its skeleton and animation state, renders nothing.
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonAnimation : MonoBehaviour
    {
        internal SkeletonDataAsset mySkeletonDataAsset;
        private Skeleton mySkeleton;
        private AnimationState myState;

        public Skeleton Skeleton
        {
            get { return mySkeleton; }
        }

        public AnimationState AnimationState
        {
            get { return myState; }
        }

        /// <summary>A new object with a MeshRenderer and a SkeletonAnimation of that data, already initialized.</summary>
        public static SkeletonAnimation NewSkeletonAnimationGameObject(SkeletonDataAsset skeletonDataAsset)
        {
            GameObject go = new GameObject("New Spine GameObject", typeof(MeshRenderer));
            SkeletonAnimation skeletonAnimation = go.AddComponent<SkeletonAnimation>();
            skeletonAnimation.mySkeletonDataAsset = skeletonDataAsset;
            skeletonAnimation.Initialize(false);
            return skeletonAnimation;
        }

        /// <summary>Makes the skeleton and an empty animation state from the data asset; once made, they are kept unless overwrite is set.</summary>
        public void Initialize(bool overwrite)
        {
            if (mySkeleton != null && !overwrite) return;
            mySkeleton = new Skeleton(mySkeletonDataAsset.GetSkeletonData(false));
            myState = new AnimationState();
        }
    }
}
