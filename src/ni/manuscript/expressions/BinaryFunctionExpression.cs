/*
 * Base for two-operand commands: it adds the operand variable names stored under "operand1" and
 * "operand2" to the result name and label handled by the base classes.
 */
using ni.serialization;
using UnityEngine;

namespace ni.manuscript.expressions
{
  //базовый класс для бинарных функций, string command - команда выражения
  public class BinaryFunctionExpression : BaseFunctionExpression
  {
    protected string myVar1;
    protected string myVar2;

    public BinaryFunctionExpression(string command) : base(command)
    {
    }
    
    public override IManuscriptExpression create()
    {
      return new BinaryFunctionExpression(getCommand());
    }
    
    public override IManuscriptExpression clone()
    {
      BinaryFunctionExpression package = (BinaryFunctionExpression)base.clone();
      package.myVar1 = myVar1;
      package.myVar2 = myVar2;

      return package;
    }

    public override void serialize(JsonSerializer serializer)
    {
      base.serialize(serializer);

      // Empty operand names are omitted, and unSerialize reads a missing key back as "".
      if (!string.IsNullOrEmpty(myVar1)) serializer.add("operand1", myVar1);
      if (!string.IsNullOrEmpty(myVar2)) serializer.add("operand2", myVar2);
    }
    public override void unSerialize(JsonSerializer serializer)
    {
      myVar1 = serializer.getString("operand1", "");
      myVar2 = serializer.getString("operand2", "");
      base.unSerialize(serializer);
    }
  }
}
