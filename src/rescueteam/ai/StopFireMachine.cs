using Collections;
using Components;
using ni.ai.b3;
using ni.game.based;
using Spots;

namespace rescueteam.ai
{
	/// <summary>
	/// Turns the fire engine's water off: every particle system its entity holds stops. It
	/// succeeds at once, so the work cycle goes on with its timed sequences.
	/// </summary>
	public class StopFireMachine : Node
	{
		public StopFireMachine() : base(nameof(StopFireMachine))
		{
		}

		public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
		{
			ParticlesComponent particlesComponent = entity.getComponent<ParticlesComponent>(ParticlesComponent.index);
			if (particlesComponent != null)
			{
				ItemList<ParticlesObject> particles = particlesComponent.EnsureParticles();
				for (int i = 0; i < particles.GetCount(); i++)
				{
					particles.GetAt(i).stop();
				}
			}
			return NodeResult.Success;
		}
	}
}
