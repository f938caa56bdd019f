/*
 * Registered as "==", this command writes to the result variable whether both operands are equal
 * and always finishes in one tick.
 */
using ni.serialization;

namespace ni.manuscript.expressions
{
  public class CompareExpression : BinaryFunctionExpression
  {
    public CompareExpression() : base("==")
    {
    }

    public override IManuscriptExpression create()
    {
      return new CompareExpression();
    }

    public override bool execute(Manuscript script, float deltaTime)
    {
      
      VarExpression var1 = script.getVar(myVar1);
      VarExpression var2 = script.getVar(myVar2);

      VarExpression resultVar = script.getVar(myResultVarName);
      // If either raw value is exactly "true" or "false", both sides are compared as booleans;
      // otherwise both are read as floats and compared for exact equality.
      if (var1.getValue() == "true" || var2.getValue() == "true" || var1.getValue() == "false" || var2.getValue() == "false")
      {
        resultVar.setValue(var1.getValueAsBool() == var2.getValueAsBool());
        return true;
      }

      resultVar.setValue(var1.getValueAsFloat() == var2.getValueAsFloat());

      return true;
    }
  }
}
