/*
 * Runs another named Manuscript as a sub-step of the current one. On first execution the child
 * script is fetched from ManuscriptEngine and reset. It then advances by one execute call per
 * tick, with the calling script set as its parent only for the length of that call. When the child
 * marks itself for removal, the reference is dropped and the step completes, so running the step
 * again fetches the script anew.
 */
using ni.serialization;

namespace ni.manuscript.expressions {
   public class ScriptExpression : BaseExpression {
      string myName;
      Manuscript myScript;

      public ScriptExpression() : base("script") { }

      public override IManuscriptExpression create() { return new ScriptExpression(); }

      override public IManuscriptExpression clone()
      {
         ScriptExpression result = (ScriptExpression)base.clone();

         result.myName = myName;
         if (myScript != null)
         {
            // Only "name" is serialized; the running child is cloned here so that copies do not
            // share its progress.
            result.myScript = myScript.clone();
         }

         return result;
      }

      public string getName()
      {
         return myName;
      }

      override public void serialize( JsonSerializer serializer )
      {
         base.serialize( serializer );
         serializer.add( "name", myName );
      }
      override public void unSerialize( JsonSerializer serializer )
      {
         myName = serializer.getString( "name", "" );
         base.unSerialize( serializer );
      }

      override public bool execute(Manuscript script, float deltaTime)
      {
         if (myScript == null)
         {
            myScript = ManuscriptEngine.getScript(myName);
            myScript.reset();
         }

         myScript.setParentScript(script);

         myScript.execute(deltaTime);

         myScript.setParentScript(null);

         if (myScript.isMarkedToRemove() == true)
         {
            myScript = null;
            return true;
         }

         return false;
      }
   }
}
