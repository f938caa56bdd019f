/*
 * Holds named values for one chain job, with a parent link that ChainRunner sets when it nests
 * chains.
 */
using System.Collections.Generic;

namespace Collections {
	public class Blackboard
    {
        private readonly Dictionary<string, object> myDictionary = new Dictionary<string, object>();
        private Blackboard myParentBlackboard;

        public object GetValue(string key) {
            // Reads only this board's own dictionary, and the Dictionary indexer throws
            // KeyNotFoundException for a missing key.
            return myDictionary[key];
        }

        public void SetValue(string key, object value) {
            myDictionary[key] = value;
        }

        public object GetParent() {
            return this.myParentBlackboard;
        }

        public void SetParent(Blackboard blackboard)
        {
            myParentBlackboard = blackboard;
        }
    }
}
