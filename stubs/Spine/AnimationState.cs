// Stand-in for Spine's Spine.AnimationState (the Spine runtime can't be had here): the animation
// playing on each track, kept as TrackEntry objects; nothing is applied to a skeleton.
using System.Collections.Generic;

namespace Spine
{
    public class AnimationState
    {
        private readonly List<TrackEntry> myTracks = new List<TrackEntry>();

        internal AnimationState()
        {
        }

        /// <summary>Replaces whatever the track plays with the named animation and returns its entry.</summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            while (myTracks.Count <= trackIndex)
            {
                myTracks.Add(null);
            }
            TrackEntry entry = new TrackEntry(trackIndex, animationName, loop);
            myTracks[trackIndex] = entry;
            return entry;
        }
    }
}
