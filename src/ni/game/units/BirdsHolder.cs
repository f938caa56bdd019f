/*
 * Drives decorative birds that keep crossing the level. setup stores the animator, sequence,
 * layer, timing, speed and scale range and parks a holder object, and it must run before activate.
 * activate schedules a job after a random delay. The job takes a bird entity, starts it on one
 * edge of the level, gives it a checkpoint on the opposite edge and calls activate again. Flights
 * therefore repeat until deactivate cancels the job and parks the birds.
 */
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.spots;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace ni.game.units
{
	public class BirdsHolder
	{
		private Str myBirdAnimator;
		private Str myBirdSequence;
		private int myLayer;
		private int myMinTimeAppearance;
		private int myMaxTimeAppearance;
		private float mySpeed;
		private float myMinScale;
		private float myMaxScale;

		private BaseObject myPark;
		/// <summary>
		/// Scheduled job id; it counts as live only when positive and is set to -1 after
		/// cancelling.
		/// </summary>
		private int myJob;
		private readonly System.Collections.Generic.List<Core.Entity> myBirds = new System.Collections.Generic.List<Core.Entity>();
		private static readonly Str myBirdRole = Str.create("bird");

		public void setup(Str birdAnimator, Str birdSequence, int layer, int minTimeAppearance, int maxTimeAppearance, float speed, float minScale, float maxScale)
		{
			myBirdAnimator = birdAnimator;
			myBirdSequence = birdSequence;

			myLayer = layer;
			myMinTimeAppearance = minTimeAppearance;
			myMaxTimeAppearance = maxTimeAppearance;
			mySpeed = speed;
			myMinScale = minScale;
			myMaxScale = maxScale;
			myPark = BaseObjectClass.build("BirdsHolder");
			ni.ui.WindowManager.park(myPark, Vector3.zero);
		}

		public void deactivate()
		{
			if (myJob > 0)
			{
				App.GameContext.gameplayProcessor.Cancel(myJob);
				myJob = -1;
			}

			int iMax = myBirds.Count;

			for (int i = 0; i < iMax; i++)
			{
				var bird = myBirds[i];
				if (bird.isAlive())
				{
					var birdPositionLogic = bird.GetComponent<Components.EntityTransform>(Components.EntityTransform.index);
					birdPositionLogic.GetBaseObject().setActive(false);
					myPark.addChild(birdPositionLogic.GetBaseObject(), Vector3.zero, false);
				}
			}

			// Parked birds leave the list, so getBird creates new entities on the next activation.
			myBirds.Clear();
		}

		public void activate()
		{
			if (myJob > 0)
			{
				App.GameContext.gameplayProcessor.Cancel(myJob);
				myJob = -1;
			}

			myJob = App.GameContext.gameplayProcessor.Schedule((long)NIMathUtils.randomNormal(myMinTimeAppearance, myMaxTimeAppearance), new Collections.JobCallback(() =>
			{
				Core.Entity bird = getBird();

				var birdPathFollower = bird.GetComponent<Components.PathFollowerComponent>(Components.PathFollowerComponent.index);
				birdPathFollower.ClearCheckpoints();
				birdPathFollower.SetIsFollowing(true);

				// Side index: 0 left, 1 top, 2 right, 3 bottom, as in getRandomPoint. Adding 2
				// modulo 4 picks the opposite side. Example: 3 puts the checkpoint below the level
				// and the bird starts above it, at side 1.
				int random = NIMathUtils.rndInt() % 4;
				Vector3 startPosition = getRandomPoint(random);
				SpotNode startSpot = new SpotNode(-1, startPosition.x, startPosition.y, 0.1f, myLayer);
				birdPathFollower.AddCheckpoint(startSpot);

				random += 2;
				if (random > 3)
				{
					random -= 4;
				}

				MeshAnimator birdAnimator = bird.GetComponent<Components.MeshAnimatorComponent>(Components.MeshAnimatorComponent.index).GetMeshAnimator();
				birdAnimator.setActive(true);

				birdAnimator.setSequence(myBirdSequence, SequenceSwitchType.Normal);

				var birdPositionLogic = bird.GetComponent<Components.EntityTransform>(Components.EntityTransform.index);
				birdPositionLogic.SetPosition(getRandomPoint(random));
				birdPositionLogic.ApplyChanges();
				activate();
			}), "bird fly");
		}

		/// <summary>
		/// Points lie 10 units outside the level bounds on the chosen side, with a random offset
		/// along that side, and z carries the layer. Any other value gives the origin.
		/// </summary>
		private Vector3 getRandomPoint(int r)
		{
			switch (r)
			{
				case 0: return new Vector3(LevelObject.MinLevelX - 10f, LevelObject.MaxLevelY - (NIMathUtils.rndFloat() * 16), myLayer);
				case 1: return new Vector3(LevelObject.MaxLevelX - (NIMathUtils.rndFloat() * 30), LevelObject.MaxLevelY + 10f, myLayer);
				case 2: return new Vector3(LevelObject.MaxLevelX + 10, LevelObject.MaxLevelY - (NIMathUtils.rndFloat() * 16), myLayer);
				case 3: return new Vector3(LevelObject.MaxLevelX - (NIMathUtils.rndFloat() * 30), LevelObject.MinLevelY - 10f, myLayer);

				default: return Vector3.zero;
			}
		}

		private Core.Entity getBird()
		{
			// The first bird whose base object is inactive is reused. Otherwise a new entity is
			// created, scaled, given a hidden shadow, added to the level and given a
			// path-following brain with the bird role.
			Core.Entity nonActiveBird = null;
			int iMax = myBirds.Count;
			for (int i = 0; i < iMax; i++)
			{
				var bird = myBirds[i];
				var positionComponent = bird.GetComponent<Components.EntityTransform>(Components.EntityTransform.index);
				if (!positionComponent.GetBaseObject().isActive())
				{
					nonActiveBird = bird;
					break;
				}
			}

			if (nonActiveBird == null)
			{
				nonActiveBird = ni.utils.EntityUtils.createEntityForAnimator(myBirdAnimator, myLayer, myBirdSequence);
				myBirds.Add(nonActiveBird);

				var markComponent = nonActiveBird.GetComponent<Spots.BlackboardComponent>(Spots.BlackboardComponent.index);
				markComponent.SetIgnoreSerialization(true);

				MeshAnimator birdAnimator = nonActiveBird.GetComponent<Components.MeshAnimatorComponent>(Components.MeshAnimatorComponent.index).GetMeshAnimator();
				// Example: a scale range of 0.5 to 1.5 with rndFloat 0.25 gives 0.75 on both axes.
				float myRandomScale = (myMaxScale - myMinScale) * NIMathUtils.rndFloat() + myMinScale;
				birdAnimator.TransformDataComponent.SetScale(myRandomScale, myRandomScale);

				BaseObject shadow = birdAnimator.getShadow();
				if (shadow != null)
				{
					shadow.setActive(false);
				}

				LevelObject.getLevelObject().addChild(birdAnimator, Vector3.zero, false);

				var pathFollowerComponent = nonActiveBird.GetOrAddComponent<Components.SpeedComponent>(Components.SpeedComponent.index);
				UnitsManager.insertBrain(nonActiveBird, ni.game.logic.SystemStrings.str_pathFollowing, myBirdRole);

				pathFollowerComponent.SetExactSpeed(mySpeed);
			}
			else
			{
				// Reused birds keep their brain and only get the path-following task restarted.
				UnitsManager.setTaskToBrain(nonActiveBird, ni.game.logic.SystemStrings.str_pathFollowing);
			}

			// Bound to the _sys_bird descriptor on every fetch, whether the bird is new or reused.
			App.GameContext.gameObjectDescriptorManager.bindEntity(nonActiveBird, Str.create("_sys_bird"));

			return nonActiveBird;
		}
	}
}
