/*
 * Registered as "allCompletedExpression", this command runs its nested commands in one pass per
 * execution and writes into the variable named by "result" whether all of them finished. Unlike
 * allCompleted, it never makes the script wait: it always returns true, so the host script moves
 * on after one pass whatever the outcome. Nested commands come from a "commands" array through the
 * shared factory and are cloned deeply.
 */
using ni.serialization;
using System;

namespace ni.manuscript.expressions
{
	//проверяет, исполнились ли все внутренние скрипты, не ожидая их; в переменную result записывает true, если все исполнились, иначе false
  public class AllCompletedExpression : BaseExpression
  {
    /// <summary>
    /// Declared here rather than inherited, because this class derives directly from
    /// BaseExpression; it is stored under the "result" key.
    /// </summary>
    protected string myResultVarName;
    private IManuscriptExpression[] myCommands = new IManuscriptExpression[0];
    public AllCompletedExpression() : base("allCompletedExpression")
    {
    }

    public override IManuscriptExpression create()
    {
      return new AllCompletedExpression();
    }

    public override IManuscriptExpression clone()
    {
      AllCompletedExpression allCompletedExecution = (AllCompletedExpression)base.clone();
      allCompletedExecution.myResultVarName = myResultVarName;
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
      if (!String.IsNullOrEmpty(myResultVarName))
      {
        serializer.add("result", myResultVarName);
      }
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
      myResultVarName = serializer.getString("result", "");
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
      // Example: if the nested commands are A, which returns true, and B, which returns false, the
      // result becomes false and any commands after B are not executed in that pass.
      VarExpression varExpression = script.getVar(myResultVarName);
      for (int ii = 0; ii < myCommands.Length; ii++)
      {
        if (!myCommands[ii].execute(script, deltaTime))
        {
          // Nested state is not cleared here, so on the next run of this command the nested
          // commands continue from the state they reached.
          varExpression.setValue(false);
          return true;
        }
      }
      varExpression.setValue(true);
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
