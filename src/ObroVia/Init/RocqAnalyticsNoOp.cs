/*
 * An implementation whose initialize only writes a debug log line and does nothing else.
 */
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.ObroVia.Init {
  public class RocqAnalyticsNoOp : IRocqAnalytics {
    public void initialize() {
      if (Log.d.isDebug())
        Log.d.debug("Not initializing Rocq, not enabled or not building for Android.");
    }
  }
}
