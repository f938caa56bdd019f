/*
 * Manuscript function "createSelector". It reads an entity from the script variable named by
 * myVar1 and gives it the blue selector in place of any it had.
 */
using Core;
using ni.manuscript;
using ni.game.logic;
using ni.game.based;

namespace ni.manuscript.expressions.functions
{
    public class CreateSelector : BinaryFunctionExpression
    {
        public CreateSelector()
            : base( "createSelector" )
        {

        }

        public override IManuscriptExpression create()
        {
            return new CreateSelector();
        }

        public override bool execute( Manuscript script, float deltaTime )
        {
            Entity entity = script.getVar( myVar1 ).getValueAsObject() as Entity;
            if (entity != null)
            {
                // The entity's existing selectors are cleared before the blue one is added. When
                // the variable holds no entity, nothing happens.
                ObjectSelector.removeAllSelectsForEntity( entity );
                ObjectSelector.addObjectSelector( entity, SystemStrings.str_blueSelector );
            }

            return true;
        }
    }
}
