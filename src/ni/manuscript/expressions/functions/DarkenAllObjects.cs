/*
 * Manuscript function "darkenAllObjects". It switches on the window manager's darken-all-objects
 * flag in one call, and RemoveDarkenAllObjects turns it off again.
 */
using ni.game.based;
using ni.manuscript;
using ni.ui;

namespace ni.manuscript.expressions.functions
{
    public class DarkenAllObjects : BaseFunctionExpression
    {
        public DarkenAllObjects()
            : base( "darkenAllObjects" )
        {

        }

        public override IManuscriptExpression create()
        {
            return new DarkenAllObjects();
        }

        public override bool execute( Manuscript script, float deltaTime )
        {
            WindowManager.setDarkenAllObject(true);
            return true;
        }
    }
}
