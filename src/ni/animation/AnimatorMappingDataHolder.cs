/*
 * Plain data holder for one animator mapping: names and categories as Str values, plus a map of
 * sequences. The default constructor sets the four Str fields to Str.Empty and leaves the map
 * null, and the other constructor stores the given map reference without copying it.
 */
using ni.utils.str;
using Collections;

namespace ni.animation
{
    public class AnimatorMappingDataHolder {
        public Str myName;
        public Str myTargetName;
        public Str myTargetCategory;
        public Str myHideIntoCategory;
        private HashMap<Str, Str> mySequencesMap;
        /// <summary>
        /// Returns the stored map itself, so changes made through it reach the holder.
        /// </summary>
        public HashMap<Str, Str> sequencesMap {
            get {
                return mySequencesMap;
            }
        }
        public AnimatorMappingDataHolder() {
            myName = Str.Empty;
            myTargetName = Str.Empty;
            myTargetCategory = Str.Empty;
            myHideIntoCategory = Str.Empty;
        }
        public AnimatorMappingDataHolder(Str name, Str targetName, Str targetCategory,
                        Str hideIntoCategory, HashMap<Str, Str> sequencesMap) {
            myName = name;
            myTargetName = targetName;
            myTargetCategory = targetCategory;
            myHideIntoCategory = hideIntoCategory;
            mySequencesMap = sequencesMap;
        }
    }
}
