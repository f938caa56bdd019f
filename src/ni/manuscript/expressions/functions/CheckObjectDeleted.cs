/*
 * Waits until an entity held in a script variable is gone. On each tick it completes as soon as
 * the entity has no EntityTransform or its base object is no longer alive. Otherwise it adds up
 * deltaTime, and once the timeout elapses it jumps to the label held in the variable named by
 * "goto", or logs and completes if no goto is set.
 */
using Animation2;
using App;
using Components;
using ni.serialization;
using ni.utils.math;
using Entity = Core.Entity;

namespace ni.manuscript.expressions.functions
{
   public class CheckObjectDeleted : BinaryFunctionExpression
   {
      string myGoto;
      string myTimeout;

      float myTimeoutFloat = 0f;

      float myCurrentTimeout = 0;

      public CheckObjectDeleted() : base( "сheckObjectDeleted" ) { }

      public override IManuscriptExpression create() { return new CheckObjectDeleted(); }

      override public IManuscriptExpression clone()
      {
         CheckObjectDeleted result = (CheckObjectDeleted)base.clone();

         result.myGoto = myGoto;
         result.myTimeout = myTimeout;
         result.myTimeoutFloat = myTimeoutFloat;

         return result;
      }

      override public void serialize( JsonSerializer serializer )
      {
         base.serialize( serializer );
         if(string.IsNullOrEmpty(myGoto) == false)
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

         if(string.IsNullOrEmpty(myTimeout) == true || myTimeout == "-1")
         {
            // An empty timeout or "-1" becomes float.MaxValue, so the step waits with no practical
            // limit.
            myTimeoutFloat = float.MaxValue;
         } else
         {
            // Milliseconds become seconds; for example, "500" gives 0.5.
            myTimeoutFloat = NIMathUtils.ParseToFloat( myTimeout ) / 1000f;
         }

         base.unSerialize( serializer );
      }

      override public bool execute( Manuscript script, float deltaTime )
      {
         var var1 = script.getVar(myVar1);
         var entity = var1.getValueAsObject() as Entity;
         // A variable that holds no Entity skips these checks and only counts toward the timeout,
         // so the step can end only by timing out.
         if (entity != null)
         {
            var viewObjectComponent = entity.GetComponent<EntityTransform>( EntityTransform.index );
            if(viewObjectComponent == null)
            {
               return true;
            }
            if(viewObjectComponent.GetBaseObject().isAlive() == false )
            {
               return true;
            }
         }

         myCurrentTimeout += deltaTime;

         if(myCurrentTimeout >= myTimeoutFloat)
         {
            if(string.IsNullOrEmpty(myGoto) == false)
            {
               var varExp = script.getVar( myGoto );
               // The elapsed time is reset before the jump, so a later run starts from zero.
               clear();
               return script.gotoLabel( varExp.getValue() );
            } else
            {
               GameContext.GetChannelLogger(LogLevel.manuscript)?.Log("red", "CheckObjectDeleted: cannot find object by objName - " + var1.getValue());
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
