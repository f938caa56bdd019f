/*
 * Waits until an entity's mesh animator is playing a given sequence. On each tick it compares the
 * current sequence name of the entity held in the myVar1 variable with "sequence" and completes on
 * a match. Otherwise it adds up deltaTime, and once the timeout elapses it jumps to the label held
 * in the variable named by "goto", or logs and completes if no goto is set.
 */
using Animation2;
using App;
using Components;
using ni.serialization;
using ni.utils.math;
using ni.utils.str;
using Entity = Core.Entity;

namespace ni.manuscript.expressions.functions
{
   public class CheckSequence : BinaryFunctionExpression
   {
      string myGoto;
      string myTimeout;

      /// <summary>
      /// Seconds from the millisecond "timeout" field. An empty value or "-1" becomes
      /// float.MaxValue, so without a timeout the step waits until the sequence matches.
      /// </summary>
      float myTimeoutFloat = 0f;
      /// <summary>
      /// Compared against getCurrentSequenceName with the Str == operator.
      /// </summary>
      Str mySequence;

      float myCurrentTimeout = 0;

      public CheckSequence() : base( "checkSequence" ) { }

      public override IManuscriptExpression create() { return new CheckSequence(); }

      override public IManuscriptExpression clone()
      {
         CheckSequence result = (CheckSequence)base.clone();

         result.myGoto = myGoto;
         result.myTimeout = myTimeout;
         result.myTimeoutFloat = myTimeoutFloat;
         result.mySequence = mySequence;

         return result;
      }

      override public void serialize( JsonSerializer serializer )
      {
         base.serialize( serializer );
         // Empty fields are left out of the JSON; a missing goto or timeout then reads back as an
         // empty string.
         if (Str.isNullOrEmpty(mySequence) == false)
         {
            serializer.add( "sequence", mySequence );
         }
         if (string.IsNullOrEmpty(myGoto) == false)
         {
            serializer.add( "goto", myGoto );
         }
         if (string.IsNullOrEmpty(myTimeout) == false)
         {
            serializer.add("timeout", myTimeout);
         }
      }

      override public void unSerialize( JsonSerializer serializer )
      {
         myGoto = serializer.getString( "goto", "" );
         myTimeout = serializer.getString( "timeout", "" );
         mySequence = serializer.getStr( "sequence");

         if(string.IsNullOrEmpty(myTimeout) == true || myTimeout == "-1")
         {
            myTimeoutFloat = float.MaxValue;
         } else
         {
            myTimeoutFloat = NIMathUtils.ParseToFloat( myTimeout ) / 1000f;
         }

         base.unSerialize( serializer );
      }

      override public bool execute( Manuscript script, float deltaTime )
      {
         var var1 = script.getVar(myVar1);
         var entity = var1.getValueAsObject() as Entity;
         // A missing entity or a missing MeshAnimatorComponent does not end the step; it only
         // counts toward the timeout.
         if (entity != null)
         {
            var meshAComponent = entity.GetComponent<MeshAnimatorComponent>( MeshAnimatorComponent.index );
            if( meshAComponent != null )
            {
               if(meshAComponent.GetMeshAnimator().getCurrentSequenceName() == mySequence )
               {
                  return true;
               }
            }
         }

         myCurrentTimeout += deltaTime;

         if(myCurrentTimeout >= myTimeoutFloat)
         {
            if(string.IsNullOrEmpty(myGoto) == false)
            {
               var varExp = script.getVar( myGoto );
               // Resetting before the jump lets a later run wait the full timeout again.
               clear();
               return script.gotoLabel( varExp.getValue() );
            } else
            {
               GameContext.GetChannelLogger(LogLevel.manuscript)?.Log("red", "CheckSequence: cannot find object by objName - " + var1.getValue());
               clear();
               return true;
            }
         }
         return false;
      }

      override public void clear()
      {
         base.clear();
         myCurrentTimeout = 0f;
      }
   }
}
