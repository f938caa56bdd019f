/*
 * Builds conditions from JSON in two phases. FeatureConditionFabric.loadFromJson picks a subclass
 * by the "type" field and lets it read its parameters. Later, createCondition adds a Condition to
 * a ConditionBlock, capturing the entity and feature that the check closure uses.
 */
using App;
using Collections;
using Components;
using Core;
using Spots;
using ni.serialization;
using ni.game.logic.features;
using ni.utils.str;
using Entity = Core.Entity;

namespace ni.game.logic.conditions
{
	public class FeatureCondition
	{
		public virtual void loadFromJson(JsonSerializer conditionJson)
		{
		}

		/// <summary>
		/// The base class adds a condition of type none with no check function.
		/// </summary>
		public virtual void createCondition(Entity entity, ConditionBlock conditionBlock, FeatureBase feature)
		{
			new Condition(conditionBlock, null).type = ConditionType.none;
		}
	}


	/// <summary>
	/// Registry that maps each ConditionType to a factory for its FeatureCondition subclass. The
	/// static constructor fills it with fourteen types.
	/// </summary>
	public class FeatureConditionFabric
	{
		public delegate FeatureCondition FeatureConditionFabricDelegate();
		private static readonly HashMap<ConditionType, FeatureConditionFabricDelegate> myFeatureConditionsMap 
		= new HashMap<ConditionType, FeatureConditionFabricDelegate>(true, "FeatureConditionFabric.myFeatureConditionsMap");

		static FeatureConditionFabric()
		{
			myFeatureConditionsMap.Put(ConditionType.blackboard, () =>
			{
				return new BlackboardCondition();
			});

			myFeatureConditionsMap.Put(ConditionType.blackboardContainsKey, () =>
			{
				return new BlackboardContainsKeyCondition();
			});

			myFeatureConditionsMap.Put(ConditionType.blackboardNotContainsKey, () =>
			{
				return new BlackboardNotContainsKeyCondition();
			});

			myFeatureConditionsMap.Put(ConditionType.isEnoughResources, () =>
			{
				return new IsEnoughResourcesCondition();
			});

			myFeatureConditionsMap.Put(ConditionType.isStatementValid, () =>
			{
				return new IsStatementValidCondition();
			});

			myFeatureConditionsMap.Put(ConditionType.checkPath, () =>
			{
				return new CheckPathCondition();
			});

			myFeatureConditionsMap.Put(ConditionType.checkProfile, () =>
			{
				return new CheckProfileCondition();
			});

			myFeatureConditionsMap.Put(ConditionType.extraModeAvailable, () =>
			{
				return new IsExtraModeAvailableCondition();
			});

			myFeatureConditionsMap.Put(ConditionType.hasLabel, () =>
			{
				return new HasLabelCondition();
			});

			myFeatureConditionsMap.Put(ConditionType.switchVar, () =>
			{
				return new SwitchVarCondition();
			});

			myFeatureConditionsMap.Put(ConditionType.repeatsVar, () =>
			{
				return new RepeatsVarCondition();
			});
			myFeatureConditionsMap.Put(ConditionType.ifWorkerParked, () =>
			{
				return new IfWorkerParkedCondition();
			});
			myFeatureConditionsMap.Put(ConditionType.timedDataExists, () =>
			{
				return new conditions.timeddata.TimedDataExistsCondition();
			});
			myFeatureConditionsMap.Put(ConditionType.timedDataCompleted, () =>
			{
				return new conditions.timeddata.TimedDataCompletedCondition();
			});
		}

		/// <summary>
		/// Put under an existing type swaps its factory, so later loads use the new subclass.
		/// </summary>
		public static void registerFeatureConditionFabric(ConditionType name, FeatureConditionFabricDelegate fabricMethod)
		{
			myFeatureConditionsMap.Put(name, fabricMethod);
		}

		public static FeatureCondition loadFromJson(JsonSerializer conditionJson)
		{
			FeatureCondition condition;
			ConditionType conditionType = conditionJson.getEnum("type", ConditionType.none);
			// A missing "type" reads as none. A type with no factory falls back to the plain
			// FeatureCondition.
			FeatureConditionFabricDelegate fabricDelegate = myFeatureConditionsMap[conditionType];
			if (fabricDelegate != null)
			{
				condition = fabricDelegate();
			}
			else
			{
				condition = new FeatureCondition();
			}

			condition.loadFromJson(conditionJson);

			return condition;
		}
	}

	public class HasLabelCondition : FeatureCondition
	{
		private Str myLabel;

		public override void loadFromJson(JsonSerializer conditionJson)
		{
			base.loadFromJson(conditionJson);

			myLabel = conditionJson.getStr("label");
		}
		
		public override void createCondition(Entity entity, ConditionBlock conditionBlock, FeatureBase feature)
		{
			new Condition(conditionBlock,
			() =>
			{
				// The label is read when loadFromJson runs, but the entity is the one passed to
				// createCondition.
				return BlackboardComponent.ContainsLabeledEntity(entity, myLabel);
			}).type = ConditionType.hasLabel;
		}
	}

	public class IfWorkerParkedCondition : FeatureCondition
	{
		private Str myWorkerRole;

