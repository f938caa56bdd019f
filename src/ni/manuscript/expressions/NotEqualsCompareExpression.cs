/*
 * Compares two script variables for inequality and stores "true" or "false" in the result
 * variable. Depending on the operand text, the comparison is done on booleans or on floats.
 */
namespace ni.manuscript.expressions
{
   public class NotEqualsCompareExpression : BinaryFunctionExpression
   {

      public NotEqualsCompareExpression() : base( "!=" )
      {
      }

      public override IManuscriptExpression create() { return new NotEqualsCompareExpression(); }

      override public bool execute( Manuscript script, float deltaTime )
      {
         VarExpression var1 = script.getVar( myVar1 );
         VarExpression var2 = script.getVar( myVar2 );
         VarExpression varresult = script.getVar( myResultVarName );

         // If either operand is literally "true" or "false", both are compared as booleans. For
         // example, "true" against "1" becomes true against false, so the result is "true".
         if( var1.getValue() == "true" || var2.getValue() == "true" || var1.getValue() == "false" || var2.getValue() == "false" )
         {
            varresult.setValue( !( var1.getValueAsBool() == var2.getValueAsBool() ) );
            return true;
         }
            
         // Otherwise both values are parsed as floats, so "1.0" and "1" compare equal and the
         // result is "false".
         varresult.setValue( !( var1.getValueAsFloat() == var2.getValueAsFloat() ) );

         return true;
      }
   }
}
