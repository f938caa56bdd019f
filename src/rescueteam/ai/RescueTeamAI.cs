/*
 * Builds the behaviour trees for the rescue team's workers, vehicles, helicopters, dogs, boats,
 * police units and patrols, registers them by name with the AI engine, and lists each role's idle
 * animations. initAI runs everything in order and must set _afterParking before registerTechAI
 * reuses it. Trees hand control on by naming the next tree with SetB3 or by running one with
 * UseB3Node; a role's own addBTree entry under a name replaces the common tree for that role.
 * Cooperating entities, such as the boat and its biocleaner or the police car and its spawned
 * units, coordinate through a "state" blackboard value that each side writes and waits on.
 */
using App;
using Components;
using Core;
using ni.ai.b3;
using ni.ai.b3.nodes;
using ni.ee.components;
using ni.game.logic;
using ni.game.logic.features;
using ni.terrain;
using ni.utils.str;
using ni.game.logic.workqueue;
using Spots;
using System.Collections.Generic;
using WorkNodes;
using Vector3 = UnityEngine.Vector3;

namespace rescueteam.ai
{
	/// <summary>
	/// The class keeps only _afterParking and the name keys below. Each node is built once in
	/// initAI, so a node variable used in several trees, such as atomReturnToNearestBase,
	/// atomCheckTaskAndRun or the courier's atomCheckBaseState, is one object inside each of them.
	/// </summary>
	public static class RescueTeamAI
	{
		/// <summary>
		/// The tree run after a unit parks. It is a field rather than a local because
		/// registerTechAI appends this same node to the vehicles' parking sequence, so it must be
		/// built before that call. initAI builds it at its start.
		/// </summary>
		private static Node _afterParking;

		/// <summary>
		/// Tree name that runToBase switches to when a returning worker's base is gone and no new
		/// nearest base is found; the AlwaysFail around that SetB3 also ends the current pass.
		/// </summary>
		private static readonly Str str_checkAliveBase = Str.create("checkAliveBase");
		/// <summary>
		/// Tree name the courier reaches once it is back at its production building; that tree
		/// waits there for a package.
		/// </summary>
		private static readonly Str str_checkProduction = Str.create("checkProduction");
		/// <summary>
		/// Name under which initAI registers the common unit of work, and under which the fire
		/// machine, dog, boat and police car roles register their own. Both workingNow and
		/// heliStartWork run it through UseB3Node.
		/// </summary>
		private static readonly Str str_atomUnitOfWork = Str.create("atomUnitOfWork");
		/// <summary>
		/// Keys that the boat writes into a spawned biocleaner's blackboard: where the boat is,
		/// where to work, and which entity to mark as under construction.
		/// </summary>
		private static readonly Str str_boatPosition = Str.create("boatPosition");
		private static readonly Str str_targetPosition = Str.create("targetPosition");
		private static readonly Str str_targetEntity = Str.create("targetEntity");

