/*
 * Holds one gameplay feature of a level entity: loadFromJson reads its definition (name,
 * indicator, cost, actions, conditions), and bind later wires it to an entity. In bind, every
 * configured activator (click, hover, timer, path check, autorun) shares one ConditionBlock, and
 * the feature's actions run only when all conditions pass. Each wiring step registers an unbind
 * callback on the entity's GameObjectDescriptorComponent, and unbind hands control to that
 * component. Costs are checked, spent and refunded against named variables of
 * GameContext.logicManager. Timer state is kept on the descriptor, keyed by myId for the tween and
 * by BindingKey for the saved progress.
 */
using System;
using System.Collections.Generic;
using App;
using App.Processing;
using Collections;
using Components;
using Core;
using Spots;
using ni.game.based;
using ni.game.gameresources.events;
using ni.game.logic.actions;
using ni.game.logic.conditions;
using ni.game.logic.Indicators;
using ni.game.logic.workqueue;
using ni.serialization;
using ni.utils;
using ni.animation.mesh;
using ni.tween;
using ni.tween.ease;
using ni.events;
using ni.ui;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic.features
{
	public class FeatureBase
	{
		public delegate void FeatureHookDelegate (Core.Entity entity, FeatureBase feature, bool allConditionsCheckState);

		/// <summary>
		/// A random id is used until loadFromJson replaces it with the JSON "id", if one is
		/// present. Timers, the cached condition block and the progress-bar name are all keyed by
		/// this value.
		/// </summary>
		protected System.Guid myId = System.Guid.NewGuid ();

		/// <summary>
		/// The progress-bar name is "workProgressBar" followed by the id, so each feature instance
		/// on an entity gets its own bar.
		/// </summary>
		protected ni.utils.str.Str myStrWorkProgressBar = ni.utils.str.Str.Empty;

		protected readonly ItemList<ActionBase> myActions = new ItemList<ActionBase> (8);

		/// <summary>
		/// One entry per resource in the cost string. For "gold=10;wood=5" this holds gold 10 and
		/// wood 5.
		/// </summary>
		private readonly System.Collections.Generic.List<CalcVar> myCost =
			new System.Collections.Generic.List<CalcVar> ();

		private ni.utils.str.Str myCostVarName = ni.utils.str.Str.Empty;

		private ni.utils.str.Str myDefaultCostStr = ni.utils.str.Str.Empty;

		private ni.utils.str.Str myDefaultDescription = ni.utils.str.Str.Empty;

		private ni.utils.str.Str myDescriptionVar = ni.utils.str.Str.Empty;

		/// <summary>
		/// This is static, so setting it changes autorun and timer behaviour for every feature at
		/// once, not just one.
		/// </summary>
		private static bool myBlockAutoRun;

		/// <summary>
		/// Kept after loading because bind reads the "activators" array from it. loadFromJson must
		/// therefore run before bind.
		/// </summary>
		private ni.serialization.JsonSerializer myFeatureJson;

		protected ni.utils.str.Str myIndicator;

		protected ni.utils.str.Str myIndicatorDotName;

		private ni.utils.str.Str myIndicatorType;

		private ni.utils.str.Str myButtonBlockedDescription;

		private ni.utils.str.Str myName = ni.utils.str.Str.Empty;

		private ni.utils.str.Str myDescription = ni.utils.str.Str.Empty;

		private string myPresentationName;

		private ni.utils.str.Str myIconName;

		private bool myTimerRepeatable;

		private ni.utils.str.Str myTimerProgressBarCondition = ni.utils.str.Str.Empty;

		protected float myTimerCoeff = 1f;

		private float myTime;

		/// <summary>
		/// The timer's allowed spread around myTime. Zero means the timer always uses exactly
		/// myTime.
		/// </summary>
		private int myDeltaTime;

		private ni.utils.str.Str myTimeVarName;

		protected ni.utils.str.Str myRole;

		private ni.utils.str.Str myTag;

		private int myMinLevel;

		/// <summary>
		/// The last part of the "gameplay:started" action event fired when a level's gameplay
		/// begins.
		/// </summary>
		public static readonly ni.utils.str.Str str_started = ni.utils.str.Str.create ("started");

		/// <summary>
		/// A static hook invoked after every click-activated condition check, with the check's
		/// pass/fail result.
		/// </summary>
		public static FeatureHookDelegate myClickConditionHook;

		protected bool mySync;

		private bool myJobProcessor;

		private bool myRepeatableInMenu;

		/// <summary>
		/// This stays null when the JSON has no "conditions" array. The condition code tests for
		/// null rather than for an empty list.
		/// </summary>
		private System.Collections.Generic.List<FeatureCondition> myConditions;

		private readonly FeatureBindKeyChain myBindingKey;

		private bool myIsDeferred = false;

		public bool IsDeferred {
			get { return myIsDeferred; }
		}

		protected void setIsDeferred (bool value)
		{
			myIsDeferred = value;
		}

		public FeatureBindKeyChain BindingKey {
			get { return myBindingKey; }
		}

		/// <summary>
		/// A null chain is replaced by a fresh one. The given key is then added at index, so nested
		/// features can share and extend one chain.
		/// </summary>
		public FeatureBase (ni.utils.str.Str bindingKey, int index, FeatureBindKeyChain chain)
		{
			if (chain == null) {
				chain = new FeatureBindKeyChain ();
			}

			myBindingKey = chain;
			myBindingKey.addBindKey (bindingKey, index);
		}

		public static bool BlockAutoRun {
			get { return myBlockAutoRun; }
			set { myBlockAutoRun = value; }
		}

		public Guid getId ()
		{
			return myId;
		}

		public bool Sync {
			get { return mySync; }
		}

		public bool JobProcessor {
			get { return myJobProcessor; }
		}

		public float timerCoeff {
			get { return myTimerCoeff; }
			set { myTimerCoeff = value; }
		}

		public float time {
			get { return myTime; }
			set { myTime = value; }
		}

		public bool repeatableInMenu {
			get { return myRepeatableInMenu; }
		}

		/// <summary>
		/// Copies every setting from the JSON into fields. Actions and conditions are built through
		/// their fabrics, but nothing is wired to an entity until bind.
		/// </summary>
		public virtual void loadFromJson (ni.serialization.JsonSerializer featureJson)
		{
			myFeatureJson = featureJson;
			// The id must be read before the progress-bar name on the next line is built from it.
			myId = myFeatureJson.getGuid ("id", myId);
			myStrWorkProgressBar = Str.create ("workProgressBar" + myId);

			myName = myFeatureJson.getStr ("name");
			myIndicator = myFeatureJson.getStr ("indicator");
			myIndicatorDotName = myFeatureJson.getStr ("indicatorDotName", SystemStrings.str_indicator);
			myIndicatorType = myFeatureJson.getStr ("indicatorType", SystemStrings.str_default);
			myDefaultDescription = myFeatureJson.getStr ("description");
			myPresentationName = myFeatureJson.getString ("presentationName", "");
			myRole = myFeatureJson.getStr ("role");
			myTag = myFeatureJson.getStr ("tag");
			myIconName = myFeatureJson.getStr ("iconName");
			myButtonBlockedDescription = myFeatureJson.getStr ("buttonBlockedDescription");
			myMinLevel = myFeatureJson.getInt ("minLevel", 0);
			myRepeatableInMenu = myFeatureJson.getBool ("repeatableInMenu", false);
			mySync = myFeatureJson.getBool ("sync", false);
			myJobProcessor = myFeatureJson.getBool ("jobProcessor", false);

			JsonSerializer.Array actions = myFeatureJson.getJsonSerializerArray ("actions");
			if (actions != null) {
				unserializeActions (actions);
			}

			myDescriptionVar = myFeatureJson.getStr ("descriptionVar");
			myCostVarName = myFeatureJson.getStr ("costVar");
			myDefaultCostStr = myFeatureJson.getStr ("cost");

			// myDescription keeps the default description, so a later updateDescriptionFromVar can
			// fall back to it.
			if (!Str.isNullOrEmpty (myDefaultDescription)) {
				myDescription = myDefaultDescription;
			}

			// The cost format is "name=value" pairs separated by ';'. Each pair needs an '=' sign,
			// because the code indexes [1] without checking.
			if (!Str.isNullOrEmpty (myDefaultCostStr)) {
				Str[] costValues = myDefaultCostStr.split (';');
				foreach (var costValue in costValues) {
					Str[] parseCost = costValue.split ('=');

					// For example, "wood=2.5" splits into "wood" and "2.5", which becomes a
					// CalcVar of wood 2.5.
					myCost.Add (new CalcVar (parseCost[0], NIMathUtils.ParseToFloat (parseCost[1].ToString ())));
				}
			}

			// Each condition here is only a definition. Live condition objects are created per
			// entity in createConditions.
			JsonSerializer.Array conditions = myFeatureJson.getJsonSerializerArray ("conditions");
			if (conditions != null) {
				myConditions = new List<FeatureCondition> ();
				for (int i = 0; i < conditions.size (); i++) {
					JsonSerializer condition = conditions.getItem (i);
					myConditions.Add (FeatureConditionFabric.loadFromJson (condition));
				}
			}
		}

		/// <summary>
		/// Appends the actions in JSON order. doActions processes myActions in that same order.
		/// </summary>
		private void unserializeActions (JsonSerializer.Array actions)
		{
			for (int i = 0; i < actions.size (); i++) {
				JsonSerializer action = actions.getItem (i);
				myActions.add (ActionFabric.loadFromJson (action));
			}
		}

		/// <summary>
		/// Loads actions the same way as unserializeActions. It also raises a flag when a bind or
		/// unbind action appears after a changeObjName action, and logs the binding key if so.
		/// </summary>
		private void unserializeActionsWithDebugCheck (JsonSerializer.Array actions)
		{
			bool debugLogErrorFlag = false;
			bool unbindFound = false;
			for (int i = 0; i < actions.size (); i++) {
				JsonSerializer action = actions.getItem (i);
				myActions.add (ActionFabric.loadFromJson (action));

				Str actionType = action.getStr ("action");
				if (actionType == SystemStrings.str_changeObjName) {
					unbindFound = true;
				}
				else if ((actionType == SystemStrings.str_bind || actionType == SystemStrings.str_unbind) &&
				         unbindFound) {
					debugLogErrorFlag = true; // Invalid action sequence
				}
			}

			// At most one log entry is written, however many out-of-order actions were found.
			if (debugLogErrorFlag) {
				GameContext.GetLogger(LogLevel.debug)?.Log("red",
									 "Invalid action sequence found! Check Feature: " + BindingKey?.ToString (),
									 Array.Empty<object> ());
			}
		}

		/// <summary>
		/// Returns true for an empty or null string. Otherwise every ';'-separated entry must be
		/// non-empty and split into at least two parts on splitter, and its first part must contain
		/// neither '+' nor '='.
		/// </summary>
		private bool isValidJson (Str strFromJson, char splitter)
		{
			if (!Str.isNullOrEmpty (strFromJson)) {
				Str[] costValues = strFromJson.split (';');
				foreach (var costValue in costValues) {
					if (Str.isNullOrEmpty (costValue)) {
						return false;
					}

					Str[] parseCost = costValue.split (splitter);
					if (parseCost.Length < 2 || parseCost[0].ToString ().Contains ("+") ||
					    parseCost[0].ToString ().Contains ("=")) {
						return false;
					}
				}
			}

			return true;
		}

		public int getMinLevel ()
		{
			return myMinLevel;
		}

		public Str getButtonBlockedDescription ()
		{
			return myButtonBlockedDescription;
		}

		public Str getIndicatorType ()
		{
			return myIndicatorType;
		}

		public Str getDescription ()
		{
			return myDescription;
		}

		public Str getTag ()
		{
			return myTag;
		}

		public void setDescription (Str description)
		{
			myDescription = description;
		}
		
		public void setDescription (string description)
		{
			myDescription = Str.create (description);
		}

		public string getPresentationName ()
		{
			return myPresentationName;
		}

		public Str getIconName ()
		{
			return myIconName;
		}

		public void setTimerCoeff (float coeff)
		{
			myTimerCoeff = coeff;
		}

		public Str getName ()
		{
			return myName;
		}

		public IReadOnlyList<CalcVar> getCost ()
		{
			return myCost;
		}

		/// <summary>
		/// Returns the first action of the given type in load order, or null when no action has
		/// that type.
		/// </summary>
		public ActionBase getActionByType (Str actionType)
		{
			for (int i = 0; i < myActions.GetCount (); i++) {
				if (myActions.get (i).getType () == actionType) {
					return myActions.get (i);
				}
			}

			return null;
		}

		/// <summary>
		/// The feature nested in this one that the chain's link at index names (bind-key chains
		/// address features inside features). A plain feature has none, so any link is unknown
		/// here, as in the features that override this.
		/// </summary>
		public virtual FeatureBase getSubFeature (FeatureBindKeyChain featureBindKeyChain, int index)
		{
			throw new Animation2.GameDataException ();
		}

		/// <summary>
		/// Unlike getActionByType, this returns every match, in load order. The result is a new
		/// list, so callers cannot change myActions through it.
		/// </summary>
		public virtual IReadOnlyList<ActionBase> getActionsByType (Str actionType)
		{
			var ret = new List<ActionBase> ();
			for (int i = 0; i < myActions.GetCount (); i++) {
				if (myActions.get (i).getType () == actionType) {
					ret.Add (myActions.get (i));
				}
			}

			return ret;
		}

		/// <summary>
		/// Compares each cost against the current value of the variable with the same name. The
		/// entity argument is not used here.
		/// </summary>
		public virtual bool canDoActions (Core.Entity entity = null)
		{
			var costs = getCost ();

			for (var i = 0; i < costs.Count; i++) {
				CalcVar cost = costs[i];
				// For a cost of gold 10, a gold variable of 7 fails the check, while 10 or more
				// passes.
				if (GameContext.logicManager.getVariable (cost.getName ()).getValue () < cost.getValue ())
					return false;
			}

			return true;
		}

		/// <summary>
		/// Sets one of two animation sequences on the animator depending on whether the feature is
		/// currently available. A dead animator is left untouched.
		/// </summary>
		public void updateHighlight (Entity entity, MeshAnimator animator, Str trueSequence,
		                             Str falseSequence, ConditionCheck conditionDelegate = default (ConditionCheck))
		{
			if (!animator.isAlive())
				return;

			bool flag;
			// With no delegate, the feature counts as available if the entity's blackboard holds
			// acceptedForWork or if the cost is affordable. Either one is enough.
			if (conditionDelegate == null) {
				BlackboardComponent component = entity.getComponent<BlackboardComponent> (BlackboardComponent.index);
				flag = component != null && component.HasValue (SystemStrings.str_acceptedForWork) ||
				       canDoActions ();
			}
			else {
				flag = conditionDelegate ();
			}

			animator.setSequence (flag ? trueSequence : falseSequence);
		}

		/// <summary>
		/// Spends the cost only when every cost is affordable, so a failed check leaves all
		/// variables unchanged.
		/// </summary>
		public bool canDoActionsAndSpend ()
		{
			if (canDoActions ()) {
				spendCost ();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Decreases each cost variable by its amount, without checking affordability. Callers that
		/// need the check use canDoActionsAndSpend.
		/// </summary>
		public void spendCost ()
		{
			var costs = getCost ();

			for (var i = 0; i < costs.Count; i++) {
				CalcVar current = costs[i];
				GameContext.logicManager.getVariable (current.getName ()).dec (current.getValue ());
			}
		}

		/// <summary>
		/// The exact inverse of spendCost: each cost variable is increased by the same amount.
		/// </summary>
		public void refundCost ()
		{
			var costs = getCost ();

			for (var i = 0; i < costs.Count; i++) {
				CalcVar current = costs[i];
				GameContext.logicManager.getVariable (current.getName ()).inc (current.getValue ());
			}
		}

		/// <summary>
		/// Runs all actions of this feature through ActionBase.processAllActions. complete is
		/// handed on to it.
		/// </summary>
		public virtual void doActions (Entity entity = null, ActionHandler complete = default (ActionHandler))
		{
			ActionBase.processAllActions (this, myActions, entity, complete);
		}

		/// <summary>
		/// Same as doActions, but hands actionIndex to processAllActions with no completion
		/// handler.
		/// </summary>
		public void _sys_doActions (Entity entity, int actionIndex)
		{
			ActionBase.processAllActions (this, myActions, entity, null, actionIndex);
		}

		/// <summary>
		/// bind turns the loaded definition into live behaviour on one entity. It refreshes cost
		/// and description from level strings, sets up the indicator, and builds the conditions and
		/// activators. Finally it removes this feature from the descriptor's unbound set and fires
		/// BindFeatureEvent.
		/// </summary>
		public virtual void bind (Entity entity)
		{
			if (myCostVarName != Str.Empty) {
				updateCostFromVar ();
			}

			if (myDescriptionVar != Str.Empty) {
				updateDescriptionFromVar ();
			}

			// Lets change-variable actions resolve their custom variables against this entity
			// before any activator can run them.
			updateChangeVariableActionsFromVar (entity);
			GameObjectDescriptorComponent component = entity.getComponent<GameObjectDescriptorComponent> (GameObjectDescriptorComponent.index);
			if (!Str.isNullOrEmpty (myIndicator)) {
				Str workerRole = null;
				// The indicator is told the role of the entity's worker-base feature, if the
				// entity has one. Otherwise the role stays null.
				var wbf = component.GetGameObjectDescriptor ().getFeature (SystemStrings.str_workerBase) as WorkerBaseFeature;
				if (wbf != null) {
					workerRole = wbf.myRole;
				}
				setupIndicator (entity, component, myIndicator, workerRole);
			}

			// One block is shared by the conditions and every activator, so all activators test
			// the same condition set.
			var conditionBlock = new ConditionBlock ();
			if (myConditions != null) {
				createConditions (entity, conditionBlock);
			}

			JsonSerializer.Array activators = myFeatureJson.getJsonSerializerArray ("activators");
			if (activators != null) {
				createActivators (entity, conditionBlock, activators);
			}

			// This runs after every activator is wired, so the entity is only reported as bound
			// once its listeners and timers exist.
			component.RemoveUnbindedFeature (this);
			GameContext.eventRouter.fireEvent (new BindFeatureEvent (entity, this));
		}

		/// <summary>
		/// Creates a live condition from each definition into the block. With a real entity, the
		/// block is also cached on the descriptor under "conditionBlock" plus the id, where
		/// checkAllConditions finds it.
		/// </summary>
		private void createConditions (Entity entity, ConditionBlock conditionBlock)
		{
			for (int i = 0; i < myConditions.Count; i++) {
				myConditions[i].createCondition (entity, conditionBlock, this);
			}

			if (myConditions != null && entity != null) {
				GameObjectDescriptorComponent component = entity.getComponent<GameObjectDescriptorComponent> (GameObjectDescriptorComponent.index);
				component.SetObject (Str.create (SystemStrings.str_conditionBlock.String + myId), conditionBlock);
			}
		}

		/// <summary>
		/// Reads each activator's "type" (default click) and wires that trigger. Each trigger ends
		/// in conditionBlock.checkAllConditions, which runs doActions on success.
		/// </summary>
		private void createActivators (Entity entity, ConditionBlock conditionBlock, JsonSerializer.Array activators)
		{
			GameObjectDescriptorComponent go = entity.getComponent<GameObjectDescriptorComponent> (GameObjectDescriptorComponent.index);
			for (int i = 0; i < activators.size (); i++) {
				JsonSerializer json = activators.getItem (i);
				// An entry without a "type" field is treated as a click activator.
				FeatureActivator type = json.getEnum ("type", FeatureActivator.click);

				switch (type) {
				case FeatureActivator.click:
					processClickActivator (entity, conditionBlock, go);
					break;
				case FeatureActivator.hoverEnter:
					processHoverEnterActivator (entity, conditionBlock, go, false);
					break;
				case FeatureActivator.hoverEnterOnce:
					processHoverEnterActivator (entity, conditionBlock, go, true);
					break;
				case FeatureActivator.hoverLeave:
					processHoverLeaveActivator (entity, conditionBlock, go);
					break;
				case FeatureActivator.timer:
					processTimerActivator (entity, conditionBlock, json, go);
					break;
				case FeatureActivator.checkPath:
					processCheckPathActivator (entity, conditionBlock, go);
					break;
				case FeatureActivator.autorun:
					// A plain autorun checks conditions at once, during bind, unless BlockAutoRun
					// is set.
					if (!BlockAutoRun)
						conditionBlock.checkAllConditions (entity, () => doActions (entity));
					break;
				case FeatureActivator.autorunFromCheckpoint:
					// The mirror case: this autorun only fires while BlockAutoRun is set, so
					// exactly one of the two autorun kinds runs for a given bind.
					if (BlockAutoRun)
						conditionBlock.checkAllConditions (entity, () => doActions (entity));
					break;
				default:
					GameContext.GetLogger(LogLevel.debug)?.Log("ActivatorType:" + type + ", not found");
					break;
				}
			}
		}

		/// <summary>
		/// Works out myTime from a timer activator. A "$name" value reads variable name from
		/// logicManager and remembers the name. Otherwise a customTime level string is parsed if
		/// present and non-empty. Otherwise the numeric "time" field is used, defaulting to 0.
		/// </summary>
		private void getTimeFromCondition (JsonSerializer condition)
		{
			string time = condition.getString ("time", "");
			// For example, "$buildTime" sets myTimeVarName to buildTime and copies that variable's
			// current value.
			if (time.StartsWith ("$")) {
				myTimeVarName = Str.create (time.Substring (1));
				myTime = GameContext.logicManager.getVariable (myTimeVarName).getValue ();
			}
			else {
				Str customTime = condition.getStr ("customTime");
				if (!Str.isNullOrEmpty (customTime)) {
					var customTimeConst = LevelObject.getLevelObject ().getLevelString (customTime);
					if (customTimeConst != Str.Empty) {
						myTime = NIMathUtils.ParseToFloat (customTimeConst.ToString ());
					}
					else {
						myTime = condition.getFloat ("time", 0f);
					}
				}
				else {
					myTime = condition.getFloat ("time", 0f);
				}
			}
		}

		/// <summary>
		/// Sets up a timer activator. It reads the repeat and delta settings, creates a tween that
		/// checks conditions when it completes, adds checkpoint actions along the way, and
		/// optionally aligns the tween with a profile's timed data. Unbinding cancels the tween.
		/// </summary>
		private void processTimerActivator (Entity entity, ConditionBlock conditionBlock,
		                                    JsonSerializer condition, GameObjectDescriptorComponent go)
		{
			myTimerRepeatable = condition.getBool ("repeat", false);
			myTimerProgressBarCondition = condition.getStr ("progressBarCondition");
			getTimeFromCondition (condition);
			myDeltaTime = condition.getInt ("deltaTime", 0);

			BindingProgress timerInfo = go.FindTimerInfo (BindingKey);
			// While BlockAutoRun is set, a non-repeatable timer whose saved progress is already
			// marked done is not restarted.
			if (BlockAutoRun) {
				if (!myTimerRepeatable) {
					if (timerInfo != null && timerInfo.myDone)
						return;
				}
			}

			// Saved progress is reused when it exists, so the tween resumes from
			// timerInfo.myCurrentTime rather than from zero.
			timerInfo ??= go.AddTimerInfo (BindingKey);
			timerInfo.myDone = false;
			// On completion, a non-repeatable timer marks its progress done and removes its timer
			// and bar. A repeatable timer keeps both.
			var tween = createTimerTween (entity, myTimerRepeatable, timerInfo, () =>
			{
				conditionBlock.checkAllConditions (entity, () => doActions (entity));
				if (!myTimerRepeatable) {
					timerInfo.myDone = true;
					go.RemoveTimerAndHideBar (myId, myStrWorkProgressBar);
				}
			});

			// Each checkpoint has its own action list, which runs when the tween reaches the
			// checkpoint's "value" time.
			JsonSerializer.Array checkpoints = condition.getJsonSerializerArray ("checkpoints");
			if (checkpoints != null) {
				for (int i = 0; i < checkpoints.size (); i++) {
					JsonSerializer checkpoint = checkpoints.getItem (i);
					ItemList<ActionBase> checkpointActions = new ItemList<ActionBase> (8);
					float checkpointTime = checkpoint.getFloat ("value", 0f);
					JsonSerializer.Array cpActions = checkpoint.getJsonSerializerArray ("actions");
					if (cpActions != null) {
						for (int j = 0; j < cpActions.size (); j++) {
							JsonSerializer cpAction = cpActions.getItem (j);
							checkpointActions.add (ActionFabric.loadFromJson (cpAction));
						}
					}

					tween.addCheckPoint (checkpointTime,
						() => { ActionBase.processAllActions (this, checkpointActions, entity); });
				}
			}

			// If the linked timed data exists, the tween is moved to the time already elapsed. For
			// example, a 60 second timer with 20 seconds remaining is set to 40.
			if (condition.getBool ("connectedToTimedData", false)) {
				Str timedDataKey = condition.getStr ("timedDataKey");
				if (GameContext.userProfile.GetTimedData (timedDataKey) is { } timedData) {
					tween.setTime (myTime - (float)timedData.TimeRemaining);
					go.AddUnbindCallback (this, () => { timedData.updateWithTimeChange (); });
				}
			}

			// Registered last, so the tween is cancelled even when checkpoints or timed data added
			// their own callbacks.
			go.AddUnbindCallback (this, () => { cancelTimerTween (entity); });
		}

		/// <summary>
		/// Adds a collider and a hover-leave listener that schedules a condition check. The
		/// listener is removed again on unbind.
		/// </summary>
		private void processHoverLeaveActivator (Entity entity, ConditionBlock conditionBlock, GameObjectDescriptorComponent godc)
		{
			MeshAnimatorComponent component = entity.getComponent<MeshAnimatorComponent> (MeshAnimatorComponent.index);
			BaseObject meshAnimator = component.GetMeshAnimator ();
			meshAnimator.addCollider ();

			void OnHoverLeave (IEvent evt)
			{
				// The check is queued on the job processor with zero delay rather than run inside
				// the event handler.
				GameContext.jobProcessor.Schedule (0L, () => conditionBlock.checkAllConditions (entity,
					() => doActions (entity)), "actions");
			}

			meshAnimator.addBubbleListener (EventDispatcher._hoverLeaveEvent, OnHoverLeave);
			godc.AddUnbindCallback (this, () => meshAnimator.removeBubbleListener (EventDispatcher._hoverLeaveEvent, OnHoverLeave));
		}

		/// <summary>
		/// Like the hover-leave case, but for hover-enter. hoverEnterOnce removes the listener
		/// after its first event and skips the popup listeners.
		/// </summary>
		private void processHoverEnterActivator (Entity entity, ConditionBlock conditionBlock, GameObjectDescriptorComponent godc,
		                                         bool hoverEnterOnce)
		{
			MeshAnimatorComponent component = entity.getComponent<MeshAnimatorComponent> (MeshAnimatorComponent.index);
			BaseObject meshAnimator = component.GetMeshAnimator ();
			meshAnimator.addCollider ();

			// Declared as null first so the lambda can refer to itself when it removes itself.
			ValueCallback<IEvent> hoverDelegate = null;
			hoverDelegate = evt =>
			{
				GameContext.jobProcessor.Schedule (0L, () =>
				{
					conditionBlock.checkAllConditions (entity, () => doActions (entity));
				}, "actions");
				// The removal happens right away, while the condition check it scheduled runs
				// later.
				if (hoverEnterOnce)
					meshAnimator.removeBubbleListener (EventDispatcher._hoverEnterEvent, hoverDelegate);
			};
			
			meshAnimator.addBubbleListener (EventDispatcher._hoverEnterEvent, hoverDelegate);
			if (!hoverEnterOnce)
				addShowPopupListener (meshAnimator, godc);
			godc.AddUnbindCallback (this, () =>
				meshAnimator.removeBubbleListener (EventDispatcher._hoverEnterEvent, hoverDelegate)
			);
		}

		/// <summary>
		/// Wires left clicks to a condition check, logs each click, and passes the result to
		/// myClickConditionHook. Unbinding removes the collider and the listener, and also
		/// re-enables updates on the AnimationComponent.
		/// </summary>
		private void processClickActivator (Entity entity, ConditionBlock conditionBlock, GameObjectDescriptorComponent godc)
		{
			MeshAnimatorComponent component = entity.getComponent<MeshAnimatorComponent> (MeshAnimatorComponent.index);
			MeshAnimator meshAnimator = component.GetMeshAnimator ();
			meshAnimator.addCollider ();

			ValueCallback<IEvent> leftClick = evt =>
			{
				// Clicks are ignored entirely, without logging or hook, while the entity has click
				// actions disabled.
				if (EntityUtils.isClickActionsDisabled (entity))
					return;
				GameContext.GetLogger(LogLevel.player)?.Log("blue",
				                      "feature click " + getName () + " : " + GetType () + " - " + meshAnimator.name +
				                      " sequence " + meshAnimator.getSequenceName (meshAnimator.getCurrentSequenceIndex ()),
				                      Array.Empty<object> ());
				var state = conditionBlock.checkAllConditions (entity, () => doActions (entity));
				if (myClickConditionHook is not null)
					myClickConditionHook.Invoke (entity, this, state);
			};
			meshAnimator.addBubbleListener (EventDispatcher._leftClickEvent, leftClick);
			addShowPopupListener (meshAnimator, godc);
			godc.AddUnbindCallback (this, () =>
			{
				meshAnimator.removeCollider ();
				meshAnimator.removeBubbleListener (EventDispatcher._leftClickEvent, leftClick);
				// Unbinding also calls SetUpdateEnabled(true) on the entity's AnimationComponent in addition to
				// removing the click wiring.
				entity.getComponent<AnimationComponent> (AnimationComponent.index).SetUpdateEnabled (true);
			});
		}

		/// <summary>
		/// Re-checks conditions on "SpotUnblocked" or "gameplay:started" action events and on every
		/// entity bind. The first successful check unregisters both listeners before running the
		/// actions, so the actions run at most once.
		/// </summary>
		private void processCheckPathActivator (Entity entity, ConditionBlock conditionBlock, GameObjectDescriptorComponent godc)
		{
			IListenerHolder holderActionEvent = null;
			IListenerHolder holderBindEvent = null;
			// holderBindEvent is still null until the second registration returns, which is why
			// the callbacks use null-conditional calls.
			holderActionEvent = GameContext.eventRouter.registerListener<ActionEvent> (evt =>
			{
				if (evt.ACTION == "SpotUnblocked" || evt.ACTION == "gameplay:started") {
					conditionBlock.checkAllConditions (entity, () =>
					{
						holderActionEvent?.unlisten ();
						holderBindEvent?.unlisten ();
						doActions (entity);
					});
				}
			});

			holderBindEvent = GameContext.eventRouter.registerListener<ni.events.EntityBindEvent> (evt =>
			{
				conditionBlock.checkAllConditions (entity, () =>
				{
					holderActionEvent?.unlisten ();
					holderBindEvent?.unlisten ();
					doActions (entity);
				});
			});

			// Unbinding unregisters both listeners, even when a successful check has already done
			// so.
			godc.AddUnbindCallback (this, () =>
			{
				holderActionEvent.unlisten ();
				holderBindEvent.unlisten ();
			});
		}

		/// <summary>
		/// Adds popup show and hide on hover. Subclasses can override either overload.
		/// </summary>
		protected virtual void addShowPopupListener (BaseObject baseObject, GameObjectDescriptorComponent descriptorComponent)
		{
			addShowPopupListener (baseObject, descriptorComponent, out _, out _);
		}

		/// <summary>
		/// The created delegates are also handed back through out parameters, so callers can refer
		/// to them. Both are removed on unbind.
		/// </summary>
		protected virtual void addShowPopupListener (BaseObject baseObject, GameObjectDescriptorComponent descriptorComponent,
		                                             out ValueCallback<IEvent> outHoverEnter, out ValueCallback<IEvent> outHoverLeave)
		{
			Entity ent = baseObject.getEntity ();
			var hoverEnterDelegate = createShowPopupDelegate (ent);
			var hoverLeaveDelegate = createHidePopupDelegate ();
			outHoverEnter = hoverEnterDelegate;
			outHoverLeave = hoverLeaveDelegate;
			baseObject.addBubbleListener (EventDispatcher._hoverEnterEvent, hoverEnterDelegate);
			baseObject.addBubbleListener (EventDispatcher._hoverLeaveEvent, hoverLeaveDelegate);

			descriptorComponent.AddUnbindCallback (this, () =>
			{
				baseObject.removeBubbleListener (EventDispatcher._hoverEnterEvent, hoverEnterDelegate);
				baseObject.removeBubbleListener (EventDispatcher._hoverLeaveEvent, hoverLeaveDelegate);
			});
		}
		
		/// <summary>
		/// The popup is suppressed for entities carrying a check mark or still under construction.
		/// </summary>
		private bool canShowPopup (Entity entity)
		{
			return !CheckMarks.isEntityMarked (entity) && !EntityUtils.isUnderConstruction (entity);
		}
		
		private ValueCallback<IEvent> createShowPopupDelegate (Entity entity)
		{
			return evt =>
			{
				showLevelPopup (entity);
			};
		}

		private ValueCallback<IEvent> createHidePopupDelegate ()
		{
			return evt => { GameContext.GetBootManager().getLevelInfoPopup ().hidePopup(false, -1); };
		}

		/// <summary>
		/// Shows the level info popup for the entity at a default position, but only when
		/// canShowPopup allows it.
		/// </summary>
		protected virtual void showLevelPopup (Entity entity)
		{
			if (canShowPopup (entity)) {
				GameContext.GetBootManager().getLevelInfoPopup ().showPopup (entity, default (Vector3));
			}
		}

		/// <summary>
		/// Creates the indicator through IndicatorFabric, using the indicator type and dot name
		/// read from JSON. The indicator is removed on unbind.
		/// </summary>
		public virtual Indicator setupIndicator (Entity entity, GameObjectDescriptorComponent gameObjectDescriptorComponent,
		                                         Str indicatorName, Str workerRole)
		{
			LevelObject levelObject = LevelObject.getLevelObject ();

			// The level scale is reset only around indicator creation and restored right after,
			// before the method returns.
			levelObject.temporaryResetLevelScale ();

			Indicator indicator =
				IndicatorFabric.createIndicator (myIndicatorType, entity, this, indicatorName,
					myIndicatorDotName, workerRole);
			gameObjectDescriptorComponent.AddUnbindCallback (this, () => { indicator.remove (); });

			levelObject.restoreLevelScaleAfterTemporaryReset ();

			return indicator;
		}

		/// <summary>
		/// Replaces the cost with the level string named by myCostVarName, in the same
		/// "name=value;..." format. When that string is empty, the default cost from JSON is used
		/// instead. When both are empty, the cost is left unchanged.
		/// </summary>
		public void updateCostFromVar ()
		{
			Str resultStrUp =
				LevelObject.getLevelObject ().getLevelString (myCostVarName);

			if (resultStrUp != Str.Empty) {
				myCost.Clear ();

				Str[] costValues = resultStrUp.split (';');
				foreach (var costValue in costValues) {
					Str[] parseCost = costValue.split ('=');
					myCost.Add (new CalcVar (parseCost[0], NIMathUtils.ParseToFloat (parseCost[1].ToString ()), 0));
				}
			}
			else if (myDefaultCostStr != Str.Empty) {
				// Rebuilding from the default string undoes any earlier override taken from the
				// level string.
				myCost.Clear ();

				Str[] costValues = myDefaultCostStr.split (';');
				foreach (var costValue in costValues) {
					Str[] parseCost = costValue.split ('=');
					myCost.Add (new CalcVar (parseCost[0], NIMathUtils.ParseToFloat (parseCost[1].ToString ()), 0));
				}
			}
		}

		/// <summary>
		/// Takes the description from the level string named by myDescriptionVar, falling back to
		/// the JSON default when that string is empty.
		/// </summary>
		public void updateDescriptionFromVar ()
		{
			Str resultStr = LevelObject.getLevelObject ().getLevelString (myDescriptionVar);

			if (resultStr != Str.Empty)
				myDescription = resultStr;
			else
				myDescription = myDefaultDescription;
		}

		/// <summary>
		/// Gives every changeVariables action that has a custom variable the chance to resolve it
		/// for this entity.
		/// </summary>
		public void updateChangeVariableActionsFromVar (Entity entity)
		{
			IReadOnlyList<ActionBase> vars = getActionsByType (SystemStrings.str_changeVariables);
			for (int i = 0; i < vars.Count; i++) {
				// Every action of type changeVariables must be a ChangeVariablesAction, or this
				// cast throws.
				var changeVariablesAction = ((ChangeVariablesAction)vars[i]);
				if (changeVariablesAction.hasCustomVariable ())
					changeVariablesAction.setCustomVariables (entity);
			}
		}

		/// <summary>
		/// Creates the feature's progress bar. "Always" shows it at full alpha. "Hover" starts it
		/// hidden and fades it in and out on hover enter and leave. Any other value creates no bar.
		/// </summary>
		protected void setupTimerProgressBar (Entity entity, Str timerCondition)
		{
			EntityTransform component = entity.getComponent<EntityTransform> (EntityTransform.index);
			GameObjectDescriptorComponent godc = entity.getComponent<GameObjectDescriptorComponent> (GameObjectDescriptorComponent.index);
			if (timerCondition.Equals (SystemStrings.str_timerProgressBarAlways)) {
				godc.CreateProgressBar (entity, myStrWorkProgressBar, false).setAlpha (1f);
			}
			else if (timerCondition.Equals (SystemStrings.str_timerProgressBarHover)) {
				// Starts fully transparent, so the bar only becomes visible on hover.
				var progressBarWindowControl = godc.CreateProgressBar (entity, myStrWorkProgressBar, false);
				progressBarWindowControl.setAlpha (0.0f);
				BaseObject meshAnimator = component.GetBaseObject ();
				meshAnimator.addCollider ();
				ValueCallback<IEvent> hoverEnter = evt => showProgressBar (progressBarWindowControl);
				meshAnimator.addBubbleListener (EventDispatcher._hoverEnterEvent, hoverEnter);
				addShowPopupListener (meshAnimator, godc, out _, out _);
				ValueCallback<IEvent> hoverLeave = evt => hideProgressBar (progressBarWindowControl);
				meshAnimator.addBubbleListener (EventDispatcher._hoverLeaveEvent, hoverLeave);

				// The remove delegate destroys both fade tweens and detaches both hover listeners.
				// The unbind callback below runs it once and then clears it.
				godc.SetRemoveProgressBarDelegate (() =>
				{
					EntityUtils.destroyTweenFromTweenComponent (progressBarWindowControl.getEntity (),
						SystemStrings.str_tweenHideProgressBar);
					EntityUtils.destroyTweenFromTweenComponent (progressBarWindowControl.getEntity (),
						SystemStrings.str_tweenShowProgressBar);
					meshAnimator.removeBubbleListener (EventDispatcher._hoverEnterEvent, hoverEnter);
					meshAnimator.removeBubbleListener (EventDispatcher._hoverLeaveEvent, hoverLeave);
				});
				godc.AddUnbindCallback (this, () =>
				{
					if (godc.GetRemoveProgressBarDelegate () != null) {
						godc.GetRemoveProgressBarDelegate ().Invoke ();
						godc.SetRemoveProgressBarDelegate (null);
					}
				});
				// If the pointer is already over the object, no hover-enter event will come, so
				// the bar is shown right away.
				if (GameContext.windowManager.HoveredObject == meshAnimator)
					showProgressBar (progressBarWindowControl);
			}
		}

		/// <summary>
		/// Queued with zero delay. The show tween is destroyed before the hide tween is added, so
		/// the two fades do not run at once.
		/// </summary>
		private static void hideProgressBar (ProgressBarWindowControl progressBarWindowControl)
		{
			GameContext.jobProcessor.Schedule (0L, () =>
			{
				EntityUtils.destroyTweenFromTweenComponent (progressBarWindowControl.getEntity (),
					SystemStrings.str_tweenShowProgressBar);
				TweenEngine.addTween (setupHideProgressBarTween (progressBarWindowControl));
			}, "hide PBar");
		}

		/// <summary>
		/// The mirror of hideProgressBar: the hide tween is destroyed first, then the show fade is
		/// queued.
		/// </summary>
		private static void showProgressBar (ProgressBarWindowControl progressBarWindowControl)
		{
			GameContext.jobProcessor.Schedule (0L, () =>
			{
				EntityUtils.destroyTweenFromTweenComponent (progressBarWindowControl.getEntity (),
					SystemStrings.str_tweenHideProgressBar);
				TweenEngine.addTween (setupShowProgressBarTween (progressBarWindowControl));
			}, "show PBar");
		}

		/// <summary>
		/// Returns the cached tween or creates one, then takes it out of the engine and rewinds it
		/// so the caller can add it afresh. A new tween fades alpha to 1 over 0.3 seconds with a
		/// quadratic ease-in.
		/// </summary>
		private static ni.tween.ITween setupShowProgressBarTween (ProgressBarWindowControl progressBarWindowControl)
		{
			ITween tween =
				EntityUtils.getTweenFromTweenComponent (progressBarWindowControl.getEntity (), SystemStrings.str_tweenHideProgressBar);
			if (tween == null) {
				tween = new ni.tween.Tween (0.3f, progressBarWindowControl.getAlpha (), 1f,
					new TweenEaseFunc (EaseQuadratic.easeIn), val => progressBarWindowControl.setAlpha (val));
				EntityUtils.addTweenToTweenComponent (progressBarWindowControl.getEntity (),
					SystemStrings.str_tweenShowProgressBar, tween);
			}

			TweenEngine.removeTween (tween);
			tween.rewind ();
			return tween;
		}

		/// <summary>
		/// Same as the show version, but a new tween fades alpha to 0 over 0.3 seconds with an
		/// ease-out, and is cached under the hide name.
		/// </summary>
		private static ni.tween.ITween setupHideProgressBarTween (ProgressBarWindowControl progressBarWindowControl)
		{
			ITween tween =
				EntityUtils.getTweenFromTweenComponent (progressBarWindowControl.getEntity (), SystemStrings.str_tweenHideProgressBar);

			if (tween == null) {
				tween = new ni.tween.Tween (0.3f, progressBarWindowControl.getAlpha (), 0f,
					new TweenEaseFunc (EaseQuadratic.easeOut), val => progressBarWindowControl.setAlpha (val));
				EntityUtils.addTweenToTweenComponent (progressBarWindowControl.getEntity (),
					SystemStrings.str_tweenHideProgressBar, tween);
			}

			TweenEngine.removeTween (tween);
			tween.rewind ();
			return tween;
		}

		public bool isTimerRepeatable ()
		{
			return myTimerRepeatable;
		}

		/// <summary>
		/// True while a timer is registered on the entity's descriptor under this feature's id.
		/// </summary>
		public bool hasTimerTween (Entity entity)
		{
			return entity.getComponent<GameObjectDescriptorComponent> (GameObjectDescriptorComponent.index).GetTimer (myId) != null;
		}

		/// <summary>
		/// With a delta, the time is drawn from randomNormal between the truncated myTime minus and
		/// plus the delta. For example, myTime 10.8 with delta 3 gives bounds 7 and 13. Without a
		/// delta, myTime is returned unchanged.
		/// </summary>
		public float getTimeForTimerTween ()
		{
			if (myDeltaTime != 0)
				return NIMathUtils.randomNormal ((int)myTime - myDeltaTime, (int)myTime + myDeltaTime);
			return myTime;
		}

		/// <summary>
		/// Builds and starts the timer tween, registers it on the descriptor under myId, and
		/// creates the progress bar. Each update stores the current time in timerInfo and refreshes
		/// the bar.
		/// </summary>
		protected virtual TimerTween createTimerTween (Entity entity, bool isRepeatable, BindingProgress timerInfo,
		                                               ActionHandler tweenCompletedDelegate)
		{
			GameObjectDescriptorComponent godc = entity.getComponent<GameObjectDescriptorComponent> (GameObjectDescriptorComponent.index);

			// Declared first so the update callback can read the tween's current time.
			TimerTween timerTween = null;
			timerTween = new TimerTween (getTimeForTimerTween (),
				value =>
				{
					timerInfo.myCurrentTime = timerTween.getCurrentTime ();
					godc.updateProgressBar (value, myStrWorkProgressBar);
				}, tweenCompletedDelegate, isRepeatable, myTimerCoeff);
			// Resumes from the saved progress; fresh progress starts the tween from whatever
			// myCurrentTime holds.
			timerTween.setCurrentTime (timerInfo.myCurrentTime);
			timerTween.start ();
			godc.AddTimer (myId, timerTween);

			setupTimerProgressBar (entity, myTimerProgressBarCondition);

			return timerTween;
		}

		/// <summary>
		/// Stops this feature's timer and removes it along with its bar. Without a registered timer
		/// it does nothing.
		/// </summary>
		public void cancelTimerTween (Entity entity)
		{
			GameObjectDescriptorComponent godc = entity.getComponent<GameObjectDescriptorComponent> (GameObjectDescriptorComponent.index);
			TimerTween tween = godc.GetTimer (myId);
			if (tween != null) {
				tween.stop ();
				godc.RemoveTimerAndHideBar (myId, myStrWorkProgressBar);
			}
		}

		/// <summary>
		/// Same as the other overload, but for any timer id and bar name on the entity.
		/// </summary>
		public void cancelTimerTween (Entity entity, Guid id, Str strWorkProgressBar = null)
		{
			GameObjectDescriptorComponent godc = entity.getComponent<GameObjectDescriptorComponent> (GameObjectDescriptorComponent.index);
			TimerTween tween = godc.GetTimer (id);
			if (tween != null) {
				tween.stop ();
				godc.RemoveTimerAndHideBar (id, strWorkProgressBar);
			}
		}

		/// <summary>
		/// Restarts the existing tween object: it is cancelled and removed, started again,
		/// registered again, and given a new progress bar. Without a registered timer it does
		/// nothing.
		/// </summary>
		public void restartTimerTween (Entity entity)
		{
			GameObjectDescriptorComponent component = entity.getComponent<GameObjectDescriptorComponent> (GameObjectDescriptorComponent.index);
			var timerTween = component.GetTimer (myId);
			if (timerTween != null) {
				cancelTimerTween (entity);
				timerTween.start ();
				component.AddTimer (myId, timerTween);

				setupTimerProgressBar (entity, myTimerProgressBarCondition);
			}
		}

		/// <summary>
		/// Hands off to the descriptor component, which holds every AddUnbindCallback registered
		/// for this feature.
		/// </summary>
		public virtual void unbind (Entity entity)
		{
			GameObjectDescriptorComponent go = entity.getComponent<GameObjectDescriptorComponent> (GameObjectDescriptorComponent.index);
			go.UnbindFeature (this);
		}

		/// <summary>
		/// Returns the current result of all conditions. An entity without a descriptor gives
		/// false, and a feature without conditions gives true.
		/// </summary>
		public bool checkAllConditions (Entity entity = null)
		{
			if (entity != null) {
				GameObjectDescriptorComponent go = entity.getComponent<GameObjectDescriptorComponent> (GameObjectDescriptorComponent.index);
				if (go == null) {
					return false;
				}

				// Uses the block cached by bind when one exists, so no condition objects are
				// rebuilt.
				var conditionBlock = (ConditionBlock)go.GetObject (Str.create (SystemStrings.str_conditionBlock.String + myId));
				if (conditionBlock != null) {
					return conditionBlock.checkAllConditions (entity);
				}

				// Without a cached block, a block is built just for this check. createConditions
				// also caches it on the descriptor for later calls.
				if (myConditions != null) {
					conditionBlock = new ConditionBlock ();
					createConditions (entity, conditionBlock);
					return conditionBlock.checkAllConditions (entity);
				}
			}
			else if (myConditions != null) {
				// Without an entity, a temporary block is built and never cached.
				var conditionBlock = new ConditionBlock ();
				createConditions (entity, conditionBlock);
				return conditionBlock.checkAllConditions (entity);
			}

			return true;
		}

		/// <summary>
		/// Empty by default; subclasses can react when the entity stops following at its place.
		/// </summary>
		public virtual void onStopFollowingAtPlace(Entity entity)
		{
		}

		/// <summary>
		/// Empty by default; subclasses can prepare entity state before it is serialized.
		/// </summary>
		public virtual void beforeSerialization(Entity entity)
		{
		}
	}
}
