using UnityEngine;

namespace com.beltelor.ObroVia {
  // A clock of real time that stops while an ad is showing, so an ad does not use up the game's timers.
  public class RealTimeButPauseWhenAdIsShowing {
    public static readonly RealTimeButPauseWhenAdIsShowing instance = new RealTimeButPauseWhenAdIsShowing();

    float pausedTotal, pausedAt;
    bool paused;

    public void setPaused(bool paused) {
      // A repeat of the same state is ignored, so a pause is counted once.
      if (paused == this.paused) return;
      this.paused = paused;
      if (paused) pausedAt = Time.realtimeSinceStartup;
      else pausedTotal += Time.realtimeSinceStartup - pausedAt;
    }

    /// <summary>
    /// The clock stands still while paused. For a pause from 10 s to 15 s, now at 20 s is 15.
    /// </summary>
    public float now => (paused ? pausedAt : Time.realtimeSinceStartup) - pausedTotal;
  }
}
