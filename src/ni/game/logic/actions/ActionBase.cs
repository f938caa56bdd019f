/*
 * Base class for data-driven actions, plus the static machinery that runs a feature's action list
 * and records progress. loadFromJson builds closure conditions from the "conditions" array, and
 * checkAllConditions evaluates them against a target entity. processAllActions chooses one of two
 * paths. The synchronous path runs every action in one call. The asynchronous chain runs one
 * action per scheduled job. While the chain runs, the index reached is recorded per feature and
 * entity design id in myProcessingActions. serializeActions and unSerializeActions save and resume
 * that record, and it is cleared when the level unloads.
 */
using App;
using App.Processing;
using Collections;
using Components;
using Core;
using Events;
using Spots;
using ni.game.based;
using ni.game.logic.conditions;
using ni.serialization;
using ni.utils;
using ni.utils.str;
using Entity = Core.Entity;
namespace ni.game.logic.actions
{
	public class ActionBase
	{
		public Str ActionName { get; set; }
		protected Str myObjName;
		private Str myType;

		/// <summary>
		/// Target of the current checkAllConditions call; the condition closures read it when they
		/// are evaluated.
		/// </summary>
		private Entity _entityForConditions;
		public void setType(Str actionType)
		{
			myType = actionType;
		}

		public Str getType()
		{
			return myType;
		}

		protected string myBlackboard = "";
		protected string myNewBlackboard = "";
		/// <summary>
		/// Conditions accumulate here on every loadFromJson call; nothing in this class removes
		/// them.
		/// </summary>
		private readonly logic.conditions.ConditionBlock myConditionBlock = new logic.conditions.ConditionBlock();
		/// <summary>
		/// The raw "conditions" array is kept so saveToJson can write it back unchanged.
		/// </summary>
		private JsonSerializer.Array myConditions = null;

		/// <summary>
		/// Clears the in-progress registry on level unload, so saved chains from one level never
		/// leak into the next.
		/// </summary>
		static ActionBase()
		{
			GameContext.eventRouter.registerListener<LevelUnLoadedEvent>((LevelUnLoadedEvent evt) =>
			{
				myProcessingActions.clear();
			});
		}

		public Str getObjName()
		{
			return myObjName;
		}

		/// <summary>
		/// Subclasses override this so a prototype can produce fresh instances of its own type.
		/// </summary>
		public virtual ActionBase createInstance()
		{
			return new ActionBase();
		}

		/// <summary>
		/// Writes nothing, not even an empty array, when the list is empty.
		/// </summary>
		protected void saveActionsToJson(JsonSerializer actionJson, string key, ItemList<ActionBase> array)
		{
			if (array.getCount() > 0)
			{
				JsonSerializer.Array jsonArray = actionJson.addArray(key);
				for (int i = 0; i < array.getCount(); i++)
				{
					JsonSerializer itemSerializer = jsonArray.addItem();
					array.get(i).saveToJson(itemSerializer);
				}
			}
		}

		/// <summary>
		/// Each item is built through ActionFabric, so the nested actions keep their concrete
		/// types. A missing key leaves the list untouched.
		/// </summary>
		protected void loadActionsFromJson(JsonSerializer actionJson, string key, ItemList<ActionBase> array)
		{
			JsonSerializer.Array jsonArray = actionJson.getJsonSerializerArray(key);
			if (jsonArray != null)
			{
				for (int i = 0; i < jsonArray.size(); i++)
				{
					JsonSerializer actionSerializer = jsonArray.getItem(i);
					array.add(ActionFabric.loadFromJson(actionSerializer));
				}
			}
		}

		protected virtual void saveToJson(JsonSerializer actionJson)
		{
			actionJson.addNotEmpty("action", ActionName);
			actionJson.addNotEmpty("blackboard", myBlackboard);
			actionJson.addNotEmpty("newBlackboard", myNewBlackboard);
			actionJson.addNotEmpty("objName", myObjName);
			if (myConditions != null)
			{
				actionJson.addJsonSerializerArray("conditions", myConditions);
			}
		}

