/*
 * Attaches a tutorial arrow to an entity held in a script variable. The entity is registered as a
 * tutorial object. A new arrow is then built, attached to the entity's transform base object with
 * the myDeltaZ offset and distance, and handed to TutorialManager.
 */
using App;
using Components;
using ni.game.tutorial;
using ni.serialization;
using ni.utils.str;

namespace ni.manuscript.expressions.functions
{
   public class AddTutorialArrow : BinaryFunctionExpression
   {
      Str myPointObjectVarName;
      /// <summary>
      /// Kept in units 100 times smaller than the JSON "distance" field: serialize multiplies by
      /// 100 and unSerialize divides by 100, so a stored 150 becomes 1.5 here.
      /// </summary>
      float myDistance = 0f;
      float myDeltaZ = 0;

      public AddTutorialArrow() : base("addTutorialArrow") { }

      public override IManuscriptExpression create() { return new AddTutorialArrow(); }

      override public IManuscriptExpression clone()
      {
         AddTutorialArrow result = (AddTutorialArrow)base.clone();

         result.myPointObjectVarName = myPointObjectVarName;
         result.myDistance = myDistance;
         result.myDeltaZ = myDeltaZ;

         return result;
      }

      override public void serialize(JsonSerializer serializer)
      {
         base.serialize(serializer);
         serializer.add("pointObject", myPointObjectVarName);
         serializer.add("distance", string.Empty + (myDistance * 100f).ToString());
         serializer.add("deltaZ", myDeltaZ);
      }

      override public void unSerialize(JsonSerializer serializer)
      {
         myDeltaZ = serializer.getFloat("deltaZ", 0f);
         myDistance = serializer.getFloat("distance", 0f) / 100f;
         myPointObjectVarName = serializer.getStr("pointObject");
         base.unSerialize(serializer);
      }

      override public bool execute(Manuscript script, float deltaTime)
      {
         var entity = script.getVarAsEntity(myPointObjectVarName.String);

         // A missing or dead entity is logged, and the step still completes, so the script is not
         // held up.
         if (entity == null || entity.isAlive() == false)
         {
            GameContext.GetChannelLogger(LogLevel.manuscript)?.Log("red", "AddTutorialArrow. Entity = null");
            return true;
         }

         TutorialManager.addObject(entity, true);
         var obj = entity.GetComponent<EntityTransform>(EntityTransform.index).GetBaseObject();
         var tutorialArrow = ni.game.tutorial.TutorialArrowClass.build();
         tutorialArrow.addToObject(obj, myDeltaZ, myDistance);
         TutorialManager.addArrow(tutorialArrow);
         return true;
      }
   }
}