		/// <summary>
		/// Calls AILibrary.init before building any node. It then builds the worker cycle runToWork
		/// → runAndWork0 → runToBase → afterParking → idle, whose trees pass control by name, adds
		/// the flying and role-specific trees, and ends with the patrol trees.
		/// </summary>
		public static void initAI()
		{
			AILibrary.init();

			var aiEngine = GameContext.aiEngine;
			// Common path-following step, a None node here. The dog role replaces it under the
			// same name with its terrain-watching selector. runAndWork0 and runToBase run it first
			// via UseB3Node.
			aiEngine.addCommonBTree(Str.create("atomPathFollowing"), new None());
			// The bird, bird box and helicopter trees hand over to the common path-following tree
			// (SetB3 with an empty role) once their flight is set up: the path follower moves them.
			aiEngine.addCommonBTree(SystemStrings.str_pathFollowing, new None());
			// Its only step switches the entity to the idle tree, where a parked unit looks for
			// new work.
			_afterParking = new Sequence("afterParking", new SetB3(SystemStrings.str_idle));

			// Selector: if PlayAnimation succeeds, the path wait is skipped; otherwise
			// WaitTillPathFound decides. returnToNearestBase reaches SimpleReturnToBaseNode only
			// after one of them succeeds.
			Node atomCheckIfHasAnimation = new Selector("ifHasAnimation",
				new PlayAnimation(),
				new WaitTillPathFound(NodeResult.Running)
			);
			// The whole sequence fails when GetNearestBaseNode yields Failure. Otherwise the
			// worker animates or waits for its path and is sent to that base.
			Node atomReturnToNearestBase = new Sequence("returnToNearestBase",
				new GetNearestBaseNode(NodeResult.Failure, true),
				atomCheckIfHasAnimation,
				new SimpleReturnToBaseNode()
			);
			// Takes a work order when GetWorkNode succeeds and switches to runToWork. When it
			// fails, the enclosing selector goes on to its next branch.
			Node atomCheckTaskAndRun = new Sequence("getWork",
				new GetWorkNode(NodeResult.Failure),
				new SetB3(SystemStrings.str_runToWork)
			);
			// Registered as returnToBaseSwitch and used as the cancelled worker's fallback: go to
			// the nearest base, then run the runToBase tree.
			Node atomReturnToBase = new Sequence("returnToBase",
				atomReturnToNearestBase,
				new SetB3(SystemStrings.str_runToBase)
			);
			// First branch of runAndWork0. The path follower runs on each pass, and the rest runs
			// only when IfWorkCancelledNode succeeds. The worker then stops, gets an idle
			// animation, has pathFindingLResult reset to false and its status set to
			// FreeOutOfBase. It takes new work when that flag compares true and the path lock
			// compares false (Running while the lock is set); otherwise it heads back to the
			// nearest base.
			Node atomRunToWork = new Sequence("runToWork",
				new UseB3Node(Str.create("atomPathFollowing")),
				new IfWorkCancelledNode(),
				new StopWorker(),
				new SetAnyIdleAnimation(),
				new AssignVariable(false, AIVar.fromBB(AILibrary.str_pathFindingLResult)),
				new SetWorkerStatusNode(WorkerStatus.FreeOutOfBase),
				new Selector("qwe",
					new Sequence("returnToNearestBase",
						new CompareVariable(AIVar.fromBB(AILibrary.str_pathFindingLResult), true, NodeResult.Success, NodeResult.Failure),
						new CompareVariable(AIVar.fromBB(AILibrary.str_pathFindingLock), false, NodeResult.Success, NodeResult.Running),
						atomCheckTaskAndRun
					),
					atomReturnToBase
				)
			);
			// Marks the worker FreeOutOfBase only when neither actorBagOnFinish nor
			// requiredByBuilding is true. If either is true, the selector succeeds at that
			// comparison and the status is left as it was.
			Node atomCheckIdleAnimation = new Selector("playIdleAnimation",
			  new CompareVariable(AIVar.fromBB(SystemStrings.str_actorBagOnFinish), true, NodeResult.Success, NodeResult.Failure),
			  new CompareVariable(AIVar.fromBB(SystemStrings.str_requiredByBuilding), true, NodeResult.Success, NodeResult.Failure),
			  new SetWorkerStatusNode(WorkerStatus.FreeOutOfBase)
			);
			// Faces the work target, then runs whichever tree is registered under atomUnitOfWork
			// for this entity's role, or else the common one.
			Node atomUnitOfWork = new Sequence("startWork",
				new RotateToWorkTarget(AIVar.THIS),
				new UseB3Node(str_atomUnitOfWork)
			);
			// Succeeds when the path search succeeds. If WaitTillPathFound yields Failure, an
			// animation is tried instead and its result decides.
			Node atomFindingPathInWork = new Selector("findingPathInWork",
				new WaitTillPathFound(NodeResult.Failure),
				atomCheckIfHasAnimation
			);
			// Second branch of runAndWork0, reached when the cancel check fails. Each pass stops
			// at IfAtPlaceNode until the worker is at its place. Then the target is marked under
			// construction and a base is chosen before the work starts, so the sequence fails if
			// no base is found. After the unit of work, the worker goes home with its finish
			// animation and ends in runToBase.
			Node atomWorkingNow = new Sequence("workingNow",
				new IfAtPlaceNode(),
				new SetUnderConstruction(AIVar.WorkOrderTarget),
				new GetNearestBaseNode(NodeResult.Failure, true),
				atomUnitOfWork,
				atomFindingPathInWork,
				new SetAnimation(SystemStrings.str_actorSequenceOnFinish, true),
				new SimpleReturnToBaseNode(),
				atomCheckIdleAnimation,
				new SetB3(SystemStrings.str_runToBase)
			);
			Node runAndWork = new Selector("runAndWork.Selector",
				atomRunToWork,
				atomWorkingNow
			);

			// Registered under a name of its own so that runToWork can switch to it after making
			// the worker active and turning on following.
			GameContext.aiEngine.addCommonBTree(Str.create("runAndWork0"), runAndWork);

			// The common runToWork tree. The vehicle roles replace runToWork with techRunWork,
			// which opens their gates and then calls this tree by name with an empty role.
			Node atomForWorker = new Sequence("runAndWork.Sequence",
				new SetActive(true),
				new SetFollowFlagNode(true),
				new SetB3(Str.create("runAndWork0"))
			);
			// Registered as checkAliveBase: sends the worker to the nearest base and back into
			// runToBase.
			Node atomCheckBaseState = new Sequence("ifBaseAlive",
				atomReturnToNearestBase,
				new SetB3(SystemStrings.str_runToBase)
			);
			Node atomStopAndFindNewBase = new Sequence("stopAndFindNewBase",
				new StopWorker(),
				atomReturnToNearestBase
			);
			// There are three outcomes per pass. If the base is alive, runToBase goes on. If it is
			// gone and a new nearest base is found, the worker is stopped and re-routed, and
			// runToBase goes on. If no base is found, the worker is switched to checkAliveBase and
			// AlwaysFail ends this pass.
			Node atomParkingAnimation = new Selector("ifBaseDestroy",
				new IfBaseAliveNode(true),
				atomStopAndFindNewBase,
				new AlwaysFail(new SetB3(str_checkAliveBase))
			);
			// Fallback of the idle tree. NegationDecorator lets it proceed only when
			// IfBaseAliveNode(false) does not succeed. The worker then finds the nearest base,
			// waits for its path and a delay, is hidden, and is sent there to run runToBase.
			Node atomCheckBaseStateWhileParked = new Sequence("checkBaseStateWhileParked",
				new NegationDecorator(new IfBaseAliveNode(false)),
				new GetNearestBaseNode(NodeResult.Failure, true),
				new WaitTillPathFound(NodeResult.Running),
				new DelayNode(),
				new HideWorkerNode(true),
				new SimpleReturnToBaseNode(),
				new SetB3(SystemStrings.str_runToBase)
			);
			// The common idle tree: a parked unit first tries to take work, and it checks on its
			// base only when that fails.
			Node atomIsParkedAndHasWorkOrder = new Selector("checkBaseAndWork",
				atomCheckTaskAndRun,
				atomCheckBaseStateWhileParked
			);
			// Runs when the base has no free place. The worker is shown, returns its resources,
			// walks to the nearest base with the finish animation, is hidden and is marked
			// FreeOutOfBase. The final SetB3 is negated, so even after switching back to runToBase
			// this branch fails and atomIdle stops before ParkAtBaseNode.
			Node atomGoHome = new Sequence("ifNoPlace",
				new HideWorkerNode(false),
				new ReturnResourcesNode(),
				new GetNearestBaseNode(NodeResult.Failure, true),
				new WaitTillPathFound(NodeResult.Running),
				new SetAnimation(SystemStrings.str_actorSequenceOnFinish, true),
				new DelayNode(),
				new HideWorkerNode(true),
				new SimpleReturnToBaseNode(),
				new SetWorkerStatusNode(WorkerStatus.FreeOutOfBase),
				new NegationDecorator(new SetB3(SystemStrings.str_runToBase))
			);
			Node atomIfHasPlaceOnBase = new Selector("ifHasPlaceOnBase",
				new IfHasFreePlaceNode(),
				atomGoHome
			);
			// Homeward branch of runToBase. It follows the path and checks the base on each pass.
			// At the place it clears the animation, parks only if the base has room, and then
			// switches to afterParking.
			Node atomIdle = new Sequence("runToBase",
				new UseB3Node(Str.create("atomPathFollowing")),
				atomParkingAnimation,
				new IfAtPlaceNode(),
				new SetAnimation(null, false),
				atomIfHasPlaceOnBase,
				new ParkAtBaseNode(),
				new SetB3(SystemStrings.str_afterParking)
			);
			// GetWorkNode is tried only when actorBagOnFinish compares false. On success the
			// worker switches to runToWork instead of going on home.
			Node atomLookForWork = new Sequence("lookForWork",
				new CompareVariable(AIVar.fromBB(SystemStrings.str_actorBagOnFinish), false, NodeResult.Success, NodeResult.Failure),
				new GetWorkNode(NodeResult.Failure),
				new SetB3(SystemStrings.str_runToWork)
			);
			// The common runToBase tree: when lookForWork succeeds, new work wins over going home.
			Node atomSwitch = new Selector("sel",
				atomLookForWork,
				atomIdle);

			// The cycle closes here: afterParking leads to idle, idle leads to runToWork, and
			// checkAliveBase and returnToBaseSwitch are extra entries back into runToBase.
			aiEngine.addCommonBTree(SystemStrings.str_afterParking, _afterParking);
			aiEngine.addCommonBTree(str_checkAliveBase, atomCheckBaseState);
			aiEngine.addCommonBTree(SystemStrings.str_returnToBaseSwitch, atomReturnToBase);
			aiEngine.addCommonBTree(SystemStrings.str_runToWork, atomForWorker);
			aiEngine.addCommonBTree(SystemStrings.str_runToBase, atomSwitch);
			aiEngine.addCommonBTree(SystemStrings.str_idle, atomIsParkedAndHasWorkOrder);
			// The unit of work that workingNow asks for (UseB3Node): the roles with their own
			// (fire machine, dog, boat, police car) register one each; a plain worker does the
			// work as the dog does its usual work, and workingNow takes it back to its base.
			aiEngine.addCommonBTree(str_atomUnitOfWork, new Sequence("unitOfWork",
				new WorkerArrivedToWork(),
				new WorkerWaitAllWorkersToWork(),
				new UnitWorkNode(),
				new DoWorkerActionsAfterWork()
			));
			// NearestWorkerFinder gives every worker it asks this tree: the path from where the
			// worker stands to the target is searched, and the finder is told the result, as the
			// vehicles' own findNearestWorker trees do from their garage's porch.
			aiEngine.addCommonBTree(SystemStrings.str_findNearestWorker, new Sequence("findNearestWorker",
				new AssignVariable(new AIVar(new VariableProvider(), DataType.Pivot), AIVar.fromBB(AILibrary.str_pathFindingStart)),
				new FindPathToTargetNode(AILibrary.str_pathFindingStart),
				new WaitTillPathFound(NodeResult.Running),
				new FireEvent(SystemStrings.str_pathFinding_request, new AIVar(new VariableProvider(), DataType.BlackBoard, SystemStrings.str_pathFinding_request)),
				new SetB3(SystemStrings.str_emptyBrain)
			));
			// Registered as a None node. Spawned helpers, finished path searches and stopped
			// patrols switch to it when their part is done.
			aiEngine.addCommonBTree(SystemStrings.str_emptyBrain, new None());

			// Bird flight: altitude 3, and heli.pos is taken from the pivot and used as both ends
			// of TakeoffObject. The last path checkpoint with offset (0, 3) is stored in
			// heli.dest.point. That point is read before ResetPathFollowComponent, and the new
			// path holds only it.
			aiEngine.addBTree(Str.create("bird"), SystemStrings.str_pathFollowing,
				new Sequence(
					"birdSequence",
					new AssignVariable(AIVar.asValue(3), new AIVar(new VariableProvider(), DataType.Altitude)),
					new AssignVariable(new AIVar(new VariableProvider(), DataType.Pivot), AIVar.fromBB("heli.pos")),
					new TakeoffObject(AIVar.asValue(29), Str.create("heli.pos"), Str.create("heli.pos"), AIVar.asValue(0f)),
					new AssignVariable(new AIVar(new VariableProvider(), DataType.LastCheckPoint, new Vector3(0, 3)), AIVar.fromBB("heli.dest.point")),
					new ResetPathFollowComponent(),
					new AddCheckPoint(AIVar.fromBB("heli.dest.point"), AIVar.asValue(29)),
					new SetFollowFlagNode(true),
					new SetB3(SystemStrings.str_pathFollowing, Str.Empty)
				)
			);

			// The bird box does no flight setup: following is turned on and control goes straight
			// to the common path follower.
			aiEngine.addBTree(Str.create("birdbox"), SystemStrings.str_pathFollowing,
				new Sequence(
					"birdbox",
					new SetFollowFlagNode(true),
					new SetB3(SystemStrings.str_pathFollowing, Str.Empty)
				)
			);

			// Drone start under pathFollowingStart. Following is paused while heli.air.park (the
			// pivot with offset (0, 3)) and heli.base.park (the pivot) are stored, and the drone
			// takes off between them. Following then resumes. ResultModificator holds the tree at
			// IfAtPlaceNode until the drone is at its place, and the tree then switches to
			// emptyBrain.
			var droneStart = new Sequence(
				"dronePathFollowingStart",
				new SetFollowFlagNode(false),
				new AssignVariable(new AIVar(new VariableProvider(), DataType.Pivot, new Vector3(0, 3)), AIVar.fromBB("heli.air.park")),
				new AssignVariable(new AIVar(new VariableProvider(), DataType.Pivot), AIVar.fromBB("heli.base.park")),
				new TakeoffObject(AIVar.asValue(29), Str.create("heli.base.park"), Str.create("heli.air.park"), AIVar.asValue(2.5f)),
				new SetFollowFlagNode(true),
				new ResultModificator(new IfAtPlaceNode(), NodeResult.Success, NodeResult.Running, NodeResult.Running),
				new SetB3(SystemStrings.str_emptyBrain)
			);
			// Drone finish: the path is reset to heli.air.park alone, and the drone waits to
			// arrive, lands on its creator from the air point to the base point, and then destroys
			// itself, so a drone makes one trip.
			var droneFinish = new Sequence(
				"dronePathFollowingFinish",
				new SetFollowFlagNode(false),
				new ResetPathFollowComponent(),
				new AddCheckPoint(AIVar.fromBB("heli.air.park"), null),
				new SetFollowFlagNode(true),
				new ResultModificator(new IfAtPlaceNode(), NodeResult.Success, NodeResult.Running, NodeResult.Running),
				new LandingOnObject(AIVar.Creator, Str.create("heli.air.park"), Str.create("heli.base.park"), AIVar.asValue(2)),
				new DestroyEntityNode(AIVar.THIS)
			);

			// Both drone trees are registered for the drone role only, under the path follower's
			// start and finish names.
			aiEngine.addBTree(Str.create("drone"), SystemStrings.str_pathFollowingStart, droneStart);
			aiEngine.addBTree(Str.create("drone"), SystemStrings.str_pathFollowingFinish, droneFinish);

			// The fire machine's own unit of work. After all workers arrive, it switches to work1,
			// starts the fire machine and moves to work2 before UnitWorkNode. Afterwards it
			// repeats the same steps in that order to stop the machine. It returns to base with
			// run0 and switches to runToBase itself.
			Node atomUnitOfWorkFireMachine = new Sequence("fireMachineUnitOfWork",
				new WorkerArrivedToWork(),
			  new WorkerWaitAllWorkersToWork(),
			  new Delay(250),
				new SetSequence(AIVar.THIS, AIVar.asValue(Str.create("work1"))),
				new Delay(500),
				new StartFireMachine(),
				new Delay(500),
				new SetSequence(AIVar.THIS, AIVar.asValue(Str.create("work2"))),
			  new UnitWorkNode(),
				new DoWorkerActionsAfterWork(),
				new Delay(1000),
				new SetSequence(AIVar.THIS, AIVar.asValue(Str.create("work1"))),
				new Delay(500),
				new StopFireMachine(),
				new Delay(500),
				new SetSequence(AIVar.THIS, AIVar.asValue(Str.create("work2"))),
				new Delay(1000),
				new SimpleReturnToBaseNode(),
				new SetSequence(AIVar.THIS, AIVar.asValue(Str.create("run0"))),
				new SetB3(SystemStrings.str_runToBase)
			);

			aiEngine.addBTree(Str.create("firemachine"), str_atomUnitOfWork, atomUnitOfWorkFireMachine);
			registerCourierAI(aiEngine);
			registerHeliAI(aiEngine);
			registerTechAI(aiEngine);
			registerDogAI(aiEngine);
			registerBoatAI(aiEngine);
			registerPoliceAI(aiEngine);

			registerIdleAnimations();
			registerIdleAnimationsWithBag();

			// Patrol loop over patrolDots. Each pass paths from the pivot to
			// patrolDots[patrolDotsIndex], picks a random idleIndex, runs there with
			// patrolRunSequence, and on arrival shows the idle sequence and camera at idleIndex
			// for patrolWaitTime. The index is then increased and reset to 0 only when it equals
			// the dot count. With 3 dots it goes 0, 1, 2, then 3, which equals 3 and becomes 0;
			// for 1 and 2 the compare fails and the index is kept. arrayIdleCameras is read at the
			// same idleIndex as arrayIdleSequences.
			Node atomPatrol = new Sequence("patrol",
				new AssignVariable(new AIVar(new VariableProvider(), DataType.Pivot), AIVar.fromBB(AILibrary.str_pathFindingStart)),
				new AssignVariable(new VarFromArray(AILibrary.str_patrolDots, AILibrary.str_patrolDotsIndex), AIVar.fromBB(AILibrary.str_pathFindingFinish)),
				new ResetPathFollowComponent(),
				new FindPathBetweenPositionsNode(AIVar.fromBB(AILibrary.str_pathFindingStart) , AIVar.fromBB(AILibrary.str_pathFindingFinish)),
				new AssignVariable(new AIVar(new VariableProvider(), DataType.VariantArray_GetRandomIndex, AILibrary.str_arrayIdleSequences), AIVar.fromBB("idleIndex")),
				new WaitTillPathFound(NodeResult.Running),
				new AssignVariable(AIVar.fromBB(AILibrary.str_patrolRunSequence), new AIVar(new VariableProvider(), DataType.SequenceName)),
				new SetFollowFlagNode(true),
				new IfAtPlaceNode(NodeResult.Running),
				new AssignVariable(new VarFromArray(AILibrary.str_arrayIdleSequences, Str.create("idleIndex")), new AIVar(new VariableProvider(), DataType.SequenceName)),
				new AssignVariable(new VarFromArray(AILibrary.str_arrayIdleCameras, Str.create("idleIndex")), new AIVar(new VariableProvider(), DataType.CameraIndex)),
				new AssignVariable(new VarFromArray(AILibrary.str_arrayIdleCameras, Str.create("idleIndex")), new AIVar(new VariableProvider(), DataType.OrientationAsCamera)),
				new Delay(AIVar.fromBB(PatrolFeature.str_patrolWaitTime)),
				new IncrementVariable(AIVar.asValue(1), AIVar.fromBB(AILibrary.str_patrolDotsIndex)),
				new CompareVariable(AIVar.fromBB(AILibrary.str_patrolDotsIndex), new AIVar(new VariableProvider(), DataType.VariantArray_GetCount, AILibrary.str_patrolDots), NodeResult.Success, NodeResult.Failure),
				new AssignVariable(AIVar.asValue(0), AIVar.fromBB(AILibrary.str_patrolDotsIndex))
			);
			aiEngine.addCommonBTree(Str.create("patrol"), atomPatrol);

			// stopPatrol: the inner selector copies patrolCharacterSpeed into the character speed,
			// depending on whether that key is already set. The rest runs only when hasCheckmark
			// is true. It clears the main thought's tree, stops following, shows the idle sequence
			// last picked at idleIndex, and switches to emptyBrain.
			Node atomStopPatrol = new Sequence("stopPatrol",
				new Selector("stopPatrol.Selector",
					new HasValueInBB(PatrolFeature.str_patrolCharacterSpeed, NodeResult.Failure, NodeResult.Success),
					new AssignVariable(AIVar.fromBB(PatrolFeature.str_patrolCharacterSpeed), new AIVar(new VariableProvider(), DataType.CharacterSpeed))
				),
				new CompareVariable(AIVar.fromBB(CheckMarks.str_hasCheckmark), AIVar.asValue(true), NodeResult.Success, NodeResult.Failure),
				new SetB3ForThought(ThoughtComponent.MAIN_THOUGHT, SystemStrings.str_emptyBrain, null, NodeResult.Success),
				new SetFollowFlagNode(false),
				new AssignVariable(new VarFromArray(AILibrary.str_arrayIdleSequences, Str.create("idleIndex")), new AIVar(new VariableProvider(), DataType.SequenceName)),
				new SetB3(SystemStrings.str_emptyBrain)
			);
			aiEngine.addCommonBTree(Str.create("stopPatrol"), atomStopPatrol);
		}