		public virtual void loadFromJson(JsonSerializer actionJson)
		{
			myBlackboard = actionJson.getString("blackboard", "");
			myNewBlackboard = actionJson.getString("newBlackboard", "");
			myObjName = actionJson.getStr("objName", Str.Empty);
			myConditions = actionJson.getJsonSerializerArray("conditions");
			// Unknown or missing condition types fall through the switch and add nothing.
			if (myConditions != null)
			{
				for (int i = 0; i < myConditions.size(); i++)
				{
					JsonSerializer condition = myConditions.getItem(i);
					ConditionType conditionType = condition.getEnum("type", ConditionType.none);

					switch (conditionType)
					{
						case ConditionType.hasLabel:
							{
								Str label = condition.getStr("label");
								new logic.conditions.Condition(myConditionBlock,
								() =>
								{
									// With no target entity, hasLabel and blackboardNotContainsKey
									// pass, while blackboardContainsKey fails.
									return _entityForConditions == null ? true : BlackboardComponent.ContainsLabeledEntity(_entityForConditions, label);
								}).type = conditionType;
							}
							break;
						case ConditionType.blackboardContainsKey:
							{
								Str key = condition.getStr("key");
								new logic.conditions.Condition(myConditionBlock,
								() =>
								{
									return _entityForConditions == null ? false : _entityForConditions.getComponent<BlackboardComponent>(BlackboardComponent.index).HasValue(key);
								}).type = conditionType;
							}
							break;
						case ConditionType.blackboardNotContainsKey:
							{
								Str key = condition.getStr("key");
								new logic.conditions.Condition(myConditionBlock,
								() =>
								{
									return _entityForConditions == null ? true : !_entityForConditions.getComponent<BlackboardComponent>(BlackboardComponent.index).HasValue(key);
								}).type = conditionType;
							}
							break;
						case ConditionType.collectorsEdition:
							new logic.conditions.Condition(myConditionBlock,
							() =>
							{
								return ConfigConstants.CollectorsEdition();
							}).type = conditionType;
							break;
						case ConditionType.standardEdition:
							new logic.conditions.Condition(myConditionBlock,
							() =>
							{
								return !ConfigConstants.CollectorsEdition();
							}).type = conditionType;
							break;
						case ConditionType.isStatementValid:
							processIsStatementValidCondition(myConditionBlock, conditionType, condition);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Builds a comparison condition in the form var op value. For example, var=5, op "&gt;=",
		/// value=3 gives true.
		/// </summary>
		private void processIsStatementValidCondition(logic.conditions.ConditionBlock conditionBlock, ConditionType conditionType, JsonSerializer condition)
		{
			Str varName = condition.getStr("var");
			string op = condition.getString("op", "");
			int value = condition.getInt("value", 0);

			Str varStorage = condition.getStr("varStorage");
			new logic.conditions.Condition(conditionBlock,
			() =>
			{
				// A varStorage that is neither blackboard nor logic manager leaves varValue at 0,
				// which is then compared.
				int varValue = 0;
				if (varStorage == SystemStrings.str_blackboard)
				{
					if (_entityForConditions != null)
					{
						BlackboardComponent blackboard = _entityForConditions.getComponent<BlackboardComponent>(BlackboardComponent.index);
						// A missing blackboard key is compared as 0 rather than failing. A missing
						// logic-manager variable returns false.
						if (blackboard.HasValue(varName))
						{
							varValue = blackboard.GetInt(varName, 0);
						}
						else
						{
							GameContext.GetLogger(LogLevel.debug)?.Log("red", "BB doesn't contain var:" + varName + ", defaulting to 0");
						}
					}
				}
				else if (varStorage == SystemStrings.str_logicManager)
				{
					ni.utils.calc.CalcVar calcVar = GameContext.logicManager.tryGetVariable(varName);
					if (calcVar == null)
					{
						GameContext.GetLogger(LogLevel.debug)?.Log("red", "CalcVar doesn't exist: " + varName);
						return false;
					}

					varValue = (int)calcVar.getValue();
				}

				// Only ">", "<", "==", "!=", ">=" and "<=" are accepted. Any other string logs and
				// yields false.
				if (op.Length == 1)
				{
					if (op[0] == '>')
					{
						return varValue > value;
					}
					else if (op[0] == '<')
					{
						return varValue < value;
					}
				}
				else if (op.Length == 2)
				{
					if (op[0] == '=' && op[1] == '=')
					{
						return value == varValue;
					}
					else if (op[0] == '!' && op[1] == '=')
					{
						return value != varValue;
					}
					else if (op[0] == '>' && op[1] == '=')
					{
						return varValue >= value;
					}
					else if (op[0] == '<' && op[1] == '=')
					{
						return varValue <= value;
					}
				}

				GameContext.GetLogger(LogLevel.debug)?.Log("red", "op is invalid: " + op);

				return false;
			}).type = conditionType;
		}

		/// <summary>
		/// The target is set before the block runs, so every closure sees this entity. No on-true
		/// callback is passed.
		/// </summary>
		protected bool checkAllConditions(Entity targetEntity)
		{
			_entityForConditions = targetEntity;
			return myConditionBlock.checkAllConditions(targetEntity, null);
		}

		/// <summary>
		/// Public entry point that lets outside code reach the protected process.
		/// </summary>
		public void _sys_process(features.FeatureBase feature, Entity entity, ActionHandler complete)
		{
			process(feature, entity, complete);
		}

		/// <summary>
		/// The base action does nothing and reports false; overrides do the work and call complete.
		/// </summary>
		protected virtual bool process(features.FeatureBase feature, Entity entity, ActionHandler complete)
		{
			return false;
		}

        /// <summary>
        /// Accepts entries separated by ';', for example "a=this;b=new;c=$blackboard.hp;d=text".
        /// Each entry is applied in turn.
        /// </summary>
        protected static void addBlackboardValue(Entity caller, Entity entity, string blackboardString, bool forCreatedObject = false)
		{
            string[] blackboards = blackboardString.Split(';');
            foreach (string blackboard in blackboards)
            {
                _addBlackboardValue(caller, entity, blackboard, forCreatedObject);
            }
        }

        private static void _addBlackboardValue(Entity caller, Entity newEntity, string blackboardString, bool forCreatedObject)
        {
			// Entries that are empty or do not split into exactly two parts on '=' are skipped
			// silently.
			string[] blackboard = parseBlackboard(blackboardString);
			if (blackboard != null)
			{
				BlackboardComponent blackboardComponent;
				// Values are written to the new entity's blackboard when forCreatedObject is set,
				// otherwise to the caller's.
				if (forCreatedObject)
				{
					blackboardComponent = newEntity.getComponent<BlackboardComponent>(BlackboardComponent.index);
				}
				else
				{
					blackboardComponent = caller.getComponent<BlackboardComponent>(BlackboardComponent.index);
				}

				if (blackboardComponent != null)
				{
					// Example: "c=$blackboard.hp" copies hp from the caller's blackboard through
					// CopyValueFrom. The left-hand name c is not passed in this branch.
					if (blackboard[1].IndexOf("$blackboard.", System.StringComparison.Ordinal) != -1)
					{
						string fromBlackboard = blackboard[1].Substring("$blackboard.".Length);

						BlackboardComponent blackboardFrom = caller.getComponent<BlackboardComponent>(BlackboardComponent.index);
						blackboardComponent.CopyValueFrom(blackboardFrom, Str.create(fromBlackboard));
					}
					else if (blackboard[1] == "this")
					{
						// "this" stores a reference to the caller and "new" stores one to
						// newEntity. Any other value is stored as a plain string.
						blackboardComponent.SetEntity(Str.create(blackboard[0]), caller);
					}
					else if (blackboard[1] == "new")
					{
						blackboardComponent.SetEntity(Str.create(blackboard[0]), newEntity);
					}
					else
					{
						blackboardComponent.SetString(Str.create(blackboard[0]), blackboard[1]);
					}
				}
				else
				{
					GameContext.GetLogger(LogLevel.error)?.Log("red", "ActionBase error: can't add blackboard value (blackboardComponent is null), entity: " + EntityUtils.getEntityNameForLog(forCreatedObject ? newEntity : caller, true));
				}
			}
		}

        private static string[] parseBlackboard(string blackboard)
        {
            if (!string.IsNullOrEmpty(blackboard))
            {
                string[] array = blackboard.Split('=');
                if (array.Length == 2)
                    return array;
            }

            return null;
        }

        /// <summary>
        /// Resumes each saved chain by calling feature._sys_doActions with the saved action index.
        /// </summary>
        public static void unSerializeActions(JsonSerializer serializer)
        {
            // deserialize deferred actions
            JsonSerializer.Array deferredActions = serializer.getJsonSerializerArray("deferredActions");
            if (deferredActions != null)
            {
                for (int i = 0; i < deferredActions.size(); i++)
                {
                    JsonSerializer deferredAction = deferredActions.getItem(i);

                    features.FeatureBindKeyChain key = deferredAction.getFeatureBindKeyChain("feature.key");

                    features.FeatureBase feature;

                    bool isDeferred = deferredAction.getBool("deferred", false);
                    // Deferred features are rebuilt from the fabric by the first binding key's
                    // name. Other features are looked up by the full key chain.
                    if (isDeferred)
                    {
                        Str name = key.get(0).BindKey;

                        feature = features.FeatureFabric.getFeatureFabric(name)(name, 0, null);
                    }
                    else
                    {
                        feature = GameContext.gameObjectDescriptorManager.getGameObjectDescriptorByBindingKeyChain(key);
                    }

                    string entityId = deferredAction.getString("entity", "");

                    // Records with an empty entity string are skipped entirely.
                    if (!string.IsNullOrEmpty(entityId))
                    {
                        System.Guid entityGuid;
                        System.Guid.TryParse(entityId, out entityGuid);

                        Entity entity = null;
                        // A guid that fails to parse, or equals Guid.Empty, leads to a null
                        // entity.
                        if (entityGuid != System.Guid.Empty)
                        {
                            entity = Entity.getKey(entityGuid);
                        }

                        feature._sys_doActions(entity, deferredAction.getInt("action.index", 0));
                    }
                }
            }
        }

        /// <summary>
        /// Writes one record per feature and entity pair. Each record holds the feature key, the
        /// entity guid and the index of the action in progress. "deferred" is written only when
        /// true.
        /// </summary>
        public static void serializeActions(JsonSerializer serializer)
        {
            JsonSerializer.Array deferredActions = serializer.addArray("deferredActions");

            for (int i = 0; i < myProcessingActions.getCount(); i++)
            {
                features.FeatureBase feature = myProcessingActions.getKeyAt(i);
                KeyedRegistry<System.Guid, int> uniqueMapList = myProcessingActions.getValueAt(i);
                if (uniqueMapList.getCount() > 0)
                {
                    for (int j = 0; j < uniqueMapList.getCount(); j++)
                    {
                        JsonSerializer deferredAction = deferredActions.addItem();
                        deferredAction.addIfTrue("deferred", feature.IsDeferred);
                        feature.BindingKey.serialize(deferredAction, "feature.key");
                        deferredAction.add("entity", uniqueMapList.getKeyAt(j));
                        deferredAction.add("action.index", uniqueMapList.getValueAt(j));
                    }
                }
            }
        }

        /// <summary>
        /// A feature is created from the fabric each call, and the entity is registered at index 0.
        /// A null entity is keyed by Guid.Empty.
        /// </summary>
        public static features.FeatureBase addDeferredFeature(Str featureName, Entity entity)
        {
            features.FeatureBase newFeature = features.FeatureFabric.getFeatureFabric(featureName)(featureName, 0, null);
            KeyedRegistry<System.Guid, int> uniqueMapList = myProcessingActions.get(newFeature);
            if (uniqueMapList == null)
            {
                uniqueMapList = new KeyedRegistry<System.Guid, int>(true, "ActionBase.myProcessingActions.UniqueMapList");
                myProcessingActions.put(newFeature, uniqueMapList);
            }
            System.Guid guid = entity == null ? System.Guid.Empty : entity.getDesignId();
            uniqueMapList.put(guid, 0);
            return newFeature;
        }

        public static void removeDeferredFeature(features.FeatureBase feature)
        {
            myProcessingActions.remove(feature);
        }

        /// <summary>
        /// Maps a feature to entity design id and then to the index of the action now running. Only
        /// the asynchronous chain updates it.
        /// </summary>
        private static readonly KeyedRegistry<features.FeatureBase, KeyedRegistry<System.Guid, int>> myProcessingActions
            = new KeyedRegistry<features.FeatureBase, KeyedRegistry<System.Guid, int>>(true, "ActionBase.myProcessingActions");

		/// <summary>
		/// Runs the action at index and records that index. When the action completes, the next
		/// index is scheduled with zero delay on jobProcessor. For three actions on entity E, the
		/// recorded index goes 0, 1, 2; after the third completes, E's entry is removed and
		/// complete runs.
		/// </summary>
		private static void iterateActions(features.FeatureBase feature, ItemList<ActionBase> actions, int index, Entity entity, ActionHandler complete, JobProcessor jobProcessor)
		{
            // A null entity uses Guid.Empty, so two null-entity chains on one feature share one
            // slot.
            KeyedRegistry<System.Guid, int> uniqueMapList;
            System.Guid guid;
			try
			{
                uniqueMapList = myProcessingActions.get(feature);
                if (uniqueMapList == null)
                {
                    uniqueMapList = new KeyedRegistry<System.Guid, int>(true, "ActionBase.myProcessingActions.UniqueMapList");
                    myProcessingActions.put(feature, uniqueMapList);
                }

                guid = entity == null ? System.Guid.Empty : entity.getDesignId();
                uniqueMapList.put(guid, index);
				actions.get(index).process(feature, entity, delegate ()
				{
					int newIndex = index + 1;
					if (newIndex < actions.getCount())
					{
						jobProcessor.Schedule(0L, delegate ()
						{
							iterateActions(feature, actions, newIndex, entity, complete, jobProcessor);
						}, "iterateActions", false, 0, null);
					}
					else
					{
                        uniqueMapList.remove(guid);
                        // The feature itself is dropped once no entity has an unfinished chain on
                        // it.
                        if (uniqueMapList.getCount() == 0)
                            myProcessingActions.remove(feature);
						complete();
					}
				});
			}
			catch (System.Exception e)
			{
				try
				{
					UnityEngine.Debug.LogError("EXCEPTION IN FEATURE EXECUTION");
					UnityEngine.Debug.LogError("FEATURE NAME: " + feature.getName());
					UnityEngine.Debug.LogError("INDEX: " + index);
					if (actions.getCount() > index)
					{
						if (actions.get(index) != null)
						{
							UnityEngine.Debug.LogError("ActionName: " + actions.get(index).ActionName);
						}
					}
					if (entity != null)
					{
						BaseObject bo = entity.getComponent<EntityTransform>(EntityTransform.index).GetBaseObject();
						UnityEngine.Debug.LogError("BaseObject name: " + bo.getName());
					}
				}
				catch (System.Exception)
				{
					UnityEngine.Debug.LogError("EMPTY CATCH");
				}

				try
				{
					GameContext.errorManager.registerException(e, "");
				}
				catch (System.Exception)
				{
					UnityEngine.Debug.LogError("EMPTY CATCH");
				}

				complete();
			}
		}

		/// <summary>
		/// Runs every action in order within this call. Each action receives an empty completion,
		/// so its own completion is ignored. An exception in one action is registered and the loop
		/// continues. complete runs once at the end.
		/// </summary>
		protected static void syncIterateActions(features.FeatureBase feature, ItemList<ActionBase> actions, Entity entity, ActionHandler complete)
		{
			for (int i = 0; i < actions.getCount(); i++)
			{
				try
				{
					actions.get(i).process(feature, entity, EmptyDelegates.emptyVoidDelegate);
				}
				catch (System.Exception e)
				{
					GameContext.errorManager.registerException(e, "");
				}
			}

			complete();
		}

		/// <summary>
		/// A null complete becomes an empty delegate, and an empty list completes immediately.
		/// actionIndex applies only to the asynchronous paths; the sync path always starts from 0.
		/// </summary>
		public static void processAllActions(features.FeatureBase feature, ItemList<ActionBase> actions, Entity entity, ActionHandler complete = null, int actionIndex = 0)
		{
			if (complete == null)
				complete = EmptyDelegates.emptyVoidDelegate;

			if (actions.getCount() == 0)
			{
				complete();
				return;
			}

			if (feature.Sync)
			{
				syncIterateActions(feature, actions, entity, complete);
			}
			else if (feature.JobProcessor)
			{
				iterateActions(feature, actions, actionIndex, entity, complete, GameContext.jobProcessor);
			}
			else
			{
				iterateActions(feature, actions, actionIndex, entity, complete, GameContext.gameplayProcessor);
			}
		}
	}
}
