/*
 * A timed branch step that only waits in the relax gameplay mode. In any other mode, as reported
 * by the user profile, it completes at once. In relax mode it adds up deltaTime until the timeout
 * elapses, then jumps to the label held in the variable named by "goto", or completes if none is
 * set.
 */
using App;
using ni.game.logic;
using ni.serialization;
using ni.utils.math;

namespace ni.manuscript.expressions.functions
{
   public class CheckGameplayModeWithTime : BinaryFunctionExpression
   {
      string myGoto;
      string myTimeout;

      /// <summary>
      /// Seconds converted from the millisecond "timeout" field; "2000" gives 2.
      /// </summary>
      float myTimeoutFloat = 0f;
      float myCurrentTimeout = 0;

      public CheckGameplayModeWithTime() : base( "checkGameplayModeWithTime" ) { }

      public override IManuscriptExpression create() { return new CheckGameplayModeWithTime(); }

      override public IManuscriptExpression clone()
      {
         CheckGameplayModeWithTime result = (CheckGameplayModeWithTime)base.clone();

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
            // An empty timeout or "-1" gives zero, so in relax mode the first tick already reaches
            // the timeout.
            myTimeoutFloat = 0f;
         } else
         {
            myTimeoutFloat = NIMathUtils.ParseToFloat( myTimeout ) / 1000f;
         }

         base.unSerialize( serializer );
      }

      override public bool execute( Manuscript script, float deltaTime )
      {
         if ( GameContext.userProfile.GetCurrentGameplayMode() != ni.game.logic.SystemStrings.str_relax)
         {
            return true;
         }

         myCurrentTimeout += deltaTime;

         if(myCurrentTimeout >= myTimeoutFloat)
         {
            if(string.IsNullOrEmpty(myGoto) == false)
            {
               // myGoto names a variable; that variable's value, not myGoto itself, is the label
               // passed to gotoLabel.
               var varExp = script.getVar( myGoto );
               // Resetting the elapsed time first lets a later run wait the full timeout again.
               clear();
               return script.gotoLabel( varExp.getValue() );
            } else
            {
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