		/// <summary>
		/// Courier cycle, built from common trees: idleAssignee → getBackToWorkPlace →
		/// checkProduction → carryStuffToBase → back to getBackToWorkPlace, or to runToBase when
		/// the work place is demolished. The first three trees begin with checkBaseState, so a
		/// demolition or upgrade request is seen at each of those stages.
		/// </summary>
		private static void registerCourierAI(AIEngine aiEngine)
		{
			// Reached once the courier stands at its production building: production restarts, the
			// courier is shown, and control passes to checkProduction.
			Node atomWorkPlace = new Sequence("atWorkPlace",
				new IfAtPlaceAtProductionBuild(),
				new RestartItemProductionNode(),
				new HideWorkerNode(false),
				new SetB3(str_checkProduction)
			);
			// When CheckDemolishNode succeeds, the courier stops and heads for the nearest base,
			// using idle0 while the path is searched and run0 after it, and ends in runToBase.
			// Otherwise this branch fails and the selector tries CheckUpgradeRequestNode.
			Node atomCheckWorkPlaceDemolished = new Sequence("checkWorkPlaceDemolish",
				new CheckDemolishNode(),
				new StopWorker(),
				new GetNearestBaseNode(NodeResult.Failure, true),
				new SetAnimation(SystemStrings.str_idle0, false),
				new WaitTillPathFound(NodeResult.Running),
				new SetAnimation(SystemStrings.str_run0, false),
				new SetActive(true),
				new SimpleReturnToBaseNode(),
				new SetB3(SystemStrings.str_runToBase)
			);
			// One node shared by three selectors below. When it succeeds, the other branch of that
			// selector is skipped for the pass.
			Node atomCheckBaseState = new Selector("checkBaseState",
				atomCheckWorkPlaceDemolished,
				new CheckUpgradeRequestNode()
			);
			Node atomCheckWorkPlace = new Selector("getBackToWorkPlace",
				atomCheckBaseState,
				atomWorkPlace);

			// Waits for a package and runs to it, holding in Running until at place. It picks a
			// base before picking the package up, then carries it there with the finish animation
			// and switches to carryStuffToBase.
			Node atomWaitForPackage = new Sequence("waitForPackage",
				new WaitForPackageNode(),
				new RunToPackageNode(),
				new IfAtPlaceNode(NodeResult.Running),
				new GetNearestBaseNode(NodeResult.Failure, false),
				new PickUpPackageNode(),
				new SetAnimation(SystemStrings.str_idle0, false),
				new WaitTillPathFound(NodeResult.Running),
				new SimpleReturnToBaseNode(),
				new SetAnimation(SystemStrings.str_actorSequenceOnFinish, true),
				new SetB3(SystemStrings.str_carryStuffToBase)
			);
			// Paths to the work place and switches to getBackToWorkPlace once the path is found.
			Node atomRunToWorkPlace = new Sequence("runToWorkPlace",
				new FindPathToWorkPlaceNode(),
				new WaitTillPathFound(NodeResult.Running),
				new SetB3(SystemStrings.str_getBackToWorkPlace)
			);
			Node atomRunToPackage = new Selector("runToPackage",
				atomCheckBaseState,
				atomWaitForPackage
			);
			Node atomSwitchIdleAndRun = new Selector("checkBaseStateAndRunToWorkPlace",
				atomCheckBaseState,
				atomRunToWorkPlace
			);
			// The courier's idleAssignee tree: sets run0, then takes either the base check or the
			// run to the work place.
			Node atomRunAsIdleInWP = new Sequence(SystemStrings.str_idleAssignee.String,
				new SetAnimation(SystemStrings.str_run0, false),
				atomSwitchIdleAndRun
			);
			Node atomCheckWorkPlaceDemolishedFromBase = new Sequence("checkWorkPlaceDemolishAtBase",
				new CheckDemolishNode(),
				new StopWorker(),
				new GetNearestBaseNode(NodeResult.Failure, true),
				new WaitTillPathFound(NodeResult.Running),
				new HideWorkerNode(true),
				new SimpleReturnToBaseNode(),
				new SetB3(SystemStrings.str_runToBase)
			);
			Node atomCheckWorkPlaceDemolishedFromWP = new Sequence("gotoWorkPlace",
				new FindPathToWorkPlaceNode(),
				new WaitTillPathFound(NodeResult.Running),
				new HideWorkerNode(true),
				new SetB3(SystemStrings.str_getBackToWorkPlace)
			);
			// After a package is dropped: if the work place is demolished, the courier is hidden
			// and goes to the nearest base; otherwise it paths back to the work place, also
			// hidden, and resumes getBackToWorkPlace.
			Node atomCheckWorkPlaceState = new Selector("checkWorkPlaceState",
				atomCheckWorkPlaceDemolishedFromBase,
				atomCheckWorkPlaceDemolishedFromWP
			);

			// Taken when the base the courier is carrying to is no longer alive. The courier
			// stops, a new nearest base is found (with false as GetNearestBaseNode's second
			// argument, as in waitForPackage), and it heads there. If this fails too,
			// carryStuffToBase fails for the pass.
			Node atomStopAndFindNewBase = new Sequence("stopAndFindNewBaseProd",
				new StopWorker(),
				new GetNearestBaseNode(NodeResult.Failure, false),
				new PlayAnimation(),
				new SimpleReturnToBaseNode(),
				new SetAnimation(SystemStrings.str_actorSequenceOnFinish, true)
			);
			Node atomParkingAnimation = new Selector("ifBaseForBagDestroyed",
				new IfBaseAliveNode(true),
				atomStopAndFindNewBase
			);
			// carryStuffToBase: on arrival the package is dropped, and checkWorkPlaceState chooses
			// between going home and going back to work.
			Node atomGetPackageAndRunHome = new Sequence("carryStuffToBase",
				atomParkingAnimation,
				new IfAtPlaceNode(),
				new HideWorkerNode(false),
				new DropPackage(),
				atomCheckWorkPlaceState
			);

			aiEngine.addCommonBTree(SystemStrings.str_idleAssignee, atomRunAsIdleInWP);
			aiEngine.addCommonBTree(SystemStrings.str_getBackToWorkPlace, atomCheckWorkPlace);
			aiEngine.addCommonBTree(str_checkProduction, atomRunToPackage);
			aiEngine.addCommonBTree(SystemStrings.str_carryStuffToBase, atomGetPackageAndRunHome);
		}

