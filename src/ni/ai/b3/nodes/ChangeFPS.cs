/*
 * Ramps the current sequence FPS of a target entity's mesh animator over a span of seconds,
 * staying Running until the span runs out and then setting the target FPS. The node's stack entry
 * holds the state: Bool marks that the ramp started, Float holds the seconds left and Int holds
 * the starting FPS.
 */
using App;
using Components;
using ni.utils.math;
using Spots;

namespace ni.ai.b3.nodes
{
	public class ChangeFPS : Node
	{
		private readonly AIVar myTarget;
		private readonly AIVar myTargetValue;
		private readonly AIVar mySecondsToChange;
		public ChangeFPS(AIVar target, AIVar targetValue, AIVar secondsToChange) : base("ChangeFPS")
		{
			myTarget = target;
			myTargetValue = targetValue;
			mySecondsToChange = secondsToChange;
		}

		public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard,
			NodeResult childResult = NodeResult.Running)
		{
			Core.Entity targetEntity = myTarget.getEntity(entity);
			var mesh = targetEntity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();

			Thought.StackEntry current = thought.getCurrentNode();
			if(!current.Bool) //first calling
			{
				current.Bool = true;
				current.Float = TypeConvert.asFloat(mySecondsToChange.getValue(entity)); //save changing time
				// The starting FPS is stored in Int, so any fractional part is dropped.
				current.Int = (int)mesh.getCurrentSequenceFPS(); //save fromFPS
			}
			var timeLeft = current.Float;
			// The time is counted down from the stored remaining seconds by the frame delta. Once
			// it reaches zero or less, the final FPS is applied.
			timeLeft -= TimeManager.GetDeltaTime(true);
			if (timeLeft <= 0)
			{
				mesh.setCurrentSequenceFPS((int)TypeConvert.asFloat(myTargetValue.getValue(entity)));
				return NodeResult.Success;
			}

			current.Float = timeLeft;
			var time = TypeConvert.asFloat(mySecondsToChange.getValue(entity));
			// The FPS applied is the starting FPS scaled by the fraction of time left. For
			// example, with 2 seconds and 30 FPS, after 0.5 seconds 1.5 seconds are left, the
			// fraction is 0.75 and the FPS becomes 22.5.
			float procentToGo = timeLeft / time;
			float oldFPS = current.Int;
			float newFPS = oldFPS * procentToGo;

			mesh.setCurrentSequenceFPS(newFPS);
			return NodeResult.Running;
		}
	}
}
