/*
 * Two manuscript functions that destroy what a script variable holds: "destroy" works on a
 * BaseObject, and "destroyMA" works on an entity through the entity engine. Both finish in one
 * call and ignore values of the wrong type.
 */
using ni.game.based;
using Core;
using App;
using ni.utils;
using ni.manuscript;
using Entity = Core.Entity;

namespace ni.manuscript.expressions.functions
{
    public class DestroyExpression : BinaryFunctionExpression
    {
        public DestroyExpression()
            : base( "destroy" )
        {

        }

        public override IManuscriptExpression create()
        {
            return new DestroyExpression();
        }

        public override bool execute( Manuscript script, float deltaTime )
        {
            BaseObject baseObject = script.getVar( myVar1 ).getValueAsObject() as BaseObject;
            // A value that is not a BaseObject casts to null and is skipped.
            if (baseObject != null)
                baseObject.destroy();

            return true;
        }
    }

    public class DestroyExpressionMA : BinaryFunctionExpression
    {
        public DestroyExpressionMA()
            : base( "destroyMA" )
        {

        }

        public override IManuscriptExpression create()
        {
            return new DestroyExpressionMA();
        }

        public override bool execute( Manuscript script, float deltaTime )
        {
            Entity entity = script.getVar( myVar1 ).getValueAsObject() as Entity;

            // Only entities that EntityUtils.isEntityValid accepts are destroyed. Anything else is
            // left alone, and the call still returns true.
            if (EntityUtils.isEntityValid( entity ))
            {
                GameContext.entityEngine.destroyEntity( (Core.Entity)entity );
            }

            return true;
        }
    }

}