		/// <summary>
		/// Helicopter cycle. heliInit flies to the base's air point and switches to heliMoveToBase,
		/// which lands it. The tree registered as heliIdle waits for work and flies there,
		/// heliRunToWork works or aborts, and heliRunToBase lands and parks. The variable names
		/// differ from the registered names: heliIdle is registered as heliRunToBase, and
		/// heliWaitForWork as heliIdle.
		/// </summary>
		private static void registerHeliAI(AIEngine aiEngine)
		{
			// Takeoff: sets run0 and waits for it, plays the start sound, calls ChangeFPS with 30
			// and 2.5, and then rises from heli.base.park to heli.air.park.
			Node takeoff = new Sequence("heliTakeoff",
				new SetSequence(AIVar.THIS, AIVar.asValue(Str.create("run0"))),
				new WaitForSetSequence(AIVar.THIS, AIVar.asValue(Str.create("run0"))),
				new PlaySoundNode(AIVar.asValue(Str.create("heli_start"))),
				new ChangeFPS(AIVar.THIS, AIVar.asValue(30), AIVar.asValue(2.5f)),
				new TakeoffObject(AIVar.asValue(29), Str.create("heli.base.park"), Str.create("heli.air.park"), AIVar.asValue(2.5f))
			);
			// Landing steps shared by heliRunToBase and heliMoveToBase. Once at place, the heli
			// turns to parking.point.angle, plays the stop sound, lands on the current base from
			// heli.air.park to heli.base.park, calls ChangeFPS with 1, and waits for work1.
			Node correctOrientation = new Sequence("test1",
				new IfAtPlaceNode(),
				new SetOrientation(AIVar.THIS, new AIVar(new VariableProvider(), DataType.BlackBoard, Str.create("parking.point.angle")), AIVar.asValue(1)),
				new PlaySoundNode(AIVar.asValue(Str.create("heli_stop"))),
				new LandingOnObject(AIVar.CurrentBase, Str.create("heli.air.park"), Str.create("heli.base.park"), AIVar.asValue(2)),
				new ChangeFPS(AIVar.THIS, AIVar.asValue(1), AIVar.asValue(2.5f)),
				new SetSequence(AIVar.THIS, AIVar.asValue(Str.create("work1"))),
				new WaitForSetSequence(AIVar.THIS, AIVar.asValue(Str.create("work1"))));

			// GetWorkNode is passed Running here, where the worker trees pass Failure. The last
			// checkpoint is stored twice, with offset (0, 3) as heli.air.work and without it as
			// heli.base.work, and the path is reset to the air point alone.
			Node heliGetWork = new Sequence("heliGetWork",
				new GetWorkNode(NodeResult.Running),
				new AssignVariable(new AIVar(new VariableProvider(), DataType.LastCheckPoint, new Vector3(0, 3)), AIVar.fromBB("heli.air.work")),
				new AssignVariable(new AIVar(new VariableProvider(), DataType.LastCheckPoint), AIVar.fromBB("heli.base.work")),
				new ResetPathFollowComponent(),
				new AddCheckPoint(AIVar.fromBB("heli.air.work"), AIVar.asValue(29))
			);

			// Lands on the work target between the two work points, runs the role's unit of work,
			// then takes off from there with the same sound and FPS steps as takeoff.
			Node heliStartWork = new Sequence("heliStartWork",
				new LandingOnObject(AIVar.WorkOrderTarget, Str.create("heli.air.work"), Str.create("heli.base.work"), AIVar.asValue(2)),
				new UseB3Node(str_atomUnitOfWork),
				new SetSequence(AIVar.THIS, AIVar.asValue(Str.create("run0"))),
				new WaitForSetSequence(AIVar.THIS, AIVar.asValue(Str.create("run0"))),
				new PlaySoundNode(AIVar.asValue(Str.create("heli_start"))),
				new ChangeFPS(AIVar.THIS, AIVar.asValue(30), AIVar.asValue(2.5f)),
				new TakeoffObject(AIVar.asValue(29), Str.create("heli.base.work"), Str.create("heli.air.work"), AIVar.asValue(2.5f))
			);
			// Used when work is cancelled: the heli flies back to heli.air.park, and landing
			// happens later in heliRunToBase.
			Node heliReturnToNearestBase = new Sequence("heliReturnToNearestBase",
				new ResetPathFollowComponent(),
				new AddCheckPoint(AIVar.fromBB("heli.air.park"), AIVar.asValue(29)),
				new SetFollowFlagNode(true)
			);
			// Lands and parks, then switches to the tree registered as heliIdle.
			Node heliRunToBase = new Sequence("heliRunToBase",
				correctOrientation,
				new ParkAtBaseNode(),
				new SetB3(RescueTeamStrings.str_heliIdle)
			);
			// Unlike the worker's lookForWork, this proceeds when actorBagOnFinish compares true.
			// GetWorkNode then decides, and on success the heli switches to the heliIdle tree.
			Node heliLookForWork = new Sequence("heliLookForWork",
				new CompareVariable(AIVar.fromBB(SystemStrings.str_actorBagOnFinish), true, NodeResult.Success, NodeResult.Failure),
				new GetWorkNode(NodeResult.Failure),
				new SetB3(RescueTeamStrings.str_heliIdle)
			);
			Node heliIdle = new Selector("heliSel",
				heliLookForWork,
				heliRunToBase
			);
			// At the work place: the target is marked under construction, and the heli lands,
			// works and takes off. It is then routed back to heli.air.park, facing it, and
			// switches to heliRunToBase.
			Node heliWorkingNow = new Sequence("heliWorkingNow",
				new IfAtPlaceNode(),
				new SetUnderConstruction(AIVar.WorkOrderTarget),
				heliStartWork,
				new ResetPathFollowComponent(),
				new AddCheckPoint(AIVar.fromBB("heli.air.park"), AIVar.asValue(29)),
				new SetOrientationToPoint(AIVar.THIS, AIVar.fromBB("heli.air.park"), AIVar.asValue(1)),
				new SetFollowFlagNode(true),
				new SetB3(RescueTeamStrings.str_heliRunToBase));
			// When IfWorkCancelledNode succeeds, the heli stops, heads for its base air point with
			// status OutOfBase, and switches to heliRunToBase. Otherwise the selector tries
			// heliWorkingNow.
			Node heliRunToWork = new Sequence("heliRunToWork",
				new IfWorkCancelledNode(),
				new StopWorker(),
				heliReturnToNearestBase,
				new SetWorkerStatusNode(WorkerStatus.OutOfBase),
				new SetB3(RescueTeamStrings.str_heliRunToBase)
			);
			Node heliRunAndWork = new Selector("heliRunAndWork",
				heliRunToWork,
				heliWorkingNow
			);
			// Registered as heliIdle: get work, take off, turn to heli.air.work, follow the path,
			// then switch to heliRunToWork.
			Node heliWaitForWork = new Sequence("heliWaitForWork",
				heliGetWork,
				takeoff,
				new SetOrientationToPoint(AIVar.THIS, AIVar.fromBB("heli.air.work"), AIVar.asValue(1)),
				new SetFollowFlagNode(true),
				new SetB3(RescueTeamStrings.str_heliRunToWork)
			);
			// Lands on the base after heliInit's flight and binds heli#run0 to the entity. This
			// tree has no SetB3 step.
			Node heliMoveToBase = new Sequence("heliMoveToBase",
			  correctOrientation,
			  new BindEntity(AIVar.THIS, Str.create("heli#run0"))
			);
			aiEngine.addBTree(Str.create("heli"), Str.create("heliMoveToBase"), heliMoveToBase);
			// Run first for a heli. It sets altitude 3 and takes parking.point.angle from the
			// current base's parking.point orientation. heli.air.park is the base parking point
			// with offset (0, 3, 0), and heli.base.park is the point itself. The base landings and
			// takeoffs read these keys.
			Node heliInit = new Sequence("heliInit",
				new AssignVariable(AIVar.asValue(3), new AIVar(new VariableProvider(), DataType.Altitude)),
				new AssignVariable(new AIVar(new VariableProvider(ProviderType.CurrentBase), DataType.OrientationAngle, Str.create("parking.point")), new AIVar(new VariableProvider(), DataType.BlackBoard, Str.create("parking.point.angle"))),
				new AssignVariable(new AIVar(new VariableProvider(), DataType.CurrentBaseParkingPoint, new Vector3(0, 3, 0)), new AIVar(new VariableProvider(), DataType.BlackBoard, Str.create("heli.air.park"))),
				new AssignVariable(new AIVar(new VariableProvider(), DataType.CurrentBaseParkingPoint), new AIVar(new VariableProvider(), DataType.BlackBoard, Str.create("heli.base.park"))),
				new AddCheckPoint(AIVar.fromBB("heli.air.park"), AIVar.asValue(29)),
				new SetFollowFlagNode(true),
				new SetB3(Str.create("heliMoveToBase"))
			);
			aiEngine.addBTree(Str.create("heli"), Str.create("heliInit"), heliInit);
			aiEngine.addCommonBTree(RescueTeamStrings.str_heliRunToBase, heliIdle);
			aiEngine.addCommonBTree(RescueTeamStrings.str_heliRunToWork, heliRunAndWork);
			aiEngine.addCommonBTree(RescueTeamStrings.str_heliIdle, heliWaitForWork);

			// Heli override of pathFollowing: sets altitude to 3 before handing over to the common
			// path follower with an empty role.
			Node atomPathFollowingHeli = new Sequence("heliPathFollowing",
				new AssignVariable(AIVar.asValue(3), new AIVar(new VariableProvider(), DataType.Altitude)),
				new SetB3(SystemStrings.str_pathFollowing, Str.Empty)
			);
			aiEngine.addBTree(Str.create("heli"), SystemStrings.str_pathFollowing, atomPathFollowingHeli);
		}

