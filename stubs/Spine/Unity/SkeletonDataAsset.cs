// Stand-in for Spine's Spine.Unity.SkeletonDataAsset (the Spine runtime can't be had here): keeps
// the skeleton JSON, atlas asset and scale it is made from, and hands out one SkeletonData.
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonDataAsset : Object
    {
        internal TextAsset mySkeletonJson;
        internal SpineAtlasAsset myAtlasAsset;
        internal float myScale;
        private SkeletonData mySkeletonData;

        /// <summary>A skeleton data asset made at run time from a skeleton JSON and its atlas; scale turns skeleton units into world units.</summary>
        public static SkeletonDataAsset CreateRuntimeInstance(TextAsset skeletonDataFile, SpineAtlasAsset atlasAsset, bool initialize, float scale = 0.01f)
        {
            SkeletonDataAsset dataAsset = new SkeletonDataAsset();
            dataAsset.mySkeletonJson = skeletonDataFile;
            dataAsset.myAtlasAsset = atlasAsset;
            dataAsset.myScale = scale;
            return dataAsset;
        }

        /// <summary>The skeleton data, made on the first call and the same one after.</summary>
        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (mySkeletonData == null)
            {
                mySkeletonData = new SkeletonData();
            }
            return mySkeletonData;
        }
    }
}
