/*
 * Registered under "+", this command reads both operand variables as floats, stores their sum in
 * the result variable and finishes in one tick.
 */
using ni.serialization;

namespace ni.manuscript.expressions
{
  public class AdditionExpression : BinaryFunctionExpression
  {
    public AdditionExpression() : base("+")
    {
    }
    
    //возвращает новый объект класса binary-сложение, при десериализации передавать эту команду!
    public override IManuscriptExpression create()
    {
      return new AdditionExpression();
    }
    
    public override bool execute(Manuscript script, float deltaTime)
    {
      VarExpression var1 = script.getVar(myVar1);
      VarExpression var2 = script.getVar(myVar2);

      VarExpression resultVar = script.getVar(myResultVarName);
      // Operands resolve through getVar, so an operand written as "2" with no such variable is
      // read from a variable holding "2".
      resultVar.setValue(var1.getValueAsFloat() + var2.getValueAsFloat());

      return true;
    }
  }
}
