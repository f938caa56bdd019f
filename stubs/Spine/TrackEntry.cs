// Stand-in for Spine's Spine.TrackEntry (the Spine runtime can't be had here): one animation set on
// a track of an AnimationState, with its name and loop flag.
namespace Spine
{
    public class TrackEntry
    {
        internal readonly int myTrackIndex;
        internal readonly string myAnimationName;
        internal readonly bool myLoop;

        internal TrackEntry(int trackIndex, string animationName, bool loop)
        {
            myTrackIndex = trackIndex;
            myAnimationName = animationName;
            myLoop = loop;
        }
    }
}