		/// <summary>
		/// Gives the roles cranemachine, buldozer, mediccar, policecar and firemachine the same
		/// three tree objects. The first is a runToWork that initialises once and opens the
		/// creator's doors before the common runToWork. The second is an afterParking that closes
		/// them before the common afterParking. The third is a findNearestWorker that searches from
		/// the creator's porch.
		/// </summary>
		private static void registerTechAI(AIEngine aiEngine)
		{
			// The path search starts from the creator's porch instead of the entity's own pivot,
			// which the common findNearestWorker uses; the rest matches that tree.
			Node findNearestTech = new Sequence("findNearestTech",
				new AssignVariable(new AIVar(new VariableProvider(ProviderType.Creator), DataType.Porch), AIVar.fromBB(AILibrary.str_pathFindingStart)),
				new FindPathToTargetNode(AILibrary.str_pathFindingStart),
				new WaitTillPathFound(NodeResult.Running),
				new FireEvent(SystemStrings.str_pathFinding_request, new AIVar(new VariableProvider(), DataType.BlackBoard, SystemStrings.str_pathFinding_request)),
				new SetB3(SystemStrings.str_emptyBrain)
			);
			// The door animation is skipped when gates.opened is already true, or when
			// ExistsVariableInBB, checking the creator for openDoorSequence, yields Success.
			// Otherwise the animation is played on the creator and waited for, and gates.opened is
			// set so that the next run does not replay it.
			Node openGates = new Selector("openGates",
				new Selector("openGates.selector",
					new CompareVariable(AIVar.asValue(true), AIVar.fromBB("gates.opened"), NodeResult.Success, NodeResult.Failure),
					new ExistsVariableInBB(new EntityFromBB(SystemStrings.str_creator), Str.create("openDoorSequence"), NodeResult.Failure, NodeResult.Success),
					new Sequence("openGates.Sequence",
						new SetSequence(new EntityFromBB(SystemStrings.str_creator), new EntityFromBB(SystemStrings.str_creator), Str.create("openDoorSequence")),
						new WaitForSetSequence(new EntityFromBB(SystemStrings.str_creator), new EntityFromBB(SystemStrings.str_creator), Str.create("openDoorSequence")),
						new AssignVariable(AIVar.asValue(true), AIVar.fromBB("gates.opened"))
					)
				)
			);
			// Clears gates.opened so that the next openGates plays the doors again, and sets
			// pathFinding.useExactPath. It starts closeDoorSequence on the creator unless
			// ExistsVariableInBB yields Success first; the closing is not waited for.
			Node closeGates = new Sequence("closeGates",
				new AssignVariable(AIVar.asValue(false), AIVar.fromBB("gates.opened")),
				new AssignVariable(AIVar.asValue(true), AIVar.fromBB("pathFinding.useExactPath")),
				new Selector("closeGates.selector",
					new ExistsVariableInBB(new EntityFromBB(SystemStrings.str_creator), Str.create("closeDoorSequence"), NodeResult.Failure, NodeResult.Success),
					new SetSequence(new EntityFromBB(SystemStrings.str_creator), new EntityFromBB(SystemStrings.str_creator), Str.create("closeDoorSequence"))
				)
			);
			// One-time setup: copies the creator's camera orientation and sets usePorch on the
			// creator. It writes this entity's pivot to the creator's workerPosition, and the
			// creator's porch to its porchPosition and to this entity's pathFindingStart. It ends
			// by setting techInitVariables, so the init once selector skips it from then on.
			Node atomInitVariables = new Sequence("techInitVariables",
				new CopyCameraOrientation(new EntityFromBB(SystemStrings.str_creator), AIVar.THIS),
				new AssignVariable(AIVar.asValue(true), AIVar.fromBB(ProviderType.Creator, "pathFinding.usePorch")),
				new AssignVariable(new AIVar(new VariableProvider(), DataType.Pivot), new AIVar(new VariableProvider(ProviderType.Creator), DataType.BlackBoard, Str.create("workerPosition"))),
				new AssignVariable(
					new AIVar(new VariableProvider(ProviderType.Creator), DataType.Porch),
					new AIVar(new VariableProvider(ProviderType.Creator), DataType.BlackBoard, Str.create("porchPosition"))
				),
				new AssignVariable(
					new AIVar(new VariableProvider(ProviderType.Creator), DataType.Porch),
					AIVar.fromBB(AILibrary.str_pathFindingStart)
				),
				new AssignVariable(AIVar.asValue(true), AIVar.fromBB("techInitVariables"))
			);
			// techRunWork: the init once selector runs techInitVariables only while that flag does
			// not compare true. The gates then open, and control goes to the common runToWork
			// through the empty role.
			Node atomRunWork = new Sequence("techRunWork",
				new Selector("init once",
					new CompareVariable(AIVar.asValue(true), AIVar.fromBB("techInitVariables"), NodeResult.Success, NodeResult.Failure),
					atomInitVariables
				),
				openGates,
				new SetB3(SystemStrings.str_runToWork, Str.Empty)
			);
			// Closes the gates, then runs the shared _afterParking node, so the vehicle still ends
			// in idle.
			Node atomParking = new Sequence("techParking",
				closeGates,
				_afterParking
			);
			aiEngine.addBTree(RescueTeamStrings.str_cranemachine, SystemStrings.str_runToWork, atomRunWork);
			aiEngine.addBTree(RescueTeamStrings.str_cranemachine, SystemStrings.str_afterParking, atomParking);
			aiEngine.addBTree(RescueTeamStrings.str_cranemachine, SystemStrings.str_findNearestWorker, findNearestTech);

			aiEngine.addBTree(RescueTeamStrings.str_buldozer, SystemStrings.str_runToWork, atomRunWork);
			aiEngine.addBTree(RescueTeamStrings.str_buldozer, SystemStrings.str_afterParking, atomParking);
			aiEngine.addBTree(RescueTeamStrings.str_buldozer, SystemStrings.str_findNearestWorker, findNearestTech);

			aiEngine.addBTree(RescueTeamStrings.str_mediccar, SystemStrings.str_runToWork, atomRunWork);
			aiEngine.addBTree(RescueTeamStrings.str_mediccar, SystemStrings.str_afterParking, atomParking);
			aiEngine.addBTree(RescueTeamStrings.str_mediccar, SystemStrings.str_findNearestWorker, findNearestTech);

			aiEngine.addBTree(RescueTeamStrings.str_policecar, SystemStrings.str_runToWork, atomRunWork);
			aiEngine.addBTree(RescueTeamStrings.str_policecar, SystemStrings.str_afterParking, atomParking);
			aiEngine.addBTree(RescueTeamStrings.str_policecar, SystemStrings.str_findNearestWorker, findNearestTech);

			aiEngine.addBTree(RescueTeamStrings.str_firemachine, SystemStrings.str_runToWork, atomRunWork);
			aiEngine.addBTree(RescueTeamStrings.str_firemachine, SystemStrings.str_afterParking, atomParking);
			aiEngine.addBTree(RescueTeamStrings.str_firemachine, SystemStrings.str_findNearestWorker, findNearestTech);
		}

		/// <summary>
		/// Dog lifeguard overrides. Its path-following step reacts to terrain changes. Its unit of
		/// work splits into a water rescue, which brings the target back, and the usual work. The
		/// water rescue switches to dogRescueOnWater, which is the same path-following selector, so
		/// the rescue ends when the second terrain change is seen.
		/// </summary>
		private static void registerDogAI(AIEngine aiEngine)
		{
			// Branch for IfTerrainTypeChangedNode given (Water, None): sets the speed coefficient
			// to 0.3 and plays work3.
			Node atomWaterAhead = new Sequence("dogWaterAhead",
				new IfTerrainTypeChangedNode(AIVar.THIS, TerrainType.Water, TerrainType.None),
				new SetSpeedCoefficient(AIVar.THIS, AIVar.asValue(0.3f)),
				new SetSequence(AIVar.THIS, AIVar.asValue(Str.create("work3")))
			);
			// Branch for the change given as (None, Water). The speed coefficient goes back to 1
			// with run0, the target is detached from anchor, and the work is counted with its
			// after-work actions. A work4 pause follows with following off, then run0 and
			// runToBase.
			Node atomWaterBehind = new Sequence("dogWaterBehind",
				new IfTerrainTypeChangedNode(AIVar.THIS, TerrainType.None, TerrainType.Water),
				new SetSpeedCoefficient(AIVar.THIS, AIVar.asValue(1f)),
				new SetSequence(AIVar.THIS, AIVar.asValue(Str.create("run0"))),
				new DetachFromSlot(AIVar.THIS, AIVar.WorkOrderTarget, AIVar.asValue(Str.create("anchor"))),
				new UnitWorkNode(),
				new DoWorkerActionsAfterWork(),
				new Delay(250),
				new SetFollowFlagNode(false),
				new SetSequence(AIVar.THIS, AIVar.asValue(Str.create("work4"))),
				new Delay(1000),
				new SetFollowFlagNode(true),
				new SetSequence(AIVar.THIS, AIVar.asValue(Str.create("run0"))),
				new SetB3(SystemStrings.str_runToBase)
			);
			// AlwaysSuccess comes last so that the dog's path-following step does not fail when
			// neither change is seen. Otherwise the runToWork and runToBase sequences that follow
			// UseB3Node would stop there.
			Node atomPathFollowingDog = new Selector("dogPathFollowingFeatures",
				atomWaterAhead,
				atomWaterBehind,
				new AlwaysSuccess(null)
			);
			// dogRescueOnWater is the same selector wrapped in a one-child sequence, run while the
			// dog brings the target back to base.
			Node atomStartWorkDog = new Sequence("startWork",
				atomPathFollowingDog);
			aiEngine.addBTree(RescueTeamStrings.str_doglifeguard, Str.create("dogRescueOnWater"), atomStartWorkDog);

			// Taken when the dog stands on water at the work place. The target is attached at
			// anchor with offset (0, -0.34, 0), the path is reset and replaced by the way to the
			// nearest base, and dogRescueOnWater watches the trip.
			Node atomWaterWork = new Sequence("dogWaterWork",
				new CheckTerrainTypeNode(AIVar.THIS, TerrainType.Water),
				new AttachToSlot(AIVar.THIS, AIVar.WorkOrderTarget, AIVar.asValue("anchor"), new Vector3(0, -0.34f, 0)),
				new ResetPathFollowComponent(),
				new GetNearestBaseNode(NodeResult.Failure, true),
				new WaitTillPathFound(NodeResult.Running),
				new SimpleReturnToBaseNode(),
				new SetB3(Str.create("dogRescueOnWater"))
			);
			// Otherwise the dog works in place, walks home with run0, and switches to runToBase.
			Node atomUsualWork = new Sequence("dogUsualWork",
				new UnitWorkNode(),
				new DoWorkerActionsAfterWork(),
				new SimpleReturnToBaseNode(),
				new SetSequence(AIVar.THIS, AIVar.asValue("run0")),
				new SetB3(SystemStrings.str_runToBase)
			);
			Node atomUnitOfWorkDog = new Sequence("dogUnitOfWork",
				new WorkerArrivedToWork(),
				new WorkerWaitAllWorkersToWork(),
				new Selector("dogUnitOfWork.selector",
					atomWaterWork,
					atomUsualWork
				)
			);
			aiEngine.addBTree(RescueTeamStrings.str_doglifeguard, Str.create("atomPathFollowing"), atomPathFollowingDog);
			aiEngine.addBTree(RescueTeamStrings.str_doglifeguard, str_atomUnitOfWork, atomUnitOfWorkDog);
		}

