/*
 * Base for conditions: it adds itself to its condition block on construction, and check runs the
 * supplied delegate. Without a delegate, check returns the context flag, which is true only while
 * checkAllConditions runs the block through this condition, so such a condition passes only inside
 * that call.
 */
using App.Processing;
using Core;

namespace ni.game.logic.conditions
{
  public class Condition
  {
    protected bool context = false;
    protected readonly ConditionCheck myCheckDelegate;
    private readonly ConditionBlock myConditionBlock;
    public ConditionType type;
    public Condition(ConditionBlock conditionBlock, ConditionCheck checkDelegate = null)
    {
      myConditionBlock = conditionBlock;
      myConditionBlock.myConditions.Add(this);
      if (checkDelegate != null)
      {
        myCheckDelegate = checkDelegate;
      }
      else
      {
        myCheckDelegate = () => { return context; };
      }
    }

    public virtual bool check(Entity entity, ActionHandler onTrueDelegate = null)
    {
      return myCheckDelegate();
    }

    public ConditionBlock ConditionBlock => myConditionBlock;

    public bool checkAllConditions(Entity entity)
    {
      context = true;
      bool checkAllConditions = myConditionBlock.checkAllConditions(entity);
      context = false;
      return checkAllConditions;
    }
  }
}
