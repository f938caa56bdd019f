// Stand-in for Spine's Spine.SkeletonData (the Spine runtime can't be had here): the skeleton that
// a SkeletonDataAsset stands for; nothing is read from the JSON, so it holds no bones or animations.
namespace Spine
{
    public class SkeletonData
    {
        internal SkeletonData()
        {
        }
    }
}
