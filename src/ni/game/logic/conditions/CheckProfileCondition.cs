/*
 * True while the user profile integer named by the configured variable is at least the configured
 * value, read on each evaluation. For example, with value 3 a profile value of 3 or 5 passes and 2
 * fails.
 */
using App;
using Core;
using ni.game.logic.features;
using ni.serialization;
using ni.utils.str;
using Entity = Core.Entity;

namespace ni.game.logic.conditions
{
  public class CheckProfileCondition : FeatureCondition
  {
    private Str myVariable;
    private int myValue;

    public override void loadFromJson(JsonSerializer conditionJson)
    {
      base.loadFromJson(conditionJson);
      myVariable = conditionJson.getStr("variable");
      myValue = conditionJson.getInt("value");
    }

    public override void createCondition(Entity entity, ConditionBlock conditionBlock, FeatureBase feature)
    {
      new Condition(conditionBlock, () =>
      {
        Str profileVariable = myVariable;
        return GameContext.userProfile.GetInt(profileVariable.String) >= myValue;

      }).type = ConditionType.checkProfile;
    }
  }
}
