/*
 * Adds a number to a game calculation variable and copies the new total into a script variable.
 * The calc variable's name is found indirectly: "calcvar" names a script variable, and that
 * variable's value is the calc variable name.
 */
using App;
using ni.serialization;
using ni.utils.str;

namespace ni.manuscript.expressions.functions
{
   public class AddCalcVar : BinaryFunctionExpression
   {
      string myCalcVar;

      public AddCalcVar() : base("addCalcVar") { }

      public override IManuscriptExpression create() { return new AddCalcVar(); }

      override public IManuscriptExpression clone()
      {
         AddCalcVar result = (AddCalcVar)base.clone();
         result.myCalcVar = myCalcVar;
         return result;
      }

      override public void serialize(JsonSerializer serializer)
      {
         base.serialize(serializer);
         serializer.add("calcvar", myCalcVar);
      }

      override public void unSerialize(JsonSerializer serializer)
      {
         myCalcVar = serializer.getString("calcvar", string.Empty);
         base.unSerialize(serializer);
      }

      override public bool execute(Manuscript script, float deltaTime)
      {
         VarExpression var1 = script.getVar(myCalcVar);
         Str calcStrVar = Str.create(var1.getValue());
         ni.utils.calc.CalcVar calcVar = GameContext.logicManager.getVariable(calcStrVar);
         // The level logic manager is searched before the global one, so a level variable hides a
         // global one with the same name.
         if(calcVar == null)
         {
            calcVar = GameContext.globalLogicManager.getVariable(calcStrVar);
         }

         if (calcVar == null)
         {
            // If neither manager knows the name, the step logs it and completes without touching
            // the result variable.
            GameContext.GetChannelLogger(LogLevel.manuscript)?.Log("cyan", ("Cannot find CalcVar:" + var1.getValue()));
            return true;
         }

         var operand = script.getVar(myVar1).getValueAsFloat();
        
         // For example, a calc value of 10 and an operand of 2.5 give 12.5, which is written both
         // to the result variable and back into the calc variable.
         float newCalcValue = calcVar.getValue() + operand;
         script.getVar(myResultVarName).setValue( newCalcValue );
         calcVar.setValue( newCalcValue );
         return true;
      }
   }
}
