/*
 * Writes the current string value of the variable named by "operand1" to the debug logger with a
 * "TRACE: " prefix, then completes immediately.
 */
using App;
using ni.serialization;

namespace ni.manuscript.expressions
{
   public class TraceExpression : BaseExpression
   {
      string myVar1;

      public TraceExpression() : base("trace") { }

      public override IManuscriptExpression create() { return new TraceExpression(); }

      override public IManuscriptExpression clone()
      {
         TraceExpression result = (TraceExpression)base.clone();

         result.myVar1 = myVar1;

         return result;
      }

      override public void serialize(JsonSerializer serializer)
      {
         base.serialize(serializer);
         serializer.add("operand1", myVar1);
      }

      override public void unSerialize(JsonSerializer serializer)
      {
         myVar1 = serializer.getString("operand1", "");
         base.unSerialize(serializer);
      }

      override public bool execute( Manuscript script, float deltaTime )
      {
         // Because of the null-conditional call, nothing is logged when GameContext returns no
         // debug logger.
         GameContext.GetLogger(LogLevel.debug)?.Log( "red", "TRACE: " + script.getVar( myVar1 ).getValue() );
         return true;
      }
   }
}
