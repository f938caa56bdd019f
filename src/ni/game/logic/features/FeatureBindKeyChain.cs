/*
 * Ordered path of FeatureBindKey entries that locates a feature, from the descriptor's own key
 * down through nested slots. The chain round-trips through JSON as an array of key/index objects,
 * and both directions insist on at least one entry. Equality and hashing compare the keys position
 * by position, so two chains are equal only when every level matches.
 */
using System.Collections.Generic;
using System.Text;
using Animation2;
using ni.game.logic.features;
using ni.serialization;
using ni.utils.str;

namespace ni.game.logic.features
{
    public class FeatureBindKeyChain
    {
        /// <summary>
        /// Index 0 is the outermost key, the descriptor's own; later entries go deeper.
        /// </summary>
        private readonly List<FeatureBindKey> myBindKeys = new List<FeatureBindKey>();

        public void addBindKey(Str bindingKey, int index)
        {
            myBindKeys.Add(new FeatureBindKey(bindingKey, index));
        }

        /// <summary>
        /// Without an index: the first key, the descriptor's own binding key and the index of the
        /// top-level feature in it.
        /// </summary>
        public FeatureBindKey get(int index = 0)
        {
            return myBindKeys[index];
        }

        public int Count => myBindKeys.Count;

        public FeatureBindKeyChain clone()
        {
            FeatureBindKeyChain featureBindKeyChain = new FeatureBindKeyChain();
            for (int i = 0; i < myBindKeys.Count; i++)
            {
                // Shallow copy: the new chain shares the same FeatureBindKey objects, which have
                // only readonly fields, so later adds to either chain leave the other unchanged.
                featureBindKeyChain.myBindKeys.Add(myBindKeys[i]);
            }

            return featureBindKeyChain;
        }

        /// <summary>
        /// One builder is shared by every chain; ToString clears it first and returns a new string,
        /// so callers never hold the shared buffer.
        /// </summary>
        private static readonly StringBuilder myStringBuilder = new StringBuilder();

        public override string ToString()
        {
            myStringBuilder.Clear();
            myStringBuilder.Append("[");
            if (myBindKeys.Count > 0)
            {
                // Example: keys (desc, 0) and (featuresInMenu, 2) give "[desc - 0/featuresInMenu -
                // 2]"; an empty chain gives "[]".
                myStringBuilder.Append(myBindKeys[0].ToString());
                for (int i = 1; i < myBindKeys.Count; i++)
                {
                    myStringBuilder.Append("/").Append(myBindKeys[i].ToString());
                }
            }

            myStringBuilder.Append("]");
            return myStringBuilder.ToString();
        }

        public void serialize(JsonSerializer serializer, string jsonKey)
        {
            if (myBindKeys.Count == 0)
            {
                throw new GameLoadException("myBindKeys.Count == 0");
            }

            var keysSerializerArray = serializer.addArray(jsonKey, null);
            for (int i = 0; i < myBindKeys.Count; i++)
            {
                var serializerItem = keysSerializerArray.addItem();
                myBindKeys[i].serialize(serializerItem);
            }
        }

        public void unSerialize(JsonSerializer serializer, string jsonKey)
        {
            // Entries are appended after any keys already present; the list is not cleared first.
            var	keysSerializerArray = serializer.getJsonSerializerArray(jsonKey);
            if (keysSerializerArray == null || keysSerializerArray.size() == 0)
            {
                throw new GameLoadException("myBindKeys.Count == 0");
            }

            for (int i = 0; i < keysSerializerArray.size(); i++)
            {
                JsonSerializer serializerItem = keysSerializerArray.getItem(i);
                Str key = serializerItem.getStr("key");
                // A missing index field reads as 0.
                int index = serializerItem.getInt("index", 0);
                FeatureBindKey bindKey = new FeatureBindKey(key, index);
                myBindKeys.Add(bindKey);
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            FeatureBindKeyChain cc = (FeatureBindKeyChain) obj;

            if (myBindKeys.Count != cc.myBindKeys.Count)
            {
                return false;
            }

            // Counts already match here, so comparing position by position from the end covers
            // every key.
            for (int i = myBindKeys.Count - 1; i >= 0; i--)
            {
                if (!myBindKeys[i].Equals(cc.myBindKeys[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Reads key 0 first, so the chain must hold at least one key; the loop then folds
                // in the remaining keys from last to second with the same 397 mix that
                // FeatureBindKey uses.
                int hash = myBindKeys[0].GetHashCode();
                for (int i = myBindKeys.Count - 1; i > 0; i--)
                {
                    hash = (hash * 397) ^ myBindKeys[i].GetHashCode();
                }

                return hash;
            }
        }
    }
}