		/// <summary>
		/// Boat unit of work: oil slicks get a biocleaner helper, and other targets get the usual
		/// work. The boat and its biocleaner share the biocleaner's state key. The biocleaner
		/// writes atWork on arrival, the boat writes gohome after UnitWorkNode, and the biocleaner
		/// writes atBoat when it is back, after which the boat destroys it.
		/// </summary>
		private static void registerBoatAI(AIEngine aiEngine)
		{
			// Runs only when the work target's mesh animator name is oilslick. The new biocleaner
			// is placed at the boat's pivot and given boatPosition, targetPosition and
			// targetEntity before its brain is inserted, because its first tree reads
			// targetPosition at once. The boat holds in Running while waiting for atWork and then
			// for atBoat.
			Node atomBoatOilCycle = new Sequence("boatOilWork",
				new CompareVariable(new AIVar(new VariableProvider(ProviderType.WorkOrderTarget), DataType.MeshAnimatorName), AIVar.asValue(Str.create("oilslick")), NodeResult.Success, NodeResult.Failure),
				new CreateNewEntityNode(AIVar.asValue(Str.create("biocleaner")), AIVar.asValue(29), AIVar.asValue(true)),
				new AssignVariable(
					new AIVar(new VariableProvider(), DataType.Pivot),
					new AIVar(new VariableProvider(ProviderType.NewEntity), DataType.LocalPosition)
				),
				new AssignVariable(
					new AIVar(new VariableProvider(), DataType.Pivot),
					AIVar.fromBB(ProviderType.NewEntity, str_boatPosition)
				),
				new AssignVariable(
					new AIVar(new VariableProvider(ProviderType.WorkOrderTarget), DataType.Pivot),
					AIVar.fromBB(ProviderType.NewEntity, str_targetPosition)
				),
				new AssignVariable(
					new AIVar(new VariableProvider(ProviderType.WorkOrderTarget), DataType.Provider),
					AIVar.fromBB(ProviderType.NewEntity, str_targetEntity)
				),
				new InsertBrainNode(AIVar.NewEntity, AIVar.asValue(Str.create("biocleaner")), AIVar.asValue(Str.create("biocleaner"))),
				new CompareVariable(
					AIVar.fromBB(ProviderType.NewEntity, Str.create("state")),
					Str.create("atWork"),
					NodeResult.Success,
					NodeResult.Running
				),
				new UnitWorkNode(),
				new DoWorkerActionsAfterWork(),
				new AssignVariable(
					AIVar.asValue("gohome"),
					AIVar.fromBB(ProviderType.NewEntity, "state")
				),
				new CompareVariable(
					AIVar.fromBB(ProviderType.NewEntity, Str.create("state")),
					Str.create("atBoat"),
					NodeResult.Success,
					NodeResult.Running
				),
				new DestroyEntityNode(AIVar.NewEntity),
				new SimpleReturnToBaseNode(),
				new SetSequence(AIVar.THIS, AIVar.asValue(Str.create("run0")))
			);
			// Non-oil targets: work, after-work actions, and return to base with run0.
			Node atomUsualWork = new Sequence("boatUsualWork",
				new UnitWorkNode(),
				new DoWorkerActionsAfterWork(),
				new SimpleReturnToBaseNode(),
				new SetSequence(AIVar.THIS, AIVar.asValue(Str.create("run0")))
			);
			// bioCleanerGotoBoat: once back at boatPosition, the biocleaner writes atBoat, which
			// releases the boat's last wait, and switches to emptyBrain.
			Node atomPathFollowing = new Sequence("pathFollowing",
				new IfAtPlaceNode(),
				new AssignVariable(AIVar.asValue("atBoat"), AIVar.fromBB("state")),
				new SetB3(SystemStrings.str_emptyBrain)
			);
			GameContext.aiEngine.addCommonBTree(Str.create("bioCleanerGotoBoat"), atomPathFollowing);

			// bioCleanerGotoWork: on arrival, marks targetEntity under construction, writes
			// atWork, plays work1, and holds in Running until the boat sets state to gohome. It
			// then plays work0 and heads back to boatPosition.
			Node atomWorkPath = new Sequence("pathFollowing",
				new IfAtPlaceNode(),
				new SetUnderConstruction(AIVar.fromBB(str_targetEntity)),
				new AssignVariable(AIVar.asValue("atWork"), AIVar.fromBB("state")),
				new SetSequence(AIVar.THIS, AIVar.asValue(Str.create("work1"))),
				new CompareVariable(AIVar.fromBB(Str.create("state")), Str.create("gohome"), NodeResult.Success, NodeResult.Running),
				new SetSequence(AIVar.THIS, AIVar.asValue(Str.create("work0"))),
				new ResetPathFollowComponent(),
				new AddCheckPoint(AIVar.fromBB(str_boatPosition), AIVar.asValue(29)),
				new SetFollowFlagNode(true),
				new SetB3(Str.create("bioCleanerGotoBoat"))
			);
			GameContext.aiEngine.addCommonBTree(Str.create("bioCleanerGotoWork"), atomWorkPath);
			// The biocleaner's own tree, named in InsertBrainNode: path to targetPosition, then
			// switch to bioCleanerGotoWork.
			Node atomUnitOfWork = new Sequence("bioCleaner",
				new ResetPathFollowComponent(),
				new AddCheckPoint(AIVar.fromBB(str_targetPosition), AIVar.asValue(29)),
				new SetFollowFlagNode(true),
				new SetB3(Str.create("bioCleanerGotoWork"))
			);
			aiEngine.addBTree(Str.create("biocleaner"), Str.create("biocleaner"), atomUnitOfWork);

			// Both branches start after all workers arrive. For other targets the oil branch fails
			// at its first compare, and the selector falls through to the usual work.
			Node atomUnitOfWorkBoat = new Sequence("boatUnitOfWork",
				new WorkerArrivedToWork(),
				new WorkerWaitAllWorkersToWork(),
				new Selector("boatUnitOfWork.selector",
					atomBoatOilCycle,
					atomUsualWork
				)
			);
			aiEngine.addBTree(Str.create("boat"), str_atomUnitOfWork, atomUnitOfWorkBoat);
		}

