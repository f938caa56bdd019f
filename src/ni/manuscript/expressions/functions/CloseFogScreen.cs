/*
 * Closes the tutorial fog screen through TutorialManager and completes on the same tick; it adds
 * no fields of its own.
 */
using ni.game.tutorial;
using ni.serialization;

namespace ni.manuscript.expressions.functions
{
   public class CloseFogScreen : BaseFunctionExpression
   {
      public CloseFogScreen() : base("closeFogScreen") { }

      public override IManuscriptExpression create() { return new CloseFogScreen(); }

      override public bool execute(Manuscript script, float deltaTime)
      {
         TutorialManager.closeFogScreen();
         return true;
      }
   }
}
