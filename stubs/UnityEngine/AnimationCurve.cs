// Stand-in for Unity's UnityEngine.AnimationCurve (Unity can't be had here): holds its keys in time
// order and its wrap modes; evaluates nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationCurve
    {
        private readonly List<Keyframe> myKeys = new List<Keyframe>();

        public WrapMode preWrapMode = WrapMode.ClampForever;
        public WrapMode postWrapMode = WrapMode.ClampForever;

        /// <summary>A copy of the keys, as in Unity.</summary>
        public Keyframe[] keys
        {
            get { return myKeys.ToArray(); }
        }

        public int length
        {
            get { return myKeys.Count; }
        }

        /// <summary>Puts the key in time order; its index, or -1 when a key is already at that time, as in Unity.</summary>
        public int AddKey(Keyframe key)
        {
            int index = 0;
            while (index < myKeys.Count && myKeys[index].time < key.time) index++;
            if (index < myKeys.Count && myKeys[index].time == key.time) return -1;
            myKeys.Insert(index, key);
            return index;
        }
    }
}
