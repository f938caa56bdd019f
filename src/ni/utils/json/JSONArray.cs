/*
 * An ordered list of JSON nodes addressed by index. The decoder's parseArray fills it with Add,
 * and the encoder walks it with Count and the indexer.
 */
namespace ni.utils.json
{
    using System.Collections.Generic;

    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> myItems = new List<JSONNode>();

        /// <summary>
        /// An index outside 0..Count - 1 throws ArgumentOutOfRangeException, as List does.
        /// </summary>
        public JSONNode this[int index]
        { get { return myItems[index]; } }

        public int Count
        { get { return myItems.Count; } }

        public void Add(JSONNode item)
        { myItems.Add(item); }

        /// <summary>
        /// Returns the removed element; later elements move down by one.
        /// </summary>
        public JSONNode Remove(int index)
        {
            JSONNode item = myItems[index];
            myItems.RemoveAt(index);
            return item;
        }
    }
}
