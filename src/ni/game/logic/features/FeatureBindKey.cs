/*
 * Immutable pair of a Str binding key and an integer index that places one feature. It prints as
 * "key - index", writes itself as "key" and "index" JSON fields, and compares by key reference
 * plus index.
 */
using ni.serialization;
using ni.utils.str;

namespace ni.game.logic.features
{
    public class FeatureBindKey
    {
        // ReSharper disable once InconsistentNaming
        private readonly Str myBindKey;
        private readonly int myIndex;

        public FeatureBindKey(Str bindKey, int index)
        {
            myBindKey = bindKey;
            myIndex = index;
        }

        public override string ToString()
        {
            return myBindKey.String + " - " + myIndex.ToString();
        }

        public Str BindKey => myBindKey;
        public int Index => myIndex;

        public void serialize(JsonSerializer serializer)
        {
            serializer.add("key", myBindKey);
            serializer.add("index", myIndex);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            FeatureBindKey cc = (FeatureBindKey) obj;
            // Keys match only when both hold the very same Str instance, not merely equal text.
            return ReferenceEquals(myBindKey, cc.myBindKey) && myIndex == cc.myIndex;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiply by 397 wrap on overflow instead of throwing.
                return (myBindKey.GetHashCode() * 397) ^ myIndex.GetHashCode();
            }
        }
    }
}
