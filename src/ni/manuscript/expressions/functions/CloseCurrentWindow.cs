/*
 * Closes the level UI's current window through LevelUIBase and completes immediately; it adds no
 * fields of its own.
 */
using ni.serialization;

namespace ni.manuscript.expressions.functions
{
   public class CloseCurrentWindow : BinaryFunctionExpression
   {
      public CloseCurrentWindow() : base( "closeCurrentWindow" ) { }

      public override IManuscriptExpression create() { return new CloseCurrentWindow(); }

      override public bool execute( Manuscript script, float deltaTime )
      {
         ni.ui.levelui.LevelUIBase.closeCurrentWindow();
         return true;
      }
   }
}