		public override void loadFromJson(JsonSerializer conditionJson)
		{
			base.loadFromJson(conditionJson);

			myWorkerRole = conditionJson.getStr("role");
		}
		
		public override void createCondition(Entity entity, ConditionBlock conditionBlock, FeatureBase feature)
		{
			new Condition(conditionBlock,
			() =>
			{
				// True only when every worker of the role is at base and the queue has no work for
				// that role. For example, 3 of 3 parked with an empty queue gives true, while 2 of
				// 3 gives false.
				return UnitWorkComponent.CountWorkersAtBase(myWorkerRole) == UnitWorkComponent.CountAllWorkers(myWorkerRole) && !workqueue.UnitWorkQueue.isThereWork(myWorkerRole);
			}).type = ConditionType.ifWorkerParked;
		}
	}

	public class IsEnoughResourcesCondition : FeatureCondition
	{
		public override void createCondition(Entity entity, ConditionBlock conditionBlock, FeatureBase feature)
		{
			new Condition(conditionBlock,
			() =>
			{
				// Passes whenever the feature reports that its actions can run.
				if (feature.canDoActions(null))
				{
					return true;
				}

				return false;
			}).type = ConditionType.isEnoughResources;
		}
	}

	public class IsExtraModeAvailableCondition : FeatureCondition
	{
		private bool myValue;

		public override void loadFromJson(JsonSerializer conditionJson)
		{
			base.loadFromJson(conditionJson);

			// "value" defaults to true, so by default the condition requires extra mode to be
			// available.
			myValue = conditionJson.getBool("value", true);
		}
		
		public override void createCondition(Entity entity, ConditionBlock conditionBlock, FeatureBase feature)
		{
			new Condition(conditionBlock,
			() =>
			{
				return LogicHelper.isExtraModeAvailable() == myValue;
			}).type = ConditionType.extraModeAvailable;
		}
	}

	public class IsStatementValidCondition : FeatureCondition
	{
		private Str myVarName;
		private string myOp;
		private int myValue = 0;

		public override void loadFromJson(JsonSerializer conditionJson)
		{
			base.loadFromJson(conditionJson);

			myVarName = conditionJson.getStr("var");
			myOp = conditionJson.getString("op", "");
			myValue = conditionJson.getInt("value", 0);
		}
		
		/// <summary>
		/// Unlike the ActionBase version, this reads only logic-manager variables. A missing
		/// variable fails the condition.
		/// </summary>
		public override void createCondition(Entity entity, ConditionBlock conditionBlock, FeatureBase feature)
		{
			new Condition(conditionBlock,
			() =>
			{
				int varValue = 0;

				ni.utils.calc.CalcVar calcVar = GameContext.logicManager.tryGetVariable(myVarName);
				if (calcVar == null)
				{
					GameContext.GetLogger(LogLevel.debug)?.Log("red", "CalcVar doesn't exist: " + myVarName);
					return false;
				}

				varValue = (int)calcVar.getValue();

				// Accepts the same six operators; for example, var=4, op "<", value=4 gives false.
				// Any other op logs and fails.
				if (myOp.Length == 1)
				{
					if (myOp[0] == '>')
					{
						return varValue > myValue;
					}
					else if (myOp[0] == '<')
					{
						return varValue < myValue;
					}
				}
				else if (myOp.Length == 2)
				{
					if (myOp[0] == '=' && myOp[1] == '=')
					{
						return myValue == varValue;
					}
					else if (myOp[0] == '!' && myOp[1] == '=')
					{
						return myValue != varValue;
					}
					else if (myOp[0] == '>' && myOp[1] == '=')
					{
						return varValue >= myValue;
					}
					else if (myOp[0] == '<' && myOp[1] == '=')
					{
						return varValue <= myValue;
					}
				}

				GameContext.GetLogger(LogLevel.debug)?.Log("red", "op is invalid: " + myOp);

				return false;
			}).type = ConditionType.isStatementValid;
		}
	}

	public class RepeatsVarCondition : FeatureCondition
	{
		private Str myRepeatsVar;

		public override void loadFromJson(JsonSerializer conditionJson)
		{
			base.loadFromJson(conditionJson);

			myRepeatsVar = conditionJson.getStr("repeatsVar");
		}
		
		public override void createCondition(Entity entity, ConditionBlock conditionBlock, FeatureBase feature)
		{
			new Condition(conditionBlock,
			() =>
			{
				// The check is delegated to LogicHelper with the name read from "repeatsVar".
				return LogicHelper.checkRepeatsVar(myRepeatsVar);
			}).type = ConditionType.repeatsVar;
		}
	}

	public class SwitchVarCondition : FeatureCondition
	{
		private Str mySwitchVar;

		public override void loadFromJson(JsonSerializer conditionJson)
		{
			base.loadFromJson(conditionJson);

			// The JSON key is the text of SystemStrings.str_switchVar rather than a literal.
			mySwitchVar = conditionJson.getStr(SystemStrings.str_switchVar.String);
		}

		public override void createCondition(Entity entity, ConditionBlock conditionBlock, FeatureBase feature)
		{
			new Condition(conditionBlock,
			() =>
			{
				return LogicHelper.checkSwitchVar(mySwitchVar);
			}).type = ConditionType.switchVar;
		}
	}
}
