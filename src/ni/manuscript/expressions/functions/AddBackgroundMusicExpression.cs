/*
 * Starts background music through the game audio manager, using the track name from the "name"
 * field and a loop flag, then completes at once.
 */
using App;
using ni.serialization;
using ni.utils.str;

namespace ni.manuscript.expressions.functions
{
   public class AddBackgroundMusicExpression : BaseExpression
   {
      Str myName;
      bool myLoop;

      public AddBackgroundMusicExpression() : base("addBackgroundMusic") { }

      public override IManuscriptExpression create() { return new AddBackgroundMusicExpression(); }

      override public IManuscriptExpression clone()
      {
         AddBackgroundMusicExpression result = (AddBackgroundMusicExpression)base.clone();

         result.myName = myName;
         result.myLoop = myLoop;

         return result;
      }

      override public void serialize(JsonSerializer serializer)
      {
         base.serialize(serializer);
         serializer.add("name", myName);
         // Loop defaults to true when the field is absent, so only a false value is written, and a
         // round trip keeps both cases.
         if(myLoop == false)
         {
            serializer.add("loop", myLoop);
         }
      }

      override public void unSerialize(ni.serialization.JsonSerializer serializer)
      {
         myName = serializer.getStr("name");
         myLoop = serializer.getBool("loop", true);
         base.unSerialize(serializer);
      }

      override public bool execute(Manuscript script, float deltaTime)
      {
         GameContext.audioManager.PlayBackgroundMusic( myName, myLoop );
         return true;
      }
   }
}
