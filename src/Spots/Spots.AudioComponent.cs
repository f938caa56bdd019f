using App;
using Collections;
using ni.utils.str;
using UnityEngine;
using ComponentKey = Core.ComponentKey;

namespace Spots
{
    /// <summary>
    /// The sounds an object is playing under a label (PlaySoundAction's looped sounds), so a later
    /// action can stop the one under that label. Removing a label stops its sound.
    /// </summary>
    public class AudioComponent : ComponentKey
    {
        public static readonly int index = Animation2.TypeRegistry.getInfo(typeof(AudioComponent)).getIndex();
        private readonly HashMap<Str, AudioSource> mySources = new HashMap<Str, AudioSource>(false, "");

        /// <summary>
        /// The source under the label, or null.
        /// </summary>
        public AudioSource getSource(Str label) {
            return this.mySources[label];
        }

        /// <summary>
        /// Replaces whatever was stored under the label without stopping it.
        /// </summary>
        public void addSource(Str label, AudioSource source) {
            this.mySources.Put(label, source);
        }

        /// <summary>
        /// Stops the label's sound, if any, and forgets it.
        /// </summary>
        public void removeSource(Str label) {
            AudioSource source = this.mySources[label];
            if (source != null)
                GameContext.audioManager.StopSource(source);
            this.mySources.Remove(label);
        }

        public override void Reset() {
            this.mySources.Clear();
        }
    }
}
