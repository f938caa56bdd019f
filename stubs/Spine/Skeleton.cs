// Stand-in for Spine's Spine.Skeleton (the Spine runtime can't be had here): the posed instance of
// a SkeletonData; it keeps its data and poses nothing.
namespace Spine
{
    public class Skeleton
    {
        internal readonly SkeletonData myData;

        internal Skeleton(SkeletonData data)
        {
            myData = data;
        }

        /// <summary>Puts every slot back to its setup pose; this stand-in has no slots, so nothing changes.</summary>
        public void SetSlotsToSetupPose()
        {
        }
    }
}
