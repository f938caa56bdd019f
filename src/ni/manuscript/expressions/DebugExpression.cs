/*
 * Registered as "debug", this command writes its message to the Unity console at the severity read
 * from JSON and always finishes in one tick.
 */
using ni.serialization;
using ni.utils.log;
using UnityEngine;

namespace ni.manuscript.expressions
{
  public class DebugExpression : BaseExpression
  {
    private string myMessage;
    private LogSeverity myLogSeverity;

    public DebugExpression() : base("debug")
    {
    }

    public override IManuscriptExpression create()
    {
      return new DebugExpression();
    }

    public override IManuscriptExpression clone()
    {
      DebugExpression debugExpression = (DebugExpression)base.clone();
      debugExpression.myMessage = myMessage;
      debugExpression.myLogSeverity = myLogSeverity;
      return debugExpression;
    }

    public override void serialize(JsonSerializer serializer)
    {
      base.serialize(serializer);
      serializer.add("message", myMessage);
      // Message and severity are always written, even when they are empty or at their defaults.
      serializer.add("severity", myLogSeverity);
    }

    public override void unSerialize(JsonSerializer serializer)
    {
      myMessage = serializer.getString("message", "");
	  // A missing severity falls back to Message.
	  myLogSeverity = serializer.getEnum("severity", LogSeverity.Message);
      base.unSerialize(serializer);
    }

    public override bool execute(Manuscript script, float deltaTime)
    {
      // A severity not listed below produces no log output but still completes.
      switch (myLogSeverity)
      {
        case LogSeverity.Message:
          Debug.Log(myMessage);
          break;
        case LogSeverity.Warning:
          Debug.LogWarning(myMessage);
          break;
        case LogSeverity.Error:
          Debug.LogError(myMessage);
          break;
        // Exception has no dedicated call here and is logged as an error.
        case LogSeverity.Exception:
          Debug.LogError(myMessage);
          break;
      }
      return true;
    }
  }
}
