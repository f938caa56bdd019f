/*
 * Negates the contains-key test: true only while the entity's blackboard has no value under the
 * configured key. The value is read afresh each time the condition registered with the block is
 * evaluated.
 */
using Core;
using ni.game.logic.features;
using ni.serialization;
using ni.utils.str;
using Spots;

namespace ni.game.logic.conditions
{
  public class BlackboardNotContainsKeyCondition : FeatureCondition
  {
    private Str myKey;
    
    public override void loadFromJson(JsonSerializer conditionJson)
    {
      base.loadFromJson(conditionJson);
      myKey = conditionJson.getStr("key");
    }
    
    public override void createCondition(Entity entity, ConditionBlock conditionBlock, FeatureBase feature)
    {
      new Condition(conditionBlock, () =>
      {
        BlackboardComponent blackboard = entity.get<BlackboardComponent>(BlackboardComponent.index);
        return !blackboard.HasValue(myKey);
      }).type = ConditionType.blackboardContainsKey;
    }
  }
}
