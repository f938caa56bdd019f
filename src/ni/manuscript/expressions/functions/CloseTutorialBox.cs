/*
 * Parks the tutorial window through TutorialManager.parkTutorialWindow and completes on the same
 * tick; it adds no fields of its own.
 */
using ni.serialization;
using ni.game.tutorial;

namespace ni.manuscript.expressions.functions
{
   public class CloseTutorialBox : BaseFunctionExpression
   {
      public CloseTutorialBox() : base( "closeTutorialBox" ) { }

      public override IManuscriptExpression create() { return new CloseTutorialBox(); }

      override public bool execute(Manuscript script, float deltaTime)
      {
         TutorialManager.parkTutorialWindow();
         return true;
      }
   }
}
