/*
 * Filters events by name before passing them on. Named events reach the backing stage only when
 * their name is in the whitelist; unnamed events always pass. The result is wrapped in an option
 * that is empty when the event was dropped. The whitelist is read on every report, so changes to
 * the stored set apply to the next event.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;

namespace com.beltelor.ObroVia.Analytics {
  public static class LORVARELAnalyticsWhitelist {
    public static LORVARELAnalyticsWhitelist<A, R> a<A, R>(
      [NotNull] LORVARELAnalyticsPipelineStage<A, R> backing, [NotNull] Val<ImmutableHashSet<string>> whitelist, ILog log
    ) where A : IAnalyticsEvent => 
      new LORVARELAnalyticsWhitelist<A, R>(backing, whitelist, log);
  }

  public class LORVARELAnalyticsWhitelist<A, R> : 
    LORVARELAnalyticsPipelineStage<A, Option<R>>, LORVARELAnalyticsPipelineStage<A> where A : IAnalyticsEvent 
  {
    public readonly Val<ImmutableHashSet<string>> whitelist;
    public readonly LORVARELAnalyticsPipelineStage<A, R> backing;
    public readonly ILog log;
    public readonly string aTypeName;

    public LORVARELAnalyticsWhitelist(
      [NotNull] LORVARELAnalyticsPipelineStage<A, R> backing, [NotNull] Val<ImmutableHashSet<string>> whitelist, ILog log
    ) {
      this.backing = backing; this.whitelist = whitelist; this.log = log;
      // Cached once and used only in the log message for dropped events.
      aTypeName = typeof(A).Name;
    }

    public Option<R> report(A data) {
      foreach (var namedEvent in (data as INamedAnalyticsEvent).opt()) {
        // Returns inside the loop, so the last line runs only for unnamed events; e.g. with the
        // whitelist holding only level_up, an event named level_start gives None and never reaches
        // the backing stage.
        return isWhitelisted(whitelist.value, namedEvent.eventName) ? backing.report(data).some() : Option<R>.None;
      }
      return backing.report(data).some();
    }

    bool isWhitelisted(ICollection<string> whitelist, string eventName) {
      // Membership uses the set's own comparison, so a name must match an entry as that set
      // compares strings.
      if (whitelist.Contains(eventName)) return true;
      else {
        if (log.isVerbose()) log.verbose(
          $"Ignoring analytics event '{eventName}' because it is not {aTypeName} whitelisted."
        );
        return false;
      }
    }

    void LORVARELAnalyticsPipelineStage<A>.report(A data) => report(data);
  }
}
