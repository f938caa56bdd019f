/*
 * Registered as "concat", this command joins the raw string values of both operands into the
 * result variable in a single tick.
 */
using ni.serialization;

namespace ni.manuscript.expressions
{
  public class ConcatExpression : BinaryFunctionExpression
  {
    public ConcatExpression() : base("concat")
    {
    }

    public override IManuscriptExpression create()
    {
      return new ConcatExpression();
    }

    public override bool execute(Manuscript script, float deltaTime)
    {
      VarExpression var1 = script.getVar(myVar1);
      VarExpression var2 = script.getVar(myVar2);

      VarExpression resultVar = script.getVar(myResultVarName);
      // Example: operands holding "ab" and "cd" give "abcd"; an operand that names no variable
      // contributes its own name.
      resultVar.setValue(var1.getValue() + var2.getValue());

      return true;
    }
  }
}
