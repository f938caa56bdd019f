/*
 * Ends the script unless a set of levels has been completed. The "levels" field is a
 * semicolon-separated list of level numbers such as "3;5;7", split once in unSerialize. Execution
 * therefore relies on unSerialize having run. On execution each number is parsed to an int and
 * checked, and the first incomplete level ends the script through endOfScript.
 */
using ni.game.logic;
using ni.serialization;
using ni.utils.math;
using ni.utils.str;

namespace ni.manuscript.expressions.functions
{
   public class CheckCompletedLevel : BaseFunctionExpression
   {
      Str myLevels;
      Str[] myLevelsArray;

      public CheckCompletedLevel() : base( "checkCompletedLevel" ) { }

      public override IManuscriptExpression create() { return new CheckCompletedLevel(); }

      override public IManuscriptExpression clone()
      {
         CheckCompletedLevel result = (CheckCompletedLevel)base.clone();

         result.myLevels = myLevels;
         result.myLevelsArray = myLevelsArray;

         return this;
      }

      override public void serialize( JsonSerializer serializer )
      {
         base.serialize( serializer );
         serializer.add( "levels", myLevels );
      }

      override public void unSerialize( JsonSerializer serializer )
      {
         myLevels = serializer.getStr( "levels" );
         myLevelsArray = myLevels.split( new char[] { ';' } );
         base.unSerialize( serializer );
      }

      override public bool execute( Manuscript script, float deltaTime )
      {
         for ( var i = myLevelsArray.Length - 1; i >= 0; i-- )
         {
            if( LogicHelper.isLevelWasCompleted( NIMathUtils.ParseToInt( myLevelsArray[i].String ) ) == false )
            {
               // Both outcomes report the step as complete; only this path calls endOfScript.
               script.endOfScript();
               return true;
            }
         }

         return true;
      }
   }
}
