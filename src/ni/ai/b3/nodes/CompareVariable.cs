/*
 * Compares the values of two AI variables and returns a configurable result for equal and for not
 * equal, by default Success and Failure. Two nulls count as equal. If the source is a Str or a
 * string, the values are compared as text. Anything else uses the source value's Equals.
 */
using ni.utils.str;
using Spots;
using ni.ai.b3;

namespace ni.ai.b3.nodes
{
    public class CompareVariable : Node
    {
        private readonly AIVar mySrc;
        private readonly AIVar myDest;

        private readonly NodeResult myEqual;
        private readonly NodeResult myNotEqual;
        public CompareVariable(AIVar src, AIVar dest, NodeResult equal = NodeResult.Success, NodeResult notEqual = NodeResult.Failure) : base("CompareVariable")
        {
            mySrc = src;
            myDest = dest;

            myEqual = equal;
            myNotEqual = notEqual;
        }

        /// <summary>
        /// A text source only equals a Str or string destination with the same text. Any other
        /// destination type counts as not equal.
        /// </summary>
        private NodeResult compareAsStrings(string srcText, object dest)
        {
            if(dest is Str)
            {
                return compareEquals(srcText, ((Str)dest).String);
            }
            if(dest is string)
            {
                return compareEquals(srcText, (string)dest);
            }
            return myNotEqual;
        }

        /// <summary>
        /// Uses the first value's Equals, so boxed values of different types, such as an int 1 and
        /// a float 1.0, compare as not equal.
        /// </summary>
        private NodeResult compareEquals(object a, object b)
        {
            if(a.Equals(b))
            {
                return myEqual;
            }
            return myNotEqual;
        }

        public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
        {
            var src = mySrc.getValue(entity);
            var dest = myDest.getValue(entity);
            // A null source is handled first, so Equals is never called on null.
            if(src == null)
            {
                if(dest != null)
                {
                    return myNotEqual;
                }
                return myEqual;
            }
            if(src is Str)
            {
                return compareAsStrings(((Str)src).String, dest);
            }
            if(src is string)
            {
                return compareAsStrings((string)src, dest);
            }
            return compareEquals(src, dest);
        }
    }
}
