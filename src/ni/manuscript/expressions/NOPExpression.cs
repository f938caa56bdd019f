/*
 * A step with the script name "nope" that does nothing when run and reads and writes no JSON
 * fields of its own.
 */
using ni.serialization;

namespace ni.manuscript.expressions
{
   public class NOPExpression : BaseExpression
   {
      public NOPExpression() : base( "nope" ) { }


      public override IManuscriptExpression create() { return new NOPExpression(); }

      override public void serialize( JsonSerializer serializer )
      {

      }
      override public void unSerialize( JsonSerializer serializer )
      {

      }
   }
}
