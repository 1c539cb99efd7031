/*
 * Turns a Duration into a sequence of progress fractions, measured on the chosen time scale.
 */
using System.Collections;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Data;

namespace com.beltelor.LORVARELLib.Concurrent {
  // Iterated once a frame in a coroutine: each item tells how far (0 to 1) the interval has run.
  public struct CoroutineInterval : IEnumerable<CoroutineInterval.Progress> {
    public struct Progress {
      public readonly float value;
      public Progress(float value) { this.value = value; }
    }

    readonly Duration duration;
    readonly TimeScale timeScale;

    public CoroutineInterval(Duration duration, TimeScale timeScale = TimeScale.Unity) {
      this.duration = duration;
      this.timeScale = timeScale;
    }

    public IEnumerator<Progress> GetEnumerator() {
      // The start time is read when enumeration begins, so each foreach over the same value times
      // a fresh interval.
      var start = timeScale.now();
      var seconds = duration.seconds;
      float elapsed;
      while ((elapsed = timeScale.now() - start) < seconds) yield return new Progress(elapsed / seconds);
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
