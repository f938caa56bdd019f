/*
 * Compares a string variable on the entity's blackboard with a configured value. It tests for
 * equality by default, and for inequality when the configured op equals the shared not-equal
 * string. The test runs inside the delegate handed to a new Condition, so each evaluation reads
 * the blackboard as it is at that moment.
 */
using Core;
using ni.game.logic.features;
using ni.serialization;
using ni.utils.str;
using Spots;

namespace ni.game.logic.conditions
{
  public class BlackboardCondition : FeatureCondition
  {
    private Str myVarName;
    private Str myValue;
    private Str myOp;

    public override void loadFromJson(JsonSerializer conditionJson)
    {
      base.loadFromJson(conditionJson);
      myVarName = conditionJson.getStr("var");
      myOp = conditionJson.getStr("op");
      myValue = conditionJson.getStr("value");
    }

    public override void createCondition(Entity entity, ConditionBlock conditionBlock, FeatureBase feature)
    {
      new Condition(conditionBlock, () =>
      {
        BlackboardComponent blackboard = entity.get<BlackboardComponent>(BlackboardComponent.index);
        // A null Str lookup may mean the variable is stored as a plain string, so a non-empty one
        // is wrapped into a Str and both storage forms compare alike. An empty or missing string
        // leaves value null.
        Str value = blackboard.GetStr(myVarName);
        if (value == null)
        {
          string wrap = blackboard.GetString(myVarName);
          if (!string.IsNullOrEmpty(wrap))
          {
            value = Str.create(wrap);
          }
        }

        // Any other op, including a missing one, means equality.
        if (myOp == SystemStrings.str_notEqual)
        {
          if (value == myValue)
          {
            return false;
          }
        }
        else if (value != myValue)
        {
          return false;
        }

        return true;
      }).type = ConditionType.blackboard;
    }
  }
}
