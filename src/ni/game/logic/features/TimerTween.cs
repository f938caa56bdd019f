/*
 * Wraps a linear tween from progress 0 to 1 as a timer. It reports progress to an external
 * delegate, fires sorted checkpoint callbacks as progress passes them, and calls a completion
 * delegate at the end, restarting when repeatable and running. The duration is the base time times
 * the speed coefficient. Changing progress, speed or time rebuilds the tween and re-adds it to the
 * TweenEngine only while running, so a paused timer stays paused.
 */
using App;
using App.Processing;
using Collections;
using ni.tween;
using ni.tween.ease;
using ni.utils.str;

namespace ni.game.logic.features
{
  public class TimerTween
  {
    private Tween myTween;
    private float myCurrentValue;
    private bool isRunning;
    private int myCurrentCheckpoint;
    private ItemList<float> myCheckPoints;
    private ItemList<ActionHandler> myCheckPointDelegates;

    private float myBaseTime;
    private float mySpeedCoeff;

    private ExternalDelegate myTweenExternalDelegate;
    private ActionHandler myTweenCompletedDelegate;

    private static readonly Str str_debugTimerChannel = Str.create("debugTimerChannel");

    public delegate void ExternalDelegate(float value);

    private readonly bool myTimerRepeatable;

    public TimerTween(float time, ExternalDelegate externalActionDelegate, ActionHandler tweenCompletedDelegate,
      bool isTimerRepeatable, float speedCoeff = 1)
    {
      // Time arrives in milliseconds and is stored in seconds, so 2500 becomes 2.5.
      myBaseTime = time / 1000f;
      mySpeedCoeff = speedCoeff;
      myTweenExternalDelegate = externalActionDelegate;
      myTweenCompletedDelegate = tweenCompletedDelegate;
      myTimerRepeatable = isTimerRepeatable;
      initTween();
    }

    public float getCurrentTime()
    {
      return myTween.currentTime();
    }

    public void setCurrentTime(float time)
    {
      myTween.setCurrentTime(time);
      myTween.resetLastTime();
    }

    public float getCurrentValue()
    {
      return myCurrentValue;
    }
    
    /// <summary>
    /// Rebuilds from the given progress, leaving only the remaining fraction of the duration.
    /// </summary>
    public void setCurrentProgress(float progress)
    {
      TweenEngine.removeTween(myTween);
      initTween(progress);
      if (isRunning)
      {
        TweenEngine.addTween(myTween);
      }
    }

    public void setExternalDelegate(ExternalDelegate externalDelegate)
    {
      myTweenExternalDelegate = externalDelegate;
    }

    void initTween(float initialValue = 0f)
    {
      GameContext.GetLogger(str_debugTimerChannel)
        ?.Log("TimerTween init, myBaseTime " + myBaseTime + ", mySpeedCoeff " + mySpeedCoeff +
                ", initialValue " + initialValue);
      // The duration covers only what remains: with a base of 10 s, a coefficient of 1 and an
      // initial value of 0.4, the tween runs 6 s from 0.4 to 1.
      myTween = new Tween(myBaseTime * mySpeedCoeff * (1 - initialValue), initialValue, 1, EaseLinear.easeNone,
        tweenSetter, true);
      myTween.setTweenCompletedDelegate(onTweenCompleted);
    }

    private void tweenSetter(float value)
    {
      myCurrentValue = value;

      // Only the next pending checkpoint is tested here; executeCheckpoints then fires every
      // checkpoint the value has reached, in order, before the external delegate sees the value.
      if (myCheckPoints != null && myCurrentCheckpoint < myCheckPoints.size() && myCurrentValue >= myCheckPoints.get(myCurrentCheckpoint))
      {
        executeCheckpoints();
      }

      if (myTweenExternalDelegate != null)
      {
        myTweenExternalDelegate.Invoke(myCurrentValue);
      }
    }

    void onTweenCompleted()
    {
      myTweenCompletedDelegate();
      // Resetting the index lets checkpoints fire again on the next run.
      myCurrentCheckpoint = 0;
      if (isRunning && myTimerRepeatable)
      {
        initTween();
        myTween.play();
      }
    }

    private void executeCheckpoints()
    {
      while (myCurrentCheckpoint < myCheckPoints.size())
      {
        if (myCheckPoints.get(myCurrentCheckpoint) > myCurrentValue)
        {
          break;
        }

        myCheckPointDelegates.get(myCurrentCheckpoint).Invoke();
        myCurrentCheckpoint++;
      }
    }

    /// <summary>
    /// A coefficient of 2 doubles the remaining duration; progress is kept by rebuilding from
    /// myCurrentValue.
    /// </summary>
    public void setSpeedCoeff(float coeff)
    {
      mySpeedCoeff = coeff;
      GameContext.GetLogger(LogLevel.debug)
        ?.Log("TimerTween setSpeedCoeff, mySpeedCoeff " + mySpeedCoeff);
      TweenEngine.removeTween(myTween);
      initTween(myCurrentValue);
      if (isRunning)
      {
        TweenEngine.addTween(myTween);
      }
    }

    public float getBaseTime()
    {
      return myBaseTime;
    }

    public float getTime()
    {
      return myBaseTime * mySpeedCoeff;
    }

    public void setTime(float time)
    {
      // The value is stored as given, without the division by 1000 the constructor applies, and
      // progress restarts from 0.
      myBaseTime = time;
      if (myTween != null)
      {
        TweenEngine.removeTween(myTween);
        initTween();
        if (isRunning)
        {
          TweenEngine.addTween(myTween);
        }
      }
    }

    public void setTweenCompletedDelegate(ActionHandler tweenCompletedDelegate)
    {
      myTweenCompletedDelegate = tweenCompletedDelegate;
    }

    public void start()
    {
      if (!isRunning)
      {
        isRunning = true;
        myTween.play();
      }
    }

    public void pause()
    {
      if (isRunning)
      {
        isRunning = false;
        myTween.pause();
      }
    }

    /// <summary>
    /// Unlike pause, stop removes the tween from the engine and rewinds it; the checkpoint index is
    /// left unchanged.
    /// </summary>
    public void stop()
    {
      isRunning = false;
      TweenEngine.removeTween(myTween);
      myTween.rewind();
    }

    public bool isPaused()
    {
      return !isRunning;
    }
    
    /// <summary>
    /// Keeps checkpoints sorted ascending, with delegates in matching order; the lists are created
    /// lazily with capacity 8. A value equal to an existing one goes before it, so adding 0.5 to
    /// [0.2, 0.5] inserts at index 1.
    /// </summary>
    public void addCheckPoint(float checkPointValue, ActionHandler action)
    {
      if (myCheckPoints == null)
      {
        myCheckPoints = new ItemList<float>(8);
        myCheckPointDelegates = new ItemList<ActionHandler>(8);

      }
      int insertIndex = -1;
      for (int i = 0; i < myCheckPoints.size(); i++)
      {
        if (myCheckPoints.get(i) >= checkPointValue)
        {
          insertIndex = i;
          break;
        }
      }

      if (insertIndex == -1)
      {
        myCheckPoints.add(checkPointValue);
        myCheckPointDelegates.add(action);
        return;
      }

      myCheckPoints.insert(insertIndex, checkPointValue);
      myCheckPointDelegates.insert(insertIndex, action);
    }
  }
}