		/// <summary>
		/// The police car's unit of work uses three spawned units and a bandit. They coordinate
		/// through the car's state key, since the car is the Creator of what it spawns, and through
		/// the copter unit's own state key. The car waits for bandit.found, written by the
		/// omonWithCopter unit on reaching the target. The car's gotocar then releases all three
		/// units, and the bandit's gohome releases the car.
		/// </summary>
		private static void registerPoliceAI(AIEngine aiEngine)
		{
			// omonDrone tree: at speed coefficient 0.5 and after a delay, stores heli.base.park
			// (its pivot) and heli.air.park (the pivot with offset (0, 2)), and takes off. It
			// flies the loadDroneTrack circuit, returns to the air point, lands on its creator,
			// and writes drone.completed into the creator's state.
			Node atomParkingAnimation = new Sequence("omonDrone",
				new SetSpeedCoefficient(AIVar.THIS, AIVar.asValue(0.5f)),
				new Delay(1000),
				new AssignVariable(
					new AIVar(new VariableProvider(), DataType.Pivot),
					AIVar.fromBB("heli.base.park")),
				new AssignVariable(
					new AIVar(new VariableProvider(), DataType.Pivot, new Vector3(0, 2)),
					AIVar.fromBB("heli.air.park")),
				new TakeoffObject(AIVar.asValue(29), Str.create("heli.base.park"), Str.create("heli.air.park"), AIVar.asValue(2.5f)),
				loadDroneTrack(),
				new ResetPathFollowComponent(),
				new AddCheckPoint(AIVar.fromBB("heli.air.park"), AIVar.asValue(29)),
				new SetFollowFlagNode(true),
				new ResultModificator(new IfAtPlaceNode(), NodeResult.Success, NodeResult.Running, NodeResult.Running),
				new LandingOnObject(AIVar.Creator, Str.create("heli.air.park"), Str.create("heli.base.park"), AIVar.asValue(2)),
				new AssignVariable(AIVar.asValue("drone.completed"), AIVar.fromBB(ProviderType.Creator, "state")),
				new SetB3(SystemStrings.str_emptyBrain)
			);
			// omonWithCopterLookAtDrone: the unit faces the drone on each pass and fails while its
			// own state is not drone.completed. It then destroys the drone, heads for its
			// creator's work target, and writes find.bandit to the car. On arrival it stops, faces
			// the car and writes bandit.found. After the car's gotocar, it walks to within 1 of
			// the car and destroys itself.
			Node atomLookAtDrone = new Sequence("omonWithCopterLookAtDrone",
				new SetOrientationToPoint(AIVar.THIS, new AIVar(new VariableProvider(ProviderType.NewEntity), DataType.Pivot), AIVar.asValue(0.1f)),
				new CompareVariable(AIVar.fromBB(Str.create("state")), Str.create("drone.completed"), NodeResult.Success, NodeResult.Failure),
				new DestroyEntityNode(AIVar.NewEntity),
				new ResetPathFollowComponent(),
				new AddCheckPoint(new AIVar(new VariableProvider(ProviderType.Creator, null, new VariableProvider(ProviderType.WorkOrderTarget)), DataType.Pivot), null),
				new AssignVariable(AIVar.asValue("run0"), new AIVar(new VariableProvider(), DataType.SequenceName)),
				new SetFollowFlagNode(true),
				new AssignVariable(AIVar.asValue("find.bandit"), AIVar.fromBB(ProviderType.Creator, "state")),
				new ResultModificator(new IfAtPlaceNode(), NodeResult.Success, NodeResult.Running, NodeResult.Running),
				new SetActive(false),
				new SetOrientationToPoint(AIVar.THIS, new AIVar(new VariableProvider(ProviderType.Creator), DataType.Pivot), AIVar.asValue(0.1f)),
				new AssignVariable(AIVar.asValue("bandit.found"), AIVar.fromBB(ProviderType.Creator, "state")),
				new CompareVariable(AIVar.fromBB(ProviderType.Creator, Str.create("state")), Str.create("gotocar"), NodeResult.Success, NodeResult.Running),
				new SetActive(true),
				new ResetPathFollowComponent(),
				new AddCheckPointAtDistance(new AIVar(new VariableProvider(ProviderType.Creator), DataType.Pivot), 1f),
				new SetFollowFlagNode(true),
				new ResultModificator(new IfAtPlaceNode(), NodeResult.Success, NodeResult.Running, NodeResult.Running),
				new DestroyEntityNode(AIVar.THIS)
			);
			// omonWithCopter: faces the car and plays work0. It spawns an omonDrone, stores the
			// car in the drone's omonCar key, and places the drone at the car's pivot. It then
			// hands over to omonWithCopterLookAtDrone.
			Node atomPoliceWork = new Sequence("omonWithCopter",
				new SetOrientationToPoint(AIVar.THIS, new AIVar(new VariableProvider(ProviderType.Creator), DataType.Pivot), AIVar.asValue(1)),
				new AssignVariable(AIVar.asValue("work0"), new AIVar(new VariableProvider(), DataType.SequenceName)),
				new Delay(1000),
				new CreateNewEntityNode("omonDrone", AIVar.asValue(29), true),
				new AssignVariable(new AIVar(new VariableProvider(ProviderType.Creator), DataType.Provider), AIVar.fromBB(ProviderType.NewEntity, "omonCar")),
				new InsertBrainNode(AIVar.NewEntity, AIVar.asValue("omonDrone"), AIVar.asValue("omonDrone")),
				new AssignVariable(new AIVar(new VariableProvider(ProviderType.Creator), DataType.Pivot), new AIVar(new VariableProvider(ProviderType.NewEntity), DataType.LocalPosition)),
				new SetB3(Str.create("omonWithCopterLookAtDrone"))
			);
			// omonAtaman: after a delay, shows idle2 facing the car until the car's state is
			// find.bandit. It then runs to the car's work target, stops there facing the car,
			// waits for gotocar, reactivates and switches to emptyBrain; unlike the copter unit,
			// it is not destroyed here.
			Node atomAtaman = new Sequence("omonAtaman",
				new Delay(1000),
				new AssignVariable(AIVar.asValue("idle2"), new AIVar(new VariableProvider(), DataType.SequenceName)),
				new SetOrientationToPoint(AIVar.THIS, new AIVar(new VariableProvider(ProviderType.Creator), DataType.Pivot), AIVar.asValue(1)),
				new CompareVariable(AIVar.fromBB(ProviderType.Creator, Str.create("state")), Str.create("find.bandit"), NodeResult.Success, NodeResult.Running),
				new AddCheckPoint(new AIVar(new VariableProvider(ProviderType.Creator, null, new VariableProvider(ProviderType.WorkOrderTarget)), DataType.Pivot), null),
				new AssignVariable(AIVar.asValue("run0"), new AIVar(new VariableProvider(), DataType.SequenceName)),
				new SetFollowFlagNode(true),
				new ResultModificator(new IfAtPlaceNode(), NodeResult.Success, NodeResult.Running, NodeResult.Running),
				new SetActive(false),
				new SetOrientationToPoint(AIVar.THIS, new AIVar(new VariableProvider(ProviderType.Creator), DataType.Pivot), AIVar.asValue(0.1f)),
				new CompareVariable(AIVar.fromBB(ProviderType.Creator, Str.create("state")), Str.create("gotocar"), NodeResult.Success, NodeResult.Running),
				new SetActive(true),
				new SetB3(SystemStrings.str_emptyBrain)
			);
			// omonHolop: the same steps as omonAtaman, without the opening delay and idle2.
			Node atomHolop = new Sequence("omonHolop",
				new SetOrientationToPoint(AIVar.THIS, new AIVar(new VariableProvider(ProviderType.Creator), DataType.Pivot), AIVar.asValue(1)),
				new CompareVariable(AIVar.fromBB(ProviderType.Creator, Str.create("state")), Str.create("find.bandit"), NodeResult.Success, NodeResult.Running),
				new AddCheckPoint(new AIVar(new VariableProvider(ProviderType.Creator, null, new VariableProvider(ProviderType.WorkOrderTarget)), DataType.Pivot), null),
				new AssignVariable(AIVar.asValue("run0"), new AIVar(new VariableProvider(), DataType.SequenceName)),
				new SetFollowFlagNode(true),
				new ResultModificator(new IfAtPlaceNode(), NodeResult.Success, NodeResult.Running, NodeResult.Running),
				new SetActive(false),
				new SetOrientationToPoint(AIVar.THIS, new AIVar(new VariableProvider(ProviderType.Creator), DataType.Pivot), AIVar.asValue(0.1f)),
				new CompareVariable(AIVar.fromBB(ProviderType.Creator, Str.create("state")), Str.create("gotocar"), NodeResult.Success, NodeResult.Running),
				new SetActive(true),
				new SetB3(SystemStrings.str_emptyBrain)
			);
			// bandit: with speed coefficient 0.3 and run0, heads to within 1 of its creator's
			// pivot, stops, and after a delay writes gohome into the car's state.
			Node atomForWorker = new Sequence("bandit",
				new SetSpeedCoefficient(AIVar.THIS, AIVar.asValue(0.3f)),
				new AssignVariable(AIVar.asValue("run0"), new AIVar(new VariableProvider(), DataType.SequenceName)),
				new AddCheckPointAtDistance(new AIVar(new VariableProvider(ProviderType.Creator), DataType.Pivot), 1f),
				new SetFollowFlagNode(true),
				new ResultModificator(new IfAtPlaceNode(), NodeResult.Success, NodeResult.Running, NodeResult.Running),
				new SetActive(false),
				new Delay(1000),
				new AssignVariable(AIVar.asValue("gohome"), AIVar.fromBB(ProviderType.Creator, "state")),
				new SetB3(SystemStrings.str_emptyBrain)
			);

			aiEngine.addBTree(Str.create("omonDrone"), Str.create("omonDrone"), atomParkingAnimation);
			aiEngine.addBTree(Str.create("omon"), Str.create("omonAtaman"), atomAtaman);
			aiEngine.addBTree(Str.create("omon"), Str.create("omonHolop"), atomHolop);
			aiEngine.addBTree(Str.create("omon"), Str.create("omonWithCopter"), atomPoliceWork);
			aiEngine.addBTree(Str.create("omon"), Str.create("omonWithCopterLookAtDrone"), atomLookAtDrone);

			aiEngine.addBTree(Str.create("bandit"), Str.create("bandit"), atomForWorker);

			// The three units are spawned one by one at the car's slot points man3, man1 and man2.
			// Each is stored in the car's blackboard under its slot name and started as
			// omonWithCopter, omonHolop or omonAtaman. After bandit.found and a delay, the bandit
			// is placed at the work target, attached through the units stored under man1 and man2,
			// and started. The car then writes gotocar and waits for gohome before destroying the
			// bandit and finishing the work.
			Node atomUnitOfWorkScum = new Sequence("scumUnitOfWork",
			  new WorkerArrivedToWork(),
			  new WorkerWaitAllWorkersToWork(),
			  new Delay(250),
			  new AssignVariable(AIVar.asValue("work1"), new AIVar(new VariableProvider(), DataType.SequenceName)),
			  new Delay(250),
			  new CreateNewEntityNode("omon", new AIVar(new VariableProvider(), DataType.Layer), true),
			  new AssignVariable(new AIVar(new VariableProvider(), DataType.SlotPoint, Str.create("man3")), new AIVar(new VariableProvider(ProviderType.NewEntity), DataType.LocalPosition)),
			  new AssignVariable(new AIVar(new VariableProvider(ProviderType.NewEntity), DataType.Provider), AIVar.fromBB("man3")),
			  new InsertBrainNode(AIVar.NewEntity, AIVar.asValue("omon"), AIVar.asValue("omonWithCopter")),
			  new Delay(250),
			  new CreateNewEntityNode("omon", new AIVar(new VariableProvider(), DataType.Layer), true),
			  new AssignVariable(new AIVar(new VariableProvider(), DataType.SlotPoint, Str.create("man1")), new AIVar(new VariableProvider(ProviderType.NewEntity), DataType.LocalPosition)),
			  new AssignVariable(new AIVar(new VariableProvider(ProviderType.NewEntity), DataType.Provider), AIVar.fromBB("man1")),
			  new InsertBrainNode(AIVar.NewEntity, AIVar.asValue("omon"), AIVar.asValue("omonHolop")),
			  new Delay(250),
			  new CreateNewEntityNode("omon", new AIVar(new VariableProvider(), DataType.Layer), true),
			  new AssignVariable(new AIVar(new VariableProvider(), DataType.SlotPoint, Str.create("man2")), new AIVar(new VariableProvider(ProviderType.NewEntity), DataType.LocalPosition)),
			  new AssignVariable(new AIVar(new VariableProvider(ProviderType.NewEntity), DataType.Provider), AIVar.fromBB("man2")),
			  new InsertBrainNode(AIVar.NewEntity, AIVar.asValue("omon"), AIVar.asValue("omonAtaman")),
			  new CompareVariable(AIVar.fromBB(Str.create("state")), Str.create("bandit.found"), NodeResult.Success, NodeResult.Running),
			  new Delay(2000),
			  new CreateNewEntityNode("bandit", new AIVar(new VariableProvider(), DataType.Layer), true),
			  new AttachToSlot(AIVar.NewEntity, new EntityFromBB(Str.create("man1")), Str.create("man1"), default(Vector3)),
			  new AttachToSlot(AIVar.NewEntity, new EntityFromBB(Str.create("man2")), Str.create("man2"), default(Vector3)),
			  new AssignVariable(new AIVar(new VariableProvider(ProviderType.WorkOrderTarget), DataType.Pivot), new AIVar(new VariableProvider(ProviderType.NewEntity), DataType.LocalPosition)),
			  new InsertBrainNode(AIVar.NewEntity, AIVar.asValue("bandit"), AIVar.asValue("bandit")),
			  new AssignVariable(AIVar.asValue("gotocar"), AIVar.fromBB("state")),
			  new CompareVariable(AIVar.fromBB(Str.create("state")), Str.create("gohome"), NodeResult.Success, NodeResult.Running),
			  new DestroyEntityNode(AIVar.NewEntity),
			  new Delay(500),
			  new AssignVariable(AIVar.asValue("work0"), new AIVar(new VariableProvider(), DataType.SequenceName)),
			  new Delay(500),
			  new UnitWorkNode(),
			  new DoWorkerActionsAfterWork(),
			  new SimpleReturnToBaseNode(),
			  new SetSequence(AIVar.THIS, AIVar.asValue(Str.create("run0")))
			);

			aiEngine.addBTree(Str.create("policecar"), str_atomUnitOfWork, atomUnitOfWorkScum);
		}

