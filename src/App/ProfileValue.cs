/*
 * Counts remaining time down against a stored timestamp. Each time-changing update subtracts the
 * time elapsed since the last stamp, clamps the result at zero and moves the stamp forward.
 */
namespace App {
  public class ProfileValue {
    private double myLastUpdateTimeStamp;
    private double myTimeRemaining;

    public ProfileValue(double lastUpdateTimeStamp, double timeRemaining) {
      myLastUpdateTimeStamp = lastUpdateTimeStamp;
      myTimeRemaining = timeRemaining;
    }

    public double TimeRemaining {
      get {
        return myTimeRemaining;
      }
      // Clamping here means updates can never push the remaining time below zero.
      private set {
        if (value < 0) {
          myTimeRemaining = 0;
        }
        else {
          myTimeRemaining = value;
        }
      }
    }

    public double LastUpdateTimeStamp {
      get {
        return myLastUpdateTimeStamp;
      }
    }

    /// <summary>
    /// Moves the stamp without charging time, so the skipped interval is never subtracted.
    /// </summary>
    public void updateWithoutTimeChange(double newTimeStamp) {
      myLastUpdateTimeStamp = newTimeStamp;
    }

    public void updateWithTimeChange() {
      var timeStamp = TimeManager.GetUnixSeconds();
      // Example: stamp 100, now 130, remaining 20 gives a difference of 30 and a new remaining of
      // -10, clamped to 0.
      var diff = timeStamp - myLastUpdateTimeStamp;
      myLastUpdateTimeStamp = timeStamp;
      TimeRemaining = TimeRemaining - diff;
    }

    public void updateWithTimeChange(double newTimeStamp) {
      var diff = newTimeStamp - myLastUpdateTimeStamp;
      myLastUpdateTimeStamp = newTimeStamp;
      TimeRemaining = TimeRemaining - diff;
    }

    public bool CheckExpired(bool update = false) {
      if (update) {
        updateWithTimeChange();
      }

      // Expired also covers exactly zero, the value clamping produces.
      return myTimeRemaining <= 0;
    }
  }
}
