/*
 * tryInit returns an optional subsystem value; the delayed variant additionally exposes a Future
 * of it, plus a name, log and analytics.
 */
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.ObroVia.Init {
  public interface ITryInitSubsystem<A> {
    Option<A> tryInit();
  }

  public interface IDelayedInitSubsystem<A> : ITryInitSubsystem<A> {
    Future<A> future { get; }
    string name { get; }
    ILog log { get; }
    LORVARELAnalytics analytics { get; }
  }
}
