/*
 * Registered as "delay", this command holds the script for a time given in milliseconds, counting
 * down by each frame's delta time.
 */
using ni.serialization;
using UnityEngine;

namespace ni.manuscript.expressions
{
  public class DelayExpression : BaseExpression
  {
    private int myTime;
    private float myFloatTime;
    private float myRemainingTime;

    public DelayExpression() : base("delay")
    {
    }

    public override IManuscriptExpression create()
    {
      return new DelayExpression();
    }

    /// <summary>
    /// The clone recomputes the duration from the stored milliseconds and starts with a full
    /// countdown, even if the source is partway through its countdown.
    /// </summary>
    public override IManuscriptExpression clone()
    {
      DelayExpression package = (DelayExpression)base.clone();
      package.myTime = myTime;
      package.myFloatTime = myTime/1000f;
      package.myRemainingTime = myFloatTime;

      return package;
    }

    public override void serialize(JsonSerializer serializer)
    {
      base.serialize(serializer);
      serializer.add("time", myTime);
    }

    public override void unSerialize(JsonSerializer serializer)
    {
      base.unSerialize(serializer);
      myTime = serializer.getInt("time", 0);
      // Milliseconds become seconds, so a time of 500 gives a duration of 0.5.
      myFloatTime = myTime / 1000f;
      myRemainingTime = myFloatTime;
    }

    public override bool execute(Manuscript script, float deltaTime)
    {
      // Completes on the first tick where the remaining time drops below zero, then refills it so
      // that the command can run again later. With 0.1 s ticks, a 0.5 s delay finishes on about
      // the sixth tick.
      myRemainingTime -= deltaTime;
      if (myRemainingTime < 0f)
      {
        myRemainingTime = myFloatTime;
        return true;
      }
      return false;
    }
  }
}
