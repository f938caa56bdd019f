/*
 * A conditional jump step. It reads the variable named by myVar1 as a bool; when that is true it
 * jumps to the label stored in the "goto" field, and otherwise execution moves on.
 */
using ni.serialization;

namespace ni.manuscript.expressions
{
   public class IfExpression : BinaryFunctionExpression
   {
      /// <summary>
      /// Holds the label name itself, unlike the timed check steps, where "goto" names a variable
      /// that holds the label.
      /// </summary>
      string myGoto;

      public IfExpression() : base("if") { }

      public override IManuscriptExpression create() { return new IfExpression(); }

      override public IManuscriptExpression clone()
      {
         IfExpression result = (IfExpression)base.clone();

         result.myGoto = myGoto;

         return result;
      }

      override public void serialize( JsonSerializer serializer )
      {
         base.serialize( serializer );
         serializer.add( "goto", myGoto );
      }
      override public void unSerialize( JsonSerializer serializer )
      {
         myGoto = serializer.getString( "goto", "" );
         base.unSerialize( serializer );
      }

      override public bool execute( Manuscript script, float deltaTime)
      {
         bool result = false;
         result = script.getVar( myVar1 ).getValueAsBool();
         // getValueAsBool is true only for the exact string "true", so "1", "TRUE" or an empty
         // value falls through here and the step reports itself done.
         if( result == false )
            return true;

         return script.gotoLabel(myGoto);
      }
   }
}
