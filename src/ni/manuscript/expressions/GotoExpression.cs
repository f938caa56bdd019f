/*
 * A script step that jumps unconditionally to a named label. The label name comes from the
 * "operand1" JSON field and is passed to the running Manuscript's gotoLabel each time the step
 * executes.
 */
using ni.serialization;

namespace ni.manuscript.expressions
{
   public class GotoExpression : BaseExpression
   {
      string myLabelOperand;

      public GotoExpression() : base( "goto" ) { }

      public override IManuscriptExpression create() { return new GotoExpression(); }

      override public IManuscriptExpression clone()
      {
         GotoExpression result = (GotoExpression)base.clone();

         result.myLabelOperand = myLabelOperand;

         return result;
      }

      override public void serialize( JsonSerializer serializer )
      {
         base.serialize( serializer );
         serializer.add( "operand1", myLabelOperand );
      }
      override public void unSerialize( JsonSerializer serializer )
      {
         myLabelOperand = serializer.getString( "operand1", "" );
         base.unSerialize( serializer );
      }

      override public bool execute( Manuscript script, float deltaTime )
      {
         script.gotoLabel(myLabelOperand);
         // Returns false whether or not the jump succeeded, whereas IfExpression returns
         // gotoLabel's result.
         return false;
      }
   }
}
