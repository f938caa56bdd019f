/*
 * Registers several entities with TutorialManager in one step. myVar1 holds semicolon-separated
 * variable names; for example, "door;chest" looks up two variables, and each one that yields an
 * entity is added.
 */
using ni.game.tutorial;

namespace ni.manuscript.expressions.functions
{
   public class AddTutorialObjectMultiple : BinaryFunctionExpression
   {

      public AddTutorialObjectMultiple() : base("addTutorialObjectMultiple") { }

      public override IManuscriptExpression create() { return new AddTutorialObjectMultiple(); }

      override public IManuscriptExpression clone()
      {
         AddTutorialObjectMultiple result = (AddTutorialObjectMultiple)base.clone();

         return result;
      }

      override public bool execute(Manuscript script, float deltaTime)
      {
         // An empty name list completes the step without doing anything.
         if(string.IsNullOrEmpty(myVar1) == true)
         {
            return true;
         }

         var varNames = myVar1.Split(';');
         for (var i = 0; i < varNames.Length; i++)
         {
            var entity = script.getVarAsEntity(varNames[i]);

            if (entity != null)
            {
               TutorialManager.addObject(entity, true);
            }
         }

         return true;
      }
   }
}
