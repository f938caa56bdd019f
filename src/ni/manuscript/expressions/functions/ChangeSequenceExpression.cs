/*
 * Switches the mesh animation sequence of an entity held in a script variable. The static
 * changeSequence helper stops the entity's AnimationComponent and sets the new sequence inside the
 * Stop callback, so the switch happens whenever that callback runs. The step itself completes
 * immediately.
 */
using Animation2;
using Components;
using Spots;
using ni.serialization;
using ni.utils.str;
using Entity = Core.Entity;

namespace ni.manuscript.expressions.functions
{
   public class ChangeSequenceExpression : BinaryFunctionExpression
   {
      Str mySequence;

      public ChangeSequenceExpression() : base( "changeSequence" ) { }

      public override IManuscriptExpression create() { return new ChangeSequenceExpression(); }

      override public IManuscriptExpression clone()
      {
         ChangeSequenceExpression result = (ChangeSequenceExpression)base.clone();

         result.mySequence = mySequence;

         return result;
      }

      override public void serialize( JsonSerializer serializer )
      {
         base.serialize( serializer );
         // An empty sequence is left out of the JSON.
         if( Str.isNullOrEmpty(mySequence) == false)
         {
            serializer.add( "sequence", mySequence );
         }
      }

      override public void unSerialize( JsonSerializer serializer )
      {
         mySequence = serializer.getStr("sequence");
         base.unSerialize( serializer );
      }

      override public bool execute(Manuscript script, float deltaTime)
      {
         // If the variable's object value is not an Entity, the cast yields null and
         // changeSequence does nothing.
         changeSequence( script.getVar(myVar1).getValueAsObject() as Entity, mySequence );
         return true;
      }

      public static void changeSequence( Entity entity, Str sequence )
      {
         if (entity != null)
         {
            // The mesh animator component is fetched before Stop is called, so the callback
            // captures it.
            var meshAnimatorComponent = entity.GetComponent<MeshAnimatorComponent>( MeshAnimatorComponent.index );
            entity.GetComponent<AnimationComponent>( AnimationComponent.index ).Stop( ()=> {
               meshAnimatorComponent.GetMeshAnimator().setSequence( sequence, ni.animation.mesh.SequenceSwitchType.Normal );
            }, ni.animation.mesh.SequenceSwitchType.Normal );
         }
      }
   }
}
