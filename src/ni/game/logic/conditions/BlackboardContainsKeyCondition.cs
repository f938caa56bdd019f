/*
 * Becomes true when the entity's blackboard holds any value under the configured key. The
 * Condition constructor registers the delegate with the condition block, and the blackboard is
 * read again on every evaluation.
 */
using Core;
using ni.game.logic.features;
using ni.serialization;
using ni.utils.str;
using Spots;

namespace ni.game.logic.conditions
{
  public class BlackboardContainsKeyCondition : FeatureCondition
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
        return blackboard.HasValue(myKey);
      }).type = ConditionType.blackboardContainsKey;
    }
  }
}
