/*
 * Registers entities with TutorialManager through addObject. When "addAll" is set, the variable
 * named by myVar1 is expected to hold a List of entities, and every entity in it is added.
 * Otherwise the variable is resolved to a single entity.
 */
using Core;
using ni.game.tutorial;
using ni.serialization;
using Entity = Core.Entity;

namespace ni.manuscript.expressions.functions
{
   public class AddTutorialObject : BinaryFunctionExpression
   {
      bool myAddAll = false;

      public AddTutorialObject() : base("addTutorialObject") { }

      public override IManuscriptExpression create() { return new AddTutorialObject(); }

      override public IManuscriptExpression clone()
      {
         AddTutorialObject result = (AddTutorialObject)base.clone();

         result.myAddAll = myAddAll;

         return result;
      }

      override public void serialize(JsonSerializer serializer)
      {
         base.serialize(serializer);
         // addAll defaults to false, so only a true value is written.
         if(myAddAll == true)
         {
            serializer.add("addAll", myAddAll);
         }
      }

      override public void unSerialize(JsonSerializer serializer)
      {
         myAddAll = serializer.getBool("addAll", false);
         base.unSerialize(serializer);
      }

      override public bool execute(Manuscript script, float deltaTime)
      {
         var var1 = script.getVar(myVar1);
         var entities = var1.getValueAsObject() as System.Collections.Generic.List<Entity>;
         if (myAddAll == true)
         {
            // A variable whose object value is not a List of entities adds nothing, and the step
            // still completes.
            if (entities != null)
            {
               for (var i = 0; i < entities.Count; i++)
               {
                  TutorialManager.addObject(entities[i], true);
               }
            }
         } else
         {
            var entity = script.getVarAsEntity(myVar1);

            if (entity != null)
            {
               TutorialManager.addObject(entity, true);
            }
         }

         return true;
      }
   }
}
