namespace ni.utils.json
{
    using System.Collections.Generic;

    /// <summary>
    /// A JSON object. Keys keep the order in which they were first added, and the writer follows
    /// that order, so saved files list their keys as the code wrote them.
    /// </summary>
    public class JSONObject : JSONNode
    {
        private readonly List<string> myKeys = new List<string>();
        private readonly Dictionary<string, JSONNode> myValues = new Dictionary<string, JSONNode>();

        /// <summary>
        /// A missing key gives null.
        /// </summary>
        public JSONNode this[string key]
        { get { return getValue(key); } }

        public JSONNode getValue(string key)
        {
            JSONNode value;
            myValues.TryGetValue(key, out value);
            return value;
        }

        public bool containsKey(string key)
        { return myValues.ContainsKey(key); }

        /// <summary>
        /// A key that is already there gets the new value and keeps its place.
        /// </summary>
        public void Add(string key, JSONNode value)
        {
            if (myValues.ContainsKey(key) == false)
                myKeys.Add(key);
            myValues[key] = value;
        }

        /// <summary>
        /// A missing key is ignored.
        /// </summary>
        public void Remove(string key)
        {
            if (myValues.Remove(key))
                myKeys.Remove(key);
        }

        /// <summary>
        /// A copy, so keys can be removed and added while the list is walked.
        /// </summary>
        public IReadOnlyList<string> getKeys()
        { return myKeys.ToArray(); }
    }
}