		/// <summary>
		/// Idle animation lists per role, each entry with the same second argument 1. The vehicle
		/// roles list work sequences here, where the people list idle ones.
		/// </summary>
		private static void registerIdleAnimations()
		{
			PlayAnimation.registerIdleAnimations(
				Str.create("worker"),
				new Animation(Str.create("idle0"), 1),
				new Animation(Str.create("idle1"), 1)
			);
			PlayAnimation.registerIdleAnimations(
				RescueTeamStrings.str_doglifeguard,
				new Animation(Str.create("idle0"), 1),
				new Animation(Str.create("idle1"), 1)
			);
			PlayAnimation.registerIdleAnimations(
				RescueTeamStrings.str_doglifeguard,
				new Animation(Str.create("idle0"), 1),
				new Animation(Str.create("idle1"), 1)
			);
			PlayAnimation.registerIdleAnimations(
				Str.create("veterinarian"),
				new Animation(Str.create("idle0"), 1),
				new Animation(Str.create("idle1"), 1)
			);
			PlayAnimation.registerIdleAnimations(
				Str.create("patrol"),
				new Animation(Str.create("idle0"), 1),
				new Animation(Str.create("idle1"), 1),
				new Animation(Str.create("idle2"), 1),
				new Animation(Str.create("idle3"), 1)
			);
			PlayAnimation.registerIdleAnimations(
				Str.create("sapper"),
				new Animation(Str.create("idle0"), 1)
			);
			PlayAnimation.registerIdleAnimations(
				Str.create("ranger"),
				new Animation(Str.create("idle0"), 1),
				new Animation(Str.create("idle1"), 1),
				new Animation(Str.create("idle2"), 1)
			);
			PlayAnimation.registerIdleAnimations(
				Str.create("policecar"),
				new Animation(Str.create("work0"), 1),
				new Animation(Str.create("work2"), 1)
			);
			PlayAnimation.registerIdleAnimations(
				Str.create("fireman"),
				new Animation(Str.create("idle0"), 1),
				new Animation(Str.create("idle2"), 1)
			);
			PlayAnimation.registerIdleAnimations(
				Str.create("firehotshot"),
				new Animation(Str.create("idle0"), 1),
				new Animation(Str.create("idle1"), 1),
				new Animation(Str.create("idle2"), 1)
			);
			PlayAnimation.registerIdleAnimations(
				Str.create("firemantrainee"),
				new Animation(Str.create("idle0"), 1),
				new Animation(Str.create("idle1"), 1),
				new Animation(Str.create("idle2"), 1)
			);
			PlayAnimation.registerIdleAnimations(
				Str.create("firemachine"),
				new Animation(Str.create("work0"), 1),
				new Animation(Str.create("work2"), 1)
			);
			PlayAnimation.registerIdleAnimations(
				Str.create("cranemachine"),
				new Animation(Str.create("work0"), 1)
			);
			PlayAnimation.registerIdleAnimations(
				Str.create("buldozer"),
				new Animation(Str.create("work0"), 1)
			);
			PlayAnimation.registerIdleAnimations(
				Str.create("therapist"),
				new Animation(Str.create("idle0"), 1),
				new Animation(Str.create("idle1"), 1),
				new Animation(Str.create("idle2"), 1)
			);
			PlayAnimation.registerIdleAnimations(
				Str.create("mediccar"),
				new Animation(Str.create("work0"), 1),
				new Animation(Str.create("work3"), 1)
			);
			PlayAnimation.registerIdleAnimations(
				Str.create("virologist"),
				new Animation(Str.create("idle0"), 1),
				new Animation(Str.create("idle1"), 1)
			);
			PlayAnimation.registerIdleAnimations(
				Str.create("diver"),
				new Animation(Str.create("idle0"), 1)
			);
			PlayAnimation.registerIdleAnimations(
				Str.create("boat"),
				new Animation(Str.create("work0"), 1)
			);
		}

		/// <summary>
		/// The list registered with registerIdleAnimationsWithBag. It matches
		/// registerIdleAnimations for each role except worker, which has only idle0 here.
		/// </summary>
		private static void registerIdleAnimationsWithBag()
		{
			PlayAnimation.registerIdleAnimationsWithBag(
				Str.create("worker"),
				new Animation(Str.create("idle0"), 1)
			);
			PlayAnimation.registerIdleAnimationsWithBag(
				RescueTeamStrings.str_doglifeguard,
				new Animation(Str.create("idle0"), 1),
				new Animation(Str.create("idle1"), 1)
			);
			PlayAnimation.registerIdleAnimationsWithBag(
				RescueTeamStrings.str_doglifeguard,
				new Animation(Str.create("idle0"), 1),
				new Animation(Str.create("idle1"), 1)
			);
			PlayAnimation.registerIdleAnimationsWithBag(
				Str.create("veterinarian"),
				new Animation(Str.create("idle0"), 1),
				new Animation(Str.create("idle1"), 1)
			);
			PlayAnimation.registerIdleAnimationsWithBag(
				Str.create("patrol"),
				new Animation(Str.create("idle0"), 1),
				new Animation(Str.create("idle1"), 1),
				new Animation(Str.create("idle2"), 1),
				new Animation(Str.create("idle3"), 1)
			);
			PlayAnimation.registerIdleAnimationsWithBag(
				Str.create("sapper"),
				new Animation(Str.create("idle0"), 1)
			);
			PlayAnimation.registerIdleAnimationsWithBag(
				Str.create("ranger"),
				new Animation(Str.create("idle0"), 1),
				new Animation(Str.create("idle1"), 1),
				new Animation(Str.create("idle2"), 1)
			);
			PlayAnimation.registerIdleAnimationsWithBag(
				Str.create("policecar"),
				new Animation(Str.create("work0"), 1),
				new Animation(Str.create("work2"), 1)
			);
			PlayAnimation.registerIdleAnimationsWithBag(
				Str.create("fireman"),
				new Animation(Str.create("idle0"), 1),
				new Animation(Str.create("idle2"), 1)
			);
			PlayAnimation.registerIdleAnimationsWithBag(
				Str.create("firehotshot"),
				new Animation(Str.create("idle0"), 1),
				new Animation(Str.create("idle1"), 1),
				new Animation(Str.create("idle2"), 1)
			);
			PlayAnimation.registerIdleAnimationsWithBag(
				Str.create("firemantrainee"),
				new Animation(Str.create("idle0"), 1),
				new Animation(Str.create("idle1"), 1),
				new Animation(Str.create("idle2"), 1)
			);
			PlayAnimation.registerIdleAnimationsWithBag(
				Str.create("firemachine"),
				new Animation(Str.create("work0"), 1),
				new Animation(Str.create("work2"), 1)
			);
			PlayAnimation.registerIdleAnimationsWithBag(
				Str.create("cranemachine"),
				new Animation(Str.create("work0"), 1)
			);
			PlayAnimation.registerIdleAnimationsWithBag(
				Str.create("buldozer"),
				new Animation(Str.create("work0"), 1)
			);
			PlayAnimation.registerIdleAnimationsWithBag(
				Str.create("therapist"),
				new Animation(Str.create("idle0"), 1),
				new Animation(Str.create("idle1"), 1),
				new Animation(Str.create("idle2"), 1)
			);
			PlayAnimation.registerIdleAnimationsWithBag(
				Str.create("mediccar"),
				new Animation(Str.create("work0"), 1),
				new Animation(Str.create("work3"), 1)
			);
			PlayAnimation.registerIdleAnimationsWithBag(
				Str.create("virologist"),
				new Animation(Str.create("idle0"), 1),
				new Animation(Str.create("idle1"), 1)
			);
			PlayAnimation.registerIdleAnimationsWithBag(
				Str.create("diver"),
				new Animation(Str.create("idle0"), 1)
			);
			PlayAnimation.registerIdleAnimationsWithBag(
				Str.create("boat"),
				new Animation(Str.create("work0"), 1)
			);
		}

		/// <summary>
		/// Builds the police drone's circuit. The loop runs for i = 0, 15, …, 345, which is 24
		/// times, and adds four nodes each time, so the sequence has 96 steps. Each round replaces
		/// the path with one NearPorch point with offset (0, 1) and argument i, taken from the work
		/// target reached through the omonCar blackboard entry. It then holds until that point is
		/// reached.
		/// </summary>
		private static Sequence loadDroneTrack()
		{
			var list = new List<Node>();
			for (var i = 0; i < 360; i += 15)
			{
				list.Add(new ResetPathFollowComponent());
				list.Add(new AddCheckPoint(new AIVar(new VariableProvider(ProviderType.Blackboard, Str.create("omonCar"), new VariableProvider(ProviderType.WorkOrderTarget)), DataType.NearPorch, new Vector3(0, 1), i), AIVar.asValue(29)));
				list.Add(new SetFollowFlagNode(true));
				list.Add(new ResultModificator(new IfAtPlaceNode(), NodeResult.Success, NodeResult.Running, NodeResult.Running));
			}
			return new Sequence("loadDroneTrack", list);
		}
	}
}
