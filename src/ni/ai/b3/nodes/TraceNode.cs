/*
 * Logs either a fixed message or an AIVar's parameter and current value through Unity's Debug log
 * at a chosen severity, then succeeds. The constructor decides which: only the AIVar form sets
 * myVariable, and a non-null value takes priority.
 */
using Core;
using ni.game.logic;
using ni.utils.log;
using ni.utils.str;
using Spots;
using UnityEngine;

namespace ni.ai.b3.nodes {
    public class TraceNode : Node {
        private readonly string myText;
        private readonly AIVar myVariable;
        private readonly LogSeverity mySeverity;

        public TraceNode(string message, LogSeverity severity = LogSeverity.Message) : base("TraceNode") {
            myText = message;
            mySeverity = severity;
        }
        public TraceNode(AIVar variable, LogSeverity severity = LogSeverity.Message) : base("TraceNode") {
            myVariable = variable;
            mySeverity = severity;
        }
        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            if (myVariable != null) {
                // The value is read for the running entity at log time and joined into the string.
                log("myVariableName = " + myVariable.getParameter() + " = " + myVariable.getValue(entity));
                return NodeResult.Success;
            }

            log(myText);
            return NodeResult.Success;
        }

        /// <summary>
        /// Exception severity is written with LogError, the same as Error. Any severity value not
        /// listed logs nothing.
        /// </summary>
        private void log(string message)
        {
            switch (mySeverity) {
                case LogSeverity.Message:
                    Debug.Log(message);
                    break;
                case LogSeverity.Warning:
                    Debug.LogWarning(message);
                    break;
                case LogSeverity.Error:
                    Debug.LogError(message);
                    break;
                case LogSeverity.Exception:
                    Debug.LogError(message);
                    break;
            }
        }
    }
}
