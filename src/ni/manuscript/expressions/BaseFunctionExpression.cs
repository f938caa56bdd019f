/*
 * Adds to the base command a result variable name, stored under the "result" key, which subclasses
 * use as the target for their computed value.
 */
using ni.serialization;

namespace ni.manuscript.expressions
{
  //базовый класс функциональных команд, указывает в вызывоваемом скрипте имя с результатом result
  public class BaseFunctionExpression : BaseExpression
  {
    protected string myResultVarName;
    public BaseFunctionExpression(string command) : base(command)
    {
    }

    public override IManuscriptExpression create()
    {
      return new BaseFunctionExpression(getCommand());
    }

    public override IManuscriptExpression clone()
    {
      // The base clone has already copied the label; this adds the result name.
      BaseFunctionExpression baseFunctionExpression = (BaseFunctionExpression)base.clone();
      baseFunctionExpression.myResultVarName = myResultVarName;

      return baseFunctionExpression;
    }

    public override void serialize(JsonSerializer serializer)
    {
      // The key is omitted when the name is empty, and unSerialize reads a missing key back as "",
      // so an empty name survives a round trip.
      if (!string.IsNullOrEmpty(myResultVarName))
      {
        serializer.add("result", myResultVarName);
      }
      base.serialize(serializer);
    }

    public override void unSerialize(JsonSerializer serializer)
    {
      myResultVarName = serializer.getString("result", "");
      base.unSerialize(serializer);
    }
  }
}
