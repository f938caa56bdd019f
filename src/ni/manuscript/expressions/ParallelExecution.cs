/*
 * Runs a list of child expressions side by side inside one step: on every tick each child's
 * execute is called in array order with the same script and deltaTime. With executeAll false, the
 * step ends as soon as any child reports completion, and every child is then cleared. With
 * executeAll true, the step ends after a single pass. Children are stored as a nested "commands"
 * JSON array and rebuilt through Manuscript.createExpression.
 */
using ni.serialization;

namespace ni.manuscript.expressions
{
   public class ParallelExecution : BinaryFunctionExpression
   {
      IManuscriptExpression[] myCommands = new IManuscriptExpression[0];
      bool executeAll = false;

      public ParallelExecution() : base("parallel") { }

      public override IManuscriptExpression create() { return new ParallelExecution(); }

      override public IManuscriptExpression clone()
      {
         ParallelExecution result = (ParallelExecution)base.clone();

         result.executeAll = executeAll;

         if (myCommands.Length != 0)
         {
            result.myCommands = new IManuscriptExpression[myCommands.Length];
            for (var i = 0; i < myCommands.Length; i++)
            {
               // Each child is cloned, so the copy keeps its own per-child state, such as timers,
               // apart from the source's.
               result.myCommands[i] = myCommands[i].clone();
            }
         }

         return result;
      }

      override public void serialize(JsonSerializer serializer)
      {
         base.serialize( serializer );
         serializer.add( "executeAll", executeAll );

         if(myCommands.Length != 0)
         {
            var cmds = serializer.addArray("commands");
            for (var i = 0; i < myCommands.Length; i++)
            {
               myCommands[i].serialize(cmds.addItem());
            }
         }
      }

      override public void unSerialize(JsonSerializer serializer)
      {
         base.unSerialize( serializer );
         executeAll = serializer.getBool( "executeAll", false );

         JsonSerializer.Array cmds = serializer.getJsonSerializerArray("commands");

         if(cmds != null)
         {
            // The array is rebuilt only when "commands" is present; without it, the existing array
            // (empty by default) is kept.
            myCommands = new IManuscriptExpression[cmds.size()];
            for (var i = 0; i < cmds.size(); i++)
            {
               var serializerItem = cmds.getItem(i);
               myCommands[i] = Manuscript.createExpression(serializerItem);
               myCommands[i].unSerialize(serializerItem);
            }
         }
      }

      override public bool execute(Manuscript script, float deltaTime)
      {
         for(var i = 0; i < myCommands.Length; i++)
         {
            var commandIsEnd = myCommands[i].execute(script, deltaTime);
            // The first child that finishes ends the step. Children after it in the array do not
            // run on this tick, and clear resets every child so a later run starts fresh.
            if(commandIsEnd == true && executeAll == false)
            {
               clear();
               return true;
            }
         }

         if(executeAll == true)
         {
            return true;
         }

         // With no children and executeAll false, execution reaches this line on every tick, so
         // the step never completes.
         return false;
      }

      override public void clear()
      {
         base.clear();
         for (var i = 0; i < myCommands.Length; i++)
         {
            myCommands[i].clear();
         }
      }
   }
}
