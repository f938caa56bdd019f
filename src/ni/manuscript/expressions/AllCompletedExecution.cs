/*
 * Registered as "allCompleted", this command holds nested commands read from a "commands" array
 * and keeps the host script waiting until all of them report completion. Nested commands are built
 * with the same factory as top-level ones and run against the host script's variables. After
 * success it clears every nested command, so the block can run again from scratch.
 */
using System;
using ni.serialization;

namespace ni.manuscript.expressions
{
  // ожидает пока исполнятся все внутренние скрипты
  public class AllCompletedExecution : BaseExpression
  {
    private IManuscriptExpression[] myCommands = new IManuscriptExpression[0];
    public AllCompletedExecution() : base("allCompleted")
    {
    }

    public override IManuscriptExpression create()
    {
      return new AllCompletedExecution();
    }

    public override IManuscriptExpression clone()
    {
      AllCompletedExecution allCompletedExecution = (AllCompletedExecution)base.clone();
      // An empty source keeps the new instance's own empty array; otherwise each nested command is
      // cloned, so the copies do not share state.
      if (myCommands.Length > 0)
      {
        allCompletedExecution.myCommands = new IManuscriptExpression[myCommands.Length];
        for (int ii = 0; ii < myCommands.Length; ii++)
        {
          allCompletedExecution.myCommands[ii] = myCommands[ii].clone();
        }
      }

      return allCompletedExecution;
    }

    public override void serialize(JsonSerializer serializer)
    {
      base.serialize(serializer);
      if (myCommands.Length > 0)
      {
        JsonSerializer.Array commandsArray = serializer.addArray("commands");
        for (int ii = 0; ii < myCommands.Length; ii++)
        {
          myCommands[ii].serialize(commandsArray.addItem());
        }
      }
    }

    public override void unSerialize(JsonSerializer serializer)
    {
      base.unSerialize(serializer);
      // Without a "commands" array the list stays empty, and execute then finishes on the first
      // tick.
      JsonSerializer.Array commandsArray = serializer.getJsonSerializerArray("commands");
      if (commandsArray != null)
      {
        myCommands = new IManuscriptExpression[commandsArray.size()];
        for (int ii = 0; ii < commandsArray.size(); ii++)
        {
          JsonSerializer itemSerializer = commandsArray.getItem(ii);
          myCommands[ii] = Manuscript.createExpression(itemSerializer);
          myCommands[ii].unSerialize(itemSerializer);
        }
      }
    }

    public override bool execute(Manuscript script, float deltaTime)
    {
      // Each tick restarts at the first command and stops at the first one still running, so
      // earlier commands that already returned true are executed again. The block ends only when
      // every command returns true within a single pass.
      for (int ii = 0; ii < myCommands.Length; ii++)
      {
        if (!myCommands[ii].execute(script, deltaTime))
        {
          return false;
        }
      }
      //сбрасываем состояния всех выполненных скриптов для возможности обратного вызова
      clear();
      return true;
    }

    public override void clear()
    {
      base.clear();
	  for (int ii = 0; ii < myCommands.Length; ii++)
      {
        myCommands[ii].clear();
      }
    }
  }
}
