using System;
using com.beltelor.LORVARELLib.Concurrent;

namespace com.beltelor.LORVARELLib.Retry {
  // Runs exec; after each reported failure runs it again, waiting initDelay seconds and twice as long each time,
  // until maxTries runs have failed, and then calls failure with the last error.
  public class Retry<A> {
    readonly int maxTries;
    readonly float initDelay;
    readonly Action exec;
    readonly Act<A> onFailure;
    readonly TimeScale timeScale;
    public int tries { get; private set; }

    public Retry(int maxTries, float initDelay, Action exec, Act<A> failure, TimeScale timeScale = TimeScale.Unity) {
      this.maxTries = maxTries;
      this.initDelay = initDelay;
      this.exec = exec;
      onFailure = failure;
      this.timeScale = timeScale;
    }

    public void start() {
      tries = 1;
      exec();
    }

    public void failure(Fn<A> error) {
      if (tries >= maxTries) { onFailure(error()); return; }
      ASync.WithDelay(initDelay * (1 << (tries - 1)), exec, timeScale: timeScale);
      tries++;
    }
  }
}
